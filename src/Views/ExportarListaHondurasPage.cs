/*
 * Honduras variant of the list-export page; it sets the shared ListaViewModel's route after the
 * base constructor runs.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class ExportarListaHondurasPage : ExportarListaPage
{
    public ExportarListaHondurasPage(ListaViewModel viewModel) : base(viewModel)
    {
        viewModel.RutaActual = "exportarlistahonduras";
    }
}
