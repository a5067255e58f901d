/*
 * Calculates prizes for a draw from its stored purchases in three modes: two-digit numbers with an
 * optional reventado bonus, three-digit Parley numbers, and day/month Juega Fecha dates. Each mode
 * loads the draw and its purchases, then splits each purchase's Ventas into "amount x numbers"
 * pairs with SepararPares and TryParsearPar. For each matching number it adds amount times the
 * draw's Primero, Segundo or Tercero, both to the purchase's Premio and to a per-position total.
 * Purchases whose Premio ends above zero get a pending-payment note and a printable summary. They
 * are collected and saved in one GuardarGanadoresAsync call before a ResultadoPremio is returned.
 */
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Mappers;
using System.Globalization;

namespace TiemposMaui.Services.Dominio;

/// <summary>
/// Servicio de cálculo de premios.
/// </summary>
public sealed class PremioService : IPremioService
{
    private readonly ICompraRepository _compras;
    private readonly ISorteoRepository _sorteos;
    private readonly IGanadorRepository _ganadores;
    private readonly IAcumuladoRepository _acumulados;
    /// <summary>
    /// Supplies only the reventado multiplier, read as text and parsed with ParsearDouble.
    /// </summary>
    private readonly IConfiguracionService _configuracion;

    public PremioService(
        ICompraRepository compras,
        ISorteoRepository sorteos,
        IGanadorRepository ganadores,
        IAcumuladoRepository acumulados,
        IConfiguracionService configuracion)
    {
        _compras = compras;
        _sorteos = sorteos;
        _ganadores = ganadores;
        _acumulados = acumulados;
        _configuracion = configuracion;
    }

