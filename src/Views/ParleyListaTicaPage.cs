/*
 * ParleyListaPage variant; replaces the base's "parleylista" route with "parleylistatica".
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class ParleyListaTicaPage : ParleyListaPage
{
    public ParleyListaTicaPage(ParleyListaViewModel viewModel) : base(viewModel)
    {
        viewModel.RutaActual = "parleylistatica";
    }
}
