/*
 * VentasPage variant that sets the view model's route to "ventashonduras" after base construction.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class VentasHondurasPage : VentasPage
{
    public VentasHondurasPage(VentasViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "ventashonduras"; }
}
