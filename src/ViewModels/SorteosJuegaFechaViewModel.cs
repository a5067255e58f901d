/*
 * Lists only the draws flagged EsJuegaFecha, under a fixed title. Loading, the catalogue refresh
 * and error reporting all come from SorteosListaViewModel.
 */
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;

namespace TiemposMaui.ViewModels;

/// <summary>Sorteos Juega Fecha (solo Nicaragua).</summary>
public sealed partial class SorteosJuegaFechaViewModel : SorteosListaViewModel
{
    public SorteosJuegaFechaViewModel(ISorteoRepository sorteoRepository) : base(sorteoRepository) { }

    protected override string TituloPantalla() => "Juega Fecha · Sorteos";

    protected override bool Incluye(SorteoEntity sorteo) => sorteo.EsJuegaFecha;
}
