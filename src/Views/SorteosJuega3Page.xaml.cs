/*
 * Binds this page to its SorteosJuega3ViewModel and sets route "sorteosjuega3", which the Tica and
 * Honduras subclasses overwrite afterwards, then awaits CargarCommand on every appearance.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class SorteosJuega3Page : ContentPage
{
    private readonly SorteosJuega3ViewModel _viewModel;

    public SorteosJuega3Page(SorteosJuega3ViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "sorteosjuega3";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
