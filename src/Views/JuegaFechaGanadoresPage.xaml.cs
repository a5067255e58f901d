/*
 * Juega Fecha winners page that binds its view model and sets the route to juegafechaganadores.
 * Each time the page appears it awaits AparecerCommand, so the view model refreshes on every
 * return to the page.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class JuegaFechaGanadoresPage : ContentPage
{
    private readonly JuegaFechaGanadoresViewModel _viewModel;

    public JuegaFechaGanadoresPage(JuegaFechaGanadoresViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "juegafechaganadores";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.AparecerCommand.ExecuteAsync(null);
    }
}
