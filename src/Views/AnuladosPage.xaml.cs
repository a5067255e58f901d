/*
 * Shows the annulled view: binds the injected view model, marks its current route as "anulados",
 * and reloads its data each time the page appears.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class AnuladosPage : ContentPage
{
    private readonly AnuladosViewModel _viewModel;

    public AnuladosPage(AnuladosViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "anulados";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so returning to this page refreshes the data.
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
