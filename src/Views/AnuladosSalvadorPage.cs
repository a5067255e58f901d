/*
 * Salvador variant of the Anulados page; it sets the view model's route after the base constructor
 * runs.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public sealed class AnuladosSalvadorPage : AnuladosPage
{
    public AnuladosSalvadorPage(AnuladosViewModel viewModel) : base(viewModel)
    {
        viewModel.RutaActual = "anuladossalvador";
    }
}