    /// <summary>
    /// Standard calculation; throws InvalidOperationException when no draw has that name. The
    /// purchase source follows the draw's flags in the order Tica, Honduras, Salvador, so a draw
    /// with several flags uses the first one set. Unflagged draws use the general list.
    /// </summary>
    public async Task<ResultadoPremio> CalcularPremiosAsync(
        string sorteo,
        int numeroPremiado1,
        int numeroPremiado2,
        int numeroPremiado3,
        bool incluirReventados)
    {
        // ───────────────────────────────────────────────
        // 0. Obtener datos del sorteo y configuración previa
        // ───────────────────────────────────────────────
        var entidadSorteo = await _sorteos.ObtenerPorNombreAsync(sorteo).ConfigureAwait(false)
            ?? throw new InvalidOperationException($"No se encontró el sorteo '{sorteo}'.");
        
        var sorteoDominio = entidadSorteo.ToDominio();
        
        var multConf = await _configuracion.ObtenerMultiplicadorReventadosAsync().ConfigureAwait(false);
        // Unparseable or empty configuration text yields 0, and then reventado bets add nothing to
        // the first prize.
        double multiplicadorReventados = ParsearDouble(multConf);

        // ───────────────────────────────────────────────
        // 1. Obtener compras del sorteo
        // ───────────────────────────────────────────────
        IEnumerable<CompraEntity> compras;
        if (entidadSorteo.EsTica)
        {
            compras = await _compras.ObtenerTicaAsync(sorteo).ConfigureAwait(false);
        }
        else if (entidadSorteo.EsHonduras)
        {
            compras = await _compras.ObtenerHondurasAsync(sorteo).ConfigureAwait(false);
        }
        else if (entidadSorteo.EsSalvador)
        {
            compras = await _compras.ObtenerSalvadorAsync(sorteo).ConfigureAwait(false);
        }
        else
        {
            compras = await _compras.ObtenerPorSorteoAsync(sorteo).ConfigureAwait(false);
        }

        double premio1        = 0;
        double premio2        = 0;
        double premio3        = 0;
        double totalReventado = 0;
        var ganadoresList     = new List<Compra>();
        var ganadoresEntidad  = new List<GanadorEntity>();

        // Winning numbers are compared in two forms, padded and plain, so 7 matches ticket text
        // "07" or "7". Values of 100 or more keep all their digits, e.g. 123 gives "123".
        var strNum1 = numeroPremiado1.ToString("00", CultureInfo.InvariantCulture);
        var strNum2 = numeroPremiado2.ToString("00", CultureInfo.InvariantCulture);
        var strNum3 = numeroPremiado3.ToString("00", CultureInfo.InvariantCulture);

        foreach (var entidad in compras)
        {
            var compra = entidad.ToDominio();
            // Summed for every purchase, winning or not, whatever incluirReventados is.
            totalReventado += ParsearDouble(compra.MontoReventado);

            var paresVenta = SepararPares(compra.Ventas);
            // The REV banner is stripped before splitting. With incluirReventados off there are no
            // reventado pairs, and hayRev stays false.
            var paresRev   = incluirReventados ? SepararPares(LimpiarReventado(compra.VentaReventada)) : Array.Empty<string>();
            bool hayRev = paresRev.Length > 0;

            for (int i = 0; i < paresVenta.Length; i++)
            {
                if (!TryParsearPar(paresVenta[i], out double montoNormal, out var numerosVenta)) continue;
                
                double? montoRevSolo = null;
                // Reventado pairs line up with sale pairs by position: pair i of VentaReventada is
                // the bonus stake for pair i of Ventas. Only its amount is used and its numbers
                // are ignored; a missing or unparseable pair gives no bonus.
                if (hayRev && i < paresRev.Length && TryParsearPar(paresRev[i], out double montoRevLocal, out _))
                {
                    montoRevSolo = montoRevLocal;
                }

                 foreach (var num in numerosVenta)
                 {
                     // First prize is checked even when numeroPremiado1 is 0, while second and
                     // third are skipped when 0. A number listed twice in a pair pays twice, and a
                     // number equal to several winning numbers pays each of them. Example: amount
                     // 100 with Primero 80 adds 8000, and a reventado amount of 50 with multiplier
                     // 2 adds another 100.
                     if (num == strNum1 || num == numeroPremiado1.ToString(CultureInfo.InvariantCulture))
                     {
                         compra.Premio += (decimal)montoNormal * sorteoDominio.Primero;
                         premio1 += montoNormal * sorteoDominio.Primero;

                         // The reventado bonus applies to the first prize only.
                         if (montoRevSolo.HasValue)
                         {
                             compra.Premio += (decimal)(montoRevSolo.Value * multiplicadorReventados);
                             premio1 += montoRevSolo.Value * multiplicadorReventados;
                         }
                     }

                    if (numeroPremiado2 != 0 && (num == strNum2 || num == numeroPremiado2.ToString(CultureInfo.InvariantCulture)))
                    {
                        compra.Premio += (decimal)montoNormal * sorteoDominio.Segundo;
                        premio2 += montoNormal * sorteoDominio.Segundo;
                    }

                    if (numeroPremiado3 != 0 && (num == strNum3 || num == numeroPremiado3.ToString(CultureInfo.InvariantCulture)))
                    {
                        compra.Premio += (decimal)montoNormal * sorteoDominio.Tercero;
                        premio3 += montoNormal * sorteoDominio.Tercero;
                    }
                }
            }

            // A purchase counts as a winner once its Premio is above zero. The note is appended to
            // its Text, which is then stored as the ticket text.
            if (compra.Premio > 0)
            {
                compra.Text   += $"\nPremio:               {compra.Premio}\n   **Pendiente de Pago**";
                // Only the part of Monto before the first '+' is printed here; the Parley and
                // Juega Fecha summaries print Monto whole.
                compra.Imprime =
                    $"Factura: {compra.NumFactura}<br/>Monto: {compra.Monto.Split('+')[0]}<br/>" +
                    $"Premio: ¢{compra.Premio}<br/> Fecha Compra:{compra.FechaReal}<br/>";

                ganadoresList.Add(compra);

                ganadoresEntidad.Add(MapeadoresDominio.ToEntity(new Ganador
                {
                    Sorteo          = sorteo,
                    NumeroPremiado1 = numeroPremiado1,
                    NumeroPremiado2 = numeroPremiado2,
                    NumeroPremiado3 = numeroPremiado3,
                    TextoTicket     = compra.Text,
                    Premio          = compra.Premio,
                }));
            }
        }

        // Called once with every winner of this calculation, including when the list is empty.
        await _ganadores.GuardarGanadoresAsync(sorteo, ganadoresEntidad).ConfigureAwait(false);

        // The list total is read with all region flags false, whatever type this draw is, and does
        // not depend on the purchases read above.
        var todosNormales = await _acumulados.ObtenerListaAsync(sorteo, false, false, false, false).ConfigureAwait(false);
        double totalLista = (double)todosNormales.Sum(a => a.Monto);
        // Commission is a percentage of the list total: 50000 with Comision 10 gives 5000, and a
        // zero or negative Comision gives 0.
        double comision   = sorteoDominio.Comision > 0 ? totalLista * (double)sorteoDominio.Comision / 100.0 : 0;
        // ───────────────────────────────────────────────
        // Construir resultado final
        // ───────────────────────────────────────────────
        return new ResultadoPremio
        {
            TotalLista      = totalLista,
            TotalReventado  = totalReventado,
            PremioPrimero   = premio1,
            PremioSegundo   = premio2,
            PremioTercero   = premio3,
            PremioTotal     = premio1 + premio2 + premio3,
            Comision        = comision,
            Ganadores       = ganadoresList,
        };
    }

