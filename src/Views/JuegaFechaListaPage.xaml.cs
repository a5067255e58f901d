/*
 * Juega Fecha list page that binds its view model and sets the route to juegafechalista. Each time
 * the page appears it awaits CargarCommand, so the view model reloads on every visit to the page.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed partial class JuegaFechaListaPage : ContentPage
{
    private readonly JuegaFechaListaViewModel _viewModel;

    public JuegaFechaListaPage(JuegaFechaListaViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "juegafechalista";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
