/*
 * Binds the page to its injected view model, sets that model's route to "numeropremiado", and runs
 * its appearing command each time the page shows.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class NumeroPremiadoPage : ContentPage
{
    private readonly NumeroPremiadoViewModel _viewModel;

    public NumeroPremiadoPage(NumeroPremiadoViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "numeropremiado";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing fires on every display, including navigating back, so this command reruns
        // each time.
        await _viewModel.AparecerCommand.ExecuteAsync(null);
    }
}
