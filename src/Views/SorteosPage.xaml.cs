/*
 * Binds the page to its injected view model, marks the current route as sorteos, and loads data
 * whenever the page appears.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class SorteosPage : ContentPage
{
    private readonly SorteosViewModel _viewModel;

    public SorteosPage(SorteosViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "sorteos";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so data reloads on each return to this page.
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
