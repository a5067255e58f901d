/*
 * Honduras variant of the Listas page; it sets the shared ListaViewModel's route after the base
 * constructor runs.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class ListasHondurasPage : ListasPage
{
    public ListasHondurasPage(ListaViewModel viewModel) : base(viewModel)
    {
        viewModel.RutaActual = "listashonduras";
    }
}
