/*
 * ParleyListaPage variant; replaces the base's "parleylista" route with "parleylistahonduras" once
 * the base constructor finishes.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class ParleyListaHondurasPage : ParleyListaPage
{
    public ParleyListaHondurasPage(ParleyListaViewModel viewModel) : base(viewModel)
    {
        viewModel.RutaActual = "parleylistahonduras";
    }
}
