/*
 * NumeroPremiadoPage variant; sets the view model's route to "numeropremiadotica" after base
 * construction.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class NumeroPremiadoTicaPage : NumeroPremiadoPage
{
    public NumeroPremiadoTicaPage(NumeroPremiadoViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "numeropremiadotica"; }
}
