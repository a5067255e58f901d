/*
 * Lists the Juega 3 draws of one country. The route goes through Juega3Contexto twice: once to
 * build the screen title and once to build the per-draw filter that the base class applies while
 * loading.
 */
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;

namespace TiemposMaui.ViewModels;

/// <summary>Sorteos Juega 3 del país de la ruta (Nicaragua, Tica u Honduras).</summary>
public sealed partial class SorteosJuega3ViewModel : SorteosListaViewModel
{
    public SorteosJuega3ViewModel(ISorteoRepository sorteoRepository) : base(sorteoRepository) { }

    protected override string TituloPantalla() => Juega3Contexto.Nombre(Juega3Contexto.DesdeRuta(RutaActual)) + " · Sorteos";

    protected override bool Incluye(SorteoEntity sorteo) => Juega3Contexto.Coincide(sorteo, Juega3Contexto.DesdeRuta(RutaActual));
}
