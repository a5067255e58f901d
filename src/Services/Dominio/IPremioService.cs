/*
 * Declares async prize calculation for a draw from three winning values, with separate entry
 * points for the regular game, parley and the game keyed by day and month.
 */
using System.Threading.Tasks;
using TiemposMaui.Domain;

namespace TiemposMaui.Services.Dominio;

public interface IPremioService
{
    Task<ResultadoPremio> CalcularPremiosAsync(string sorteo, int numeroPremiado1, int numeroPremiado2, int numeroPremiado3, bool incluirReventados);
    /// <summary>
    /// Unlike the regular method, this takes no reventados flag; it takes three optional country
    /// flags that default to false.
    /// </summary>
    Task<ResultadoPremio> CalcularPremiosParleyAsync(string sorteo, int numeroPremiado1, int numeroPremiado2, int numeroPremiado3, bool esTica = false, bool esHonduras = false, bool esSalvador = false);
    Task<ResultadoPremio> CalcularPremiosJuegaFechaAsync(string sorteo, string diaPremiado1, string mesPremiado1, string diaPremiado2, string mesPremiado2, string diaPremiado3, string mesPremiado3);
}
