/*
 * Binds this page to its SorteosJuegaFechaViewModel, sets route "sorteosjuegafecha", and awaits
 * CargarCommand each time the page appears, so loading reruns on every return to the page.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class SorteosJuegaFechaPage : ContentPage
{
    private readonly SorteosJuegaFechaViewModel _viewModel;

    public SorteosJuegaFechaPage(SorteosJuegaFechaViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "sorteosjuegafecha";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
