/*
 * ParleyPage variant that sets the view model's route to "parleyhonduras" after base construction.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class ParleyHondurasPage : ParleyPage
{
    public ParleyHondurasPage(ParleyViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "parleyhonduras"; }
}
