/*
 * ListasPage variant that sets the view model's route to "listastica" after base construction.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class ListasTicaPage : ListasPage
{
    public ListasTicaPage(ListaViewModel viewModel) : base(viewModel)
    {
        viewModel.RutaActual = "listastica";
    }
}