    /// <summary>
    /// Parley calculation. The draw is searched among all draws and must match the name and all
    /// three flags exactly, or InvalidOperationException is thrown. Numbers are compared as three
    /// digits and there is no reventado bonus. TotalLista, TotalReventado and Comision are left
    /// unset in the result.
    /// </summary>
    public async Task<ResultadoPremio> CalcularPremiosParleyAsync(
        string sorteo,
        int    numeroPremiado1,
        int    numeroPremiado2,
        int    numeroPremiado3,
        bool   esTica      = false,
        bool   esHonduras  = false,
        bool   esSalvador  = false)
    {
        // ───────────────────────────────────────────────
        // 0. Obtener datos del sorteo
        // ───────────────────────────────────────────────
        var sorteoEncontrado = 
            (await _sorteos.ObtenerTodosAsync().ConfigureAwait(false))
            .FirstOrDefault(s => s.Nombre      == sorteo
                              && s.EsTica     == esTica
                              && s.EsHonduras == esHonduras
                              && s.EsSalvador == esSalvador)
            ?? throw new InvalidOperationException($"No se encontró el sorteo Parley '{sorteo}'.");

        var sorteoDominio = sorteoEncontrado.ToDominio();

        // ───────────────────────────────────────────────
        // 1. Obtener ventas Parley
        // ───────────────────────────────────────────────
        var compras = await _compras.ObtenerParleyAsync(sorteo, esTica, esHonduras, esSalvador)
                                    .ConfigureAwait(false);

        double premio1 = 0;
        double premio2 = 0;
        double premio3 = 0;
        var ganadoresList    = new List<Compra>();
        var ganadoresEntidad = new List<GanadorEntity>();

        // Padded to three digits to match the normalized ticket numbers, e.g. 45 gives "045".
        var strP1 = numeroPremiado1.ToString("000", CultureInfo.InvariantCulture);
        var strP2 = numeroPremiado2.ToString("000", CultureInfo.InvariantCulture);
        var strP3 = numeroPremiado3.ToString("000", CultureInfo.InvariantCulture);

        foreach (var entidad in compras)
        {
            var compra = entidad.ToDominio();

            foreach (var par in SepararPares(compra.Ventas))
            {
                if (!TryParsearPar(par, out double monto, out var nums)) continue;

                foreach (var raw in nums)
                {
                    // Normaliza el número del ticket a 3 dígitos para comparar
                    var n = int.TryParse(raw, out int val) ? val.ToString("000", CultureInfo.InvariantCulture) : raw;

                    if (n == strP1 || n == numeroPremiado1.ToString(CultureInfo.InvariantCulture))
                    {
                        compra.Premio += (decimal)monto * sorteoDominio.Primero;
                        premio1       += monto * sorteoDominio.Primero;
                    }
                    if (numeroPremiado2 != 0 && (n == strP2 || n == numeroPremiado2.ToString(CultureInfo.InvariantCulture)))
                    {
                        compra.Premio += (decimal)monto * sorteoDominio.Segundo;
                        premio2       += monto * sorteoDominio.Segundo;
                    }
                    if (numeroPremiado3 != 0 && (n == strP3 || n == numeroPremiado3.ToString(CultureInfo.InvariantCulture)))
                    {
                        compra.Premio += (decimal)monto * sorteoDominio.Tercero;
                        premio3       += monto * sorteoDominio.Tercero;
                    }
                }
            }

            if (compra.Premio > 0)
            {
                compra.Text   += $"\nPremio:               {compra.Premio}\n   **Pendiente de Pago**";
                compra.Imprime =
                    $"Factura: {compra.NumFactura}<br/>Monto: {compra.Monto}<br/>" +
                    $"Premio: ¢{compra.Premio}<br/> Fecha Compra:{compra.FechaReal}<br/>";

                ganadoresList.Add(compra);
                ganadoresEntidad.Add(MapeadoresDominio.ToEntity(new Ganador
                {
                    Sorteo          = sorteo,
                    NumeroPremiado1 = numeroPremiado1,
                    NumeroPremiado2 = numeroPremiado2,
                    NumeroPremiado3 = numeroPremiado3,
                    TextoTicket     = compra.Text,
                    Premio          = compra.Premio,
                }));
            }
        }

        await _ganadores.GuardarGanadoresAsync(sorteo, ganadoresEntidad).ConfigureAwait(false);

        return new ResultadoPremio
        {
            PremioPrimero = premio1,
            PremioSegundo = premio2,
            PremioTercero = premio3,
            PremioTotal   = premio1 + premio2 + premio3,
            Ganadores     = ganadoresList,
        };
    }

