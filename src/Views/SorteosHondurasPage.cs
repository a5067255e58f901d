/*
 * SorteosPage variant that sets the view model's route to "sorteoshonduras" after base
 * construction.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class SorteosHondurasPage : SorteosPage
{
    public SorteosHondurasPage(SorteosViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "sorteoshonduras"; }
}
