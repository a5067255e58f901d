/*
 * Binds this page to its ParametrosViewModel, sets route "parametros", and awaits CargarCommand
 * each time the page appears, not only on first display.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class ParametrosPage : ContentPage
{
    private readonly ParametrosViewModel _viewModel;

    public ParametrosPage(ParametrosViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "parametros";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
