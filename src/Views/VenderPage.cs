using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

/// <summary>The Nicaragua sale screen opened after start and login (route vender).</summary>
public sealed class VenderPage : VentasPage
{
    public VenderPage(VenderViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "vender"; }
}
