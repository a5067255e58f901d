/*
 * Tica variant of the list-export page; it sets the ListaViewModel's route after the base
 * constructor runs.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class ExportarListaTicaPage : ExportarListaPage
{
    public ExportarListaTicaPage(ListaViewModel viewModel) : base(viewModel)
    {
        viewModel.RutaActual = "exportarlistatica";
    }
}