    /// <summary>
    /// Juega Fecha calculation. Winning values are day and month strings joined as "day/month" and
    /// compared as exact text, so "5/3" does not match a ticket's "05/03". A position whose day is
    /// blank is never paid; only the day is tested for blank.
    /// </summary>
    public async Task<ResultadoPremio> CalcularPremiosJuegaFechaAsync(
        string sorteo,
        string diaPremiado1, string mesPremiado1,
        string diaPremiado2, string mesPremiado2,
        string diaPremiado3, string mesPremiado3)
    {
        // ───────────────────────────────────────────────
        // 0. Obtener datos del sorteo
        // ───────────────────────────────────────────────
        var entidadSorteo = await _sorteos.ObtenerPorNombreAsync(sorteo).ConfigureAwait(false)
            ?? throw new InvalidOperationException($"No se encontró el sorteo Juega Fecha '{sorteo}'.");
        
        var sorteoDominio = entidadSorteo.ToDominio();

        // ───────────────────────────────────────────────
        // 1. Obtener ventas Juega Fecha
        // ───────────────────────────────────────────────
        var compras = await _compras.ObtenerJuegaFechaAsync(sorteo).ConfigureAwait(false);

        double premio1 = 0;
        double premio2 = 0;
        double premio3 = 0;
        var ganadoresList    = new List<Compra>();
        var ganadoresEntidad = new List<GanadorEntity>();

        var strFecha1 = diaPremiado1 + "/" + mesPremiado1;
        var strFecha2 = diaPremiado2 + "/" + mesPremiado2;
        var strFecha3 = diaPremiado3 + "/" + mesPremiado3;

        foreach (var entidad in compras)
        {
            var compra = entidad.ToDominio();

            foreach (var par in SepararPares(compra.Ventas))
            {
                // TryParsearPar splits numbers on '-', so a date such as "12/08" stays one
                // element.
                if (!TryParsearPar(par, out double monto, out var fechas)) continue;

                foreach (var fecha in fechas)
                {
                    if (fecha == strFecha1 && !string.IsNullOrWhiteSpace(diaPremiado1))
                    {
                        compra.Premio += (decimal)monto * sorteoDominio.Primero;
                        premio1       += monto * sorteoDominio.Primero;
                    }
                    if (fecha == strFecha2 && !string.IsNullOrWhiteSpace(diaPremiado2))
                    {
                        compra.Premio += (decimal)monto * sorteoDominio.Segundo;
                        premio2       += monto * sorteoDominio.Segundo;
                    }
                    if (fecha == strFecha3 && !string.IsNullOrWhiteSpace(diaPremiado3))
                    {
                        compra.Premio += (decimal)monto * sorteoDominio.Tercero;
                        premio3       += monto * sorteoDominio.Tercero;
                    }
                }
            }

            if (compra.Premio > 0)
            {
                compra.Text   += $"\nPremio:               {compra.Premio}\n   **Pendiente de Pago**";
                compra.Imprime =
                    $"Factura: {compra.NumFactura}<br/>Monto: {compra.Monto}<br/>" +
                    $"Premio: ¢{compra.Premio}<br/> Fecha Compra:{compra.FechaReal}<br/>";

                ganadoresList.Add(compra);
                ganadoresEntidad.Add(MapeadoresDominio.ToEntity(new Ganador
                {
                    Sorteo          = sorteo,
                    NumeroPremiado1 = int.TryParse(diaPremiado1, out var p1) ? p1 : -1,
                    NumeroPremiado2 = int.TryParse(diaPremiado2, out var p2) ? p2 : -1,
                    NumeroPremiado3 = int.TryParse(diaPremiado3, out var p3) ? p3 : -1,
                    TextoTicket     = compra.Text,
                    Premio          = compra.Premio,
                }));
            }
        }

        await _ganadores.GuardarGanadoresAsync(sorteo, ganadoresEntidad).ConfigureAwait(false);

        return new ResultadoPremio
        {
            PremioPrimero = premio1,
            PremioSegundo = premio2,
            PremioTercero = premio3,
            PremioTotal   = premio1 + premio2 + premio3,
            Ganadores     = ganadoresList,
        };
    }

