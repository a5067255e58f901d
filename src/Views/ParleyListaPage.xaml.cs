/*
 * Binds this page to its ParleyListaViewModel and sets route "parleylista", which the Tica and
 * Honduras subclasses overwrite afterwards, then awaits CargarCommand on every appearance.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class ParleyListaPage : ContentPage
{
    private readonly ParleyListaViewModel _viewModel;

    public ParleyListaPage(ParleyListaViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "parleylista";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
