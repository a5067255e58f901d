/*
 * VentasPage variant that sets the view model's route to "ventassalvador" after base construction.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class VentasSalvadorPage : VentasPage
{
    public VentasSalvadorPage(VentasViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "ventassalvador"; }
}
