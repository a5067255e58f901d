/*
 * Honduras variant of the Anulados page; it sets the shared view model's route once the base page
 * is built.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class AnuladosHondurasPage : AnuladosPage
{
    public AnuladosHondurasPage(AnuladosViewModel viewModel) : base(viewModel)
    {
        viewModel.RutaActual = "anuladoshonduras";
    }
}
