/*
 * Binds this page to its ResumenPorSorteoViewModel, sets route "resumenporsorteo", and awaits
 * CargarCommand each time the page appears, so loading reruns on every return.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class ResumenPorSorteoPage : ContentPage
{
    private readonly ResumenPorSorteoViewModel _viewModel;

    public ResumenPorSorteoPage(ResumenPorSorteoViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "resumenporsorteo";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
