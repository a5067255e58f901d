using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class VentasPage : ContentPage
{
    private readonly VentasViewModel _viewModel;

    public VentasPage(VentasViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "ventas";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance: reloads the open draws and takes a repeat prepared by
        // Compradores.
        await _viewModel.AparecerCommand.ExecuteAsync(null);
    }
}
