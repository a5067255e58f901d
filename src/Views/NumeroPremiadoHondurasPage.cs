/*
 * NumeroPremiadoPage variant; sets the view model's route to "numeropremiadohonduras" after the
 * base constructor runs.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class NumeroPremiadoHondurasPage : NumeroPremiadoPage
{
    public NumeroPremiadoHondurasPage(NumeroPremiadoViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "numeropremiadohonduras"; }
}
