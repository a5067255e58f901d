/*
 * NumeroPremiadoPage variant; sets the view model's route to "numeropremiadosalvador" after the
 * base constructor runs.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class NumeroPremiadoSalvadorPage : NumeroPremiadoPage
{
    public NumeroPremiadoSalvadorPage(NumeroPremiadoViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "numeropremiadosalvador"; }
}
