/*
 * ParleyPage variant; sets the view model's route to "parleytica".
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class ParleyTicaPage : ParleyPage
{
    public ParleyTicaPage(ParleyViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "parleytica"; }
}
