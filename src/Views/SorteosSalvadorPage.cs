/*
 * SorteosPage variant that sets the view model's route to "sorteossalvador" after base
 * construction.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class SorteosSalvadorPage : SorteosPage
{
    public SorteosSalvadorPage(SorteosViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "sorteossalvador"; }
}
