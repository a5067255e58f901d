/*
 * Juega Fecha sales page that binds its view model and sets the route to juegafecha. Each time the
 * page appears it awaits AparecerCommand, so the view model refreshes on every visit.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class JuegaFechaPage : ContentPage
{
    private readonly JuegaFechaViewModel _viewModel;

    public JuegaFechaPage(JuegaFechaViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "juegafecha";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.AparecerCommand.ExecuteAsync(null);
    }
}
