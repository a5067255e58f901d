/*
 * Accounts page that binds its view model and sets the route to fondocuentas. Each time the page
 * appears it awaits CargarCommand, so the data is reloaded on every visit, not only the first.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class FondoCuentasPage : ContentPage
{
    private readonly FondoCuentasViewModel _viewModel;

    public FondoCuentasPage(FondoCuentasViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "fondocuentas";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
