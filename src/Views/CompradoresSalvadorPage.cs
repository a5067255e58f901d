/*
 * Salvador variant of the Compradores page; it sets the shared view model's route after the base
 * constructor runs.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class CompradoresSalvadorPage : CompradoresPage
{
    public CompradoresSalvadorPage(CompradoresViewModel viewModel) : base(viewModel)
    {
        viewModel.RutaActual = "compradoressalvador";
    }
}
