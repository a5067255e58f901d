/*
 * Code-behind that binds the page to its view model, runs the appearing command each time the page
 * shows, and moves focus between the number and amount fields so that entries can be keyed in one
 * after another.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class ParleyPage : ContentPage
{
    private readonly ParleyViewModel _viewModel;

    public ParleyPage(ParleyViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.RutaActual = "parley";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.AparecerCommand.ExecuteAsync(null);
    }

    private void TxtNumero_TextChanged(object? sender, TextChangedEventArgs e)
    {
        try
        {
            // Once the number reaches three characters, focus jumps to the amount field.
            if (e.NewTextValue != null && e.NewTextValue.Length == 3)
                txtMonto?.Focus();
        }
        catch (Exception) { }
    }

    private void TxtMonto_Completed(object? sender, EventArgs e)
    {
        try
        {
            // The add runs only when the command allows it.
            if (_viewModel.AgregarCommand.CanExecute(null))
                _viewModel.AgregarCommand.Execute(null);

            // Focus returns to the number field whether or not anything was added.
            txtNumero?.Focus();
        }
        catch (Exception) { }
    }
}
