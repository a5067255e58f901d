/*
 * SorteosJuega3Page variant; replaces the base's "sorteosjuega3" route with "sorteosjuega3tica".
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class SorteosJuega3TicaPage : SorteosJuega3Page
{
    public SorteosJuega3TicaPage(SorteosJuega3ViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "sorteosjuega3tica"; }
}
