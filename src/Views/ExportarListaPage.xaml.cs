/*
 * Binds the page to an injected list view model, sets its route to "exportarlista", and runs its
 * load command on appearing.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class ExportarListaPage : ContentPage
{
    private readonly ListaViewModel _viewModel;

    public ExportarListaPage(ListaViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "exportarlista";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so returning to this page reloads the data.
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
