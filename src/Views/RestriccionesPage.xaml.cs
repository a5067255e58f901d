/*
 * Binds this page to its RestriccionesViewModel, sets route "restricciones", and awaits
 * CargarCommand each time the page appears, so loading reruns on every return to it.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class RestriccionesPage : ContentPage
{
    private readonly RestriccionesViewModel _viewModel;

    public RestriccionesPage(RestriccionesViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "restricciones";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
