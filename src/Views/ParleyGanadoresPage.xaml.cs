/*
 * Binds this page to its ParleyGanadoresViewModel and sets route "parleyganadores", which the Tica
 * and Honduras subclasses overwrite after this constructor, then awaits AparecerCommand on every
 * appearance.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class ParleyGanadoresPage : ContentPage
{
    private readonly ParleyGanadoresViewModel _viewModel;

    public ParleyGanadoresPage(ParleyGanadoresViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "parleyganadores";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.AparecerCommand.ExecuteAsync(null);
    }
}