    // ───────────────────────────────────────────────
    // Helpers privados
    // ───────────────────────────────────────────────

    /// <summary>
    /// Elimina el prefijo "--------REV-------- \n      " de la venta reventada,
    /// dejando solo los pares monto×números del premio al reventado.
    /// </summary>
    private static string LimpiarReventado(string ventaReventada)
        => ventaReventada
            .Replace("--------REV-------- \n      ", string.Empty)
            .Trim();

    /// <summary>
    /// Separa una cadena de pares terminados en ';' en un arreglo.
    /// </summary>
    private static string[] SepararPares(string crudo)
    {
        // Null or blank input gives an empty array, so the callers' loops run zero times.
        if (string.IsNullOrWhiteSpace(crudo)) return Array.Empty<string>();
        // Trailing ';' are trimmed and empty entries dropped, e.g. "100x45;;50x12;" gives
        // ["100x45", "50x12"]. Whitespace inside entries is kept.
        return crudo.Trim().TrimEnd(';')
                    .Split(';', StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Intenta parsear "monto x n1-n2-n3" en un valor double y su arreglo de números.
    /// </summary>
    private static bool TryParsearPar(string par, out double monto, out string[] numeros)
    {
        monto   = 0;
        numeros = Array.Empty<string>();

        // Formato típico: "100x45-12-67" o " 100 x 45-12-67"
        var normalizado = par.Replace(" x ", "x");
        // Text after a second 'x' is ignored, since only partes[0] and partes[1] are read.
        // Example: "100x45-12-67" gives monto 100 and numeros ["45", "12", "67"].
        var partes = normalizado.Split('x');
        if (partes.Length < 2) return false;

        if (!double.TryParse(partes[0], NumberStyles.Any, CultureInfo.InvariantCulture, out monto))
            return false;

        numeros = partes[1].Split('-', StringSplitOptions.RemoveEmptyEntries);
        // Returns false when nothing but dashes follows the 'x'. The amount is already set by
        // then, but callers skip the pair.
        return numeros.Length > 0;
    }

    /// <summary>
    /// NumberStyles.Any with the invariant culture reads "1,250.5" as 1250.5; null or unparseable
    /// text gives 0 instead of throwing.
    /// </summary>
    private static double ParsearDouble(string texto)
        => double.TryParse(texto, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : 0;
}
