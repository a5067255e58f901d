using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class ListasPage : ContentPage
{
    private readonly ListaViewModel _viewModel;

    public ListasPage(ListaViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
        // Set once at construction: the view model is transient, so each page has its own and
        // keeps this route (a country page sets its own after this).
        _viewModel.RutaActual = "listas";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Reloads the list every time the page becomes visible, so returning to it shows current
        // sales for the draw.
        await _viewModel.CargarCommand.ExecuteAsync(null);
    }
}
