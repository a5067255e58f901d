/*
 * Binds this page to its MenuViewModel, sets route "menu", and awaits AparecerCommand every time
 * the page appears, not only the first time.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class MenuPage : ContentPage
{
    private readonly MenuViewModel _viewModel;

    public MenuPage(MenuViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "menu";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.AparecerCommand.ExecuteAsync(null);
    }
}
