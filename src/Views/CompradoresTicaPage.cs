/*
 * Tica variant of the Compradores page; it sets the view model's route after the base constructor
 * runs.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class CompradoresTicaPage : CompradoresPage
{
    public CompradoresTicaPage(CompradoresViewModel viewModel) : base(viewModel)
    {
        viewModel.RutaActual = "compradorestica";
    }
}
