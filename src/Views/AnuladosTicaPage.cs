/*
 * Tica variant of the Anulados page; it sets the view model's route after the base constructor
 * runs.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class AnuladosTicaPage : AnuladosPage
{
    public AnuladosTicaPage(AnuladosViewModel viewModel) : base(viewModel)
    {
        viewModel.RutaActual = "anuladostica";
    }
}
