/*
 * Declares an async contract that builds a read-only list of per-number accumulated totals for one
 * draw.
 */
using TiemposMaui.Domain;

namespace TiemposMaui.Services.Dominio;

public interface IListaGrillaService
{
    Task<IReadOnlyList<AcumuladoNumero>> ConstruirGrillaAsync(string sorteo, bool incluirReventados,
        bool esTica = false, bool esHonduras = false, bool esSalvador = false);
}
