/*
 * Honduras variant of the Compradores page; it sets the shared view model's route after the base
 * constructor runs.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class CompradoresHondurasPage : CompradoresPage
{
    public CompradoresHondurasPage(CompradoresViewModel viewModel) : base(viewModel)
    {
        viewModel.RutaActual = "compradoreshonduras";
    }
}
