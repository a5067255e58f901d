/*
 * VentasPage variant; sets the view model's route to "ventastica".
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class VentasTicaPage : VentasPage
{
    public VentasTicaPage(VentasViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "ventastica"; }
}
