/*
 * Binds the page to its injected view model, sets the view model's route to "compradores", and
 * runs its load command on every appearance, including returns to the page.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class CompradoresPage : ContentPage
{
    private readonly CompradoresViewModel _viewModel;

    public CompradoresPage(CompradoresViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "compradores";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
