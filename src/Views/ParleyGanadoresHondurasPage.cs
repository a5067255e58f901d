/*
 * ParleyGanadoresPage variant; replaces the base's "parleyganadores" route with
 * "parleyganadoreshonduras" after base construction.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class ParleyGanadoresHondurasPage : ParleyGanadoresPage
{
    public ParleyGanadoresHondurasPage(ParleyGanadoresViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "parleyganadoreshonduras"; }
}
