/*
 * Log page that binds its view model and sets the route to bitacora. Each time the page appears it
 * starts CargarCommand without awaiting it, so the page shows before loading finishes.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class BitacoraPage : ContentPage
{
    private readonly BitacoraViewModel _viewModel;

    public BitacoraPage(BitacoraViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "bitacora";
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.CargarCommand.Execute(null);
    }
}
