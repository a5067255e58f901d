/*
 * ParleyGanadoresPage variant; replaces the base's "parleyganadores" route with
 * "parleyganadorestica".
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class ParleyGanadoresTicaPage : ParleyGanadoresPage
{
    public ParleyGanadoresTicaPage(ParleyGanadoresViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "parleyganadorestica"; }
}
