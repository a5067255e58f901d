/*
 * SorteosJuega3Page variant; replaces the base's "sorteosjuega3" route with
 * "sorteosjuega3honduras".
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class SorteosJuega3HondurasPage : SorteosJuega3Page
{
    public SorteosJuega3HondurasPage(SorteosJuega3ViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "sorteosjuega3honduras"; }
}
