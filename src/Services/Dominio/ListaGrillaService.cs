/*
 * Builds the rows of a three-column grid of accumulated amounts per number for one draw. Amounts
 * come from the normal accumulated list, stars come from the restriction list, and the reventado
 * list feeds the optional "R/" cells. Row i takes positions i, i+34 and i+68, so the columns cover
 * positions 0–33, 34–67 and 68–99. Each cell shows a number and its amount, starred when the
 * amount exceeds that position's limit. Each row also keeps the sum of its cells.
 */
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using System.Globalization;

namespace TiemposMaui.Services.Dominio;

public sealed class ListaGrillaService : IListaGrillaService
{
    /// <summary>
    /// Number of rows, and also the offset between columns: column 2 starts at position 34 and
    /// column 3 at 68.
    /// </summary>
    private const int Filas = 34;
    /// <summary>
    /// Column 3 is filled only in the first 32 rows, so its last position is 31 + 68 = 99 and the
    /// normal list must hold at least 100 entries.
    /// </summary>
    private const int FilasTerceraColumna = 32;

    private readonly IAcumuladoRepository _acumulados;
    private readonly IRestriccionRepository _restricciones;

    public ListaGrillaService(IAcumuladoRepository acumulados, IRestriccionRepository restricciones)
    {
        _acumulados = acumulados;
        _restricciones = restricciones;
    }

    public async Task<IReadOnlyList<AcumuladoNumero>> ConstruirGrillaAsync(
        string sorteo,
        bool incluirReventados,
        bool esTica = false,
        bool esHonduras = false,
        bool esSalvador = false)
    {
        var acumuladosNormales = await _acumulados
            .ObtenerListaAsync(sorteo, reventados: false, esTica, esHonduras, esSalvador)
            .ConfigureAwait(false);

        var acumuladosReventados = await _acumulados
            .ObtenerListaAsync(sorteo, reventados: true, esTica, esHonduras, esSalvador)
            .ConfigureAwait(false);

        var restricciones = await _restricciones.ObtenerTodasAsync().ConfigureAwait(false);

        // The amounts shown, the row totals and the percentage base all come from the normal list;
        // the reventados list feeds only the "R/" columns.
        var fuente = acumuladosNormales;
        // Used only as the base for percentage restrictions. For example, a total of 20000 with a
        // "5%" restriction gives a limit of 1000.
        var totalGeneral = fuente.Sum(a => (double)a.Monto);

        var resultado = new List<AcumuladoNumero>(Filas);

        for (var i = 0; i < Filas; i++)
        {
            // Only column 1 of the first ten rows gets a leading "0" before its number text;
            // columns 2 and 3 get none.
            var prefijo = i < 10 ? "0" : string.Empty;

            // Restrictions are matched by list position, not by number, using the same offsets as
            // the amounts.
            var restriccionColumna1 = CalcularRestriccion(restricciones, i, totalGeneral);
            var restriccionColumna2 = CalcularRestriccion(restricciones, i + Filas, totalGeneral);
            var restriccionColumna3 = i < FilasTerceraColumna
                ? CalcularRestriccion(restricciones, i + (Filas * 2), totalGeneral)
                : 0;

            var montoColumna1 = (double)fuente[i].Monto;
            var montoColumna2 = (double)fuente[i + Filas].Monto;
            var montoColumna3 = i < FilasTerceraColumna
                ? (double)fuente[i + (Filas * 2)].Monto
                : 0;

            // A zero limit (missing, blank or unparseable restriction) never stars. For example,
            // amount 1500 against a limit of 1000 gives "*", and against 0 gives " ".
            var marcaColumna1 = montoColumna1 > restriccionColumna1 && restriccionColumna1 > 0 ? "*" : " ";
            var marcaColumna2 = montoColumna2 > restriccionColumna2 && restriccionColumna2 > 0 ? "*" : " ";
            var marcaColumna3 = i < FilasTerceraColumna && montoColumna3 > restriccionColumna3 && restriccionColumna3 > 0 ? "*" : " ";

            var fila = new AcumuladoNumero
            {
                Numero = fuente[i].Numero,
                NumMont1 = $"{prefijo}{fuente[i].Numero} - {montoColumna1}{marcaColumna1}",
                NumMont2 = $"{fuente[i + Filas].Numero} - {montoColumna2}{marcaColumna2}"
            };

            if (i < FilasTerceraColumna)
            {
                fila.NumMont3 = $"{fuente[i + (Filas * 2)].Numero} - {montoColumna3}{marcaColumna3}";
            }

            // In rows 32 and 33, column 3 contributes 0, so their total is just the first two
            // columns.
            fila.Monto = (decimal)(montoColumna1 + montoColumna2 + montoColumna3);

            if (incluirReventados)
            {
                // These indices assume the reventados list is as long as the normal one shown.
                fila.NumMont4 = $"R/ {acumuladosReventados[i].Monto}";
                fila.NumMont5 = $"R/ {acumuladosReventados[i + Filas].Monto}";

                if (i < FilasTerceraColumna)
                {
                    fila.NumMont6 = $"R/ {acumuladosReventados[i + (Filas * 2)].Monto}";
                }
            }

            resultado.Add(fila);
        }

        return resultado;
    }

    /// <summary>
    /// Turns the restriction at a position into a limit, either a percentage of the grid total or a
    /// fixed amount. An out-of-range position, or null, blank or unusable text, gives 0.
    /// </summary>
    private static double CalcularRestriccion(
        IReadOnlyList<RestriccionEntity> restricciones,
        int indice,
        double total)
    {
        if (indice < 0 || indice >= restricciones.Count)
        {
            return 0;
        }

        var texto = restricciones[indice].MontoTexto ?? "0";
        if (string.IsNullOrWhiteSpace(texto))
        {
            return 0;
        }

        // "12.5%" becomes 0.125 × total. As in the fixed-amount branch below, bad text gives 0.
        if (texto.Contains('%'))
        {
            return double.TryParse(texto.TrimEnd('%'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var porcentaje)
                ? (porcentaje / 100d) * total
                : 0;
        }

        // NumberStyles.Any with the invariant culture reads text such as "1,500.50" as 1500.5.
        return double.TryParse(texto, NumberStyles.Any, CultureInfo.InvariantCulture, out var monto)
            ? monto
            : 0;
    }
}
