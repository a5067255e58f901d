/*
 * Binds this page to its ResumenDiarioViewModel, sets route "resumendiario", and awaits
 * CargarCommand each time the page appears, so loading reruns on every return to it.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class ResumenDiarioPage : ContentPage
{
    private readonly ResumenDiarioViewModel _viewModel;

    public ResumenDiarioPage(ResumenDiarioViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "resumendiario";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
