/*
 * SorteosPage variant; sets the view model's route to "sorteostica".
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class SorteosTicaPage : SorteosPage
{
    public SorteosTicaPage(SorteosViewModel viewModel) : base(viewModel) { viewModel.RutaActual = "sorteostica"; }
}
