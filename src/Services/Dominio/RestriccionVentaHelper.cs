/*
 * Checks whether a new sale of bets breaks the active number restrictions, taking into account
 * bets already recorded. Validar normalizes every number with NormalizeNumber, sums the existing
 * amounts per number, and then walks the new bets in order against the first active rule for each
 * number key. It returns a message for blocked numbers before one for exceeded limits, or null
 * when the sale passes. A rule's text either blocks the number or sets a limit, given as a fixed
 * amount or as a percentage of the combined total of existing and new bets. ParseMontoPorNumero
 * turns "amount x numbers" text into Apuesta values.
 */
using System.Globalization;
using TiemposMaui.Data.Entities;

namespace TiemposMaui.Services.Dominio;

public static class RestriccionVentaHelper
{
    public sealed record Apuesta(string Numero, decimal Monto);

    public static string? Validar(
        IReadOnlyList<RestriccionEntity> restricciones,
        IEnumerable<Apuesta> apuestasNuevas,
        IEnumerable<Apuesta> apuestasExistentes)
    {
        // Bets with zero or negative amounts are dropped, so a sale made only of such bets returns
        // null before any rule is consulted.
        var nuevas = apuestasNuevas.Select(a => new Apuesta(NormalizeNumber(a.Numero), a.Monto))
            .Where(a => a.Monto > 0)
            .ToList();

        if (nuevas.Count == 0) return null;

        var existentes = apuestasExistentes.Select(a => new Apuesta(NormalizeNumber(a.Numero), a.Monto))
            .Where(a => a.Monto > 0)
            .ToList();

        // Running per-number totals grow as new bets are accepted, so repeats of a number in the
        // same sale count together, e.g. limit 100, existing 60 on "07", new 30 then 20: 90
        // passes, 110 exceeds.
        var running = existentes.GroupBy(a => a.Numero)
            .ToDictionary(g => g.Key, g => g.Sum(a => a.Monto));

        // Includes every new bet, even ones later rejected; percentage limits are computed from
        // this total.
        var totalLista = existentes.Sum(a => a.Monto) + nuevas.Sum(a => a.Monto);

        // Keys are normalized the same way as bet numbers, so NumberText "7" and Numero 7 both
        // land on "07"; only the first active rule per key is kept.
        var reglas = restricciones
            .Where(r => r.IsActive)
            .GroupBy(NumberKey)
            .ToDictionary(g => g.Key, g => g.First());

        var bloqueados = new List<string>();
        var sobrepasados = new List<string>();

        foreach (var apuesta in nuevas)
        {
            if (!reglas.TryGetValue(apuesta.Numero, out var regla))
            {
                // Numbers without a rule still accumulate, though nothing later reads them against
                // a limit.
                running[apuesta.Numero] = running.GetValueOrDefault(apuesta.Numero) + apuesta.Monto;
                continue;
            }

            var valor = (regla.MontoTexto ?? string.Empty).Trim();

            if (EsBloqueo(valor))
            {
                bloqueados.Add(apuesta.Numero);
                continue;
            }

            var proyectado = running.GetValueOrDefault(apuesta.Numero) + apuesta.Monto;
            // A limit of 0 (empty or unparseable text) means unrestricted; a bet that exceeds is
            // not added to the running total.
            var limite = ObtenerLimite(valor, totalLista);

            if (limite > 0 && proyectado > limite)
                sobrepasados.Add(apuesta.Numero);
            else
                running[apuesta.Numero] = proyectado;
        }

        // Blocked numbers take priority over exceeded limits; Distinct collapses repeated numbers
        // in the message.
        if (bloqueados.Count > 0)
            return $"Esta venta no se puede realizar. Número bloqueado: {string.Join(", ", bloqueados.Distinct())}";

        if (sobrepasados.Count > 0)
            return $"Esta venta sobrepasa la restricción del número: {string.Join(", ", sobrepasados.Distinct())}";

        return null;
    }

    /// <summary>
    /// Items are separated by ';' and each reads "amount x n1-n2", e.g. "5x07-12; 10x3" yields
    /// (07,5), (12,5), (3,10) without a normalizer; items lacking a lowercase 'x' or a parseable
    /// amount are skipped, and nothing runs until the result is enumerated.
    /// </summary>
    public static IEnumerable<Apuesta> ParseMontoPorNumero(string? raw, Func<string, string>? normalizarNumero = null)
    {
        if (string.IsNullOrWhiteSpace(raw)) yield break;

        var items = raw.Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

        foreach (var item in items)
        {
            var montoYNumeros = item.Split('x', 2, StringSplitOptions.TrimEntries);
            if (montoYNumeros.Length != 2) continue;
            if (!decimal.TryParse(montoYNumeros[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var monto)) continue;

            var numeros = montoYNumeros[1].Split('-', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            foreach (var numero in numeros)
            {
                var normalizado = normalizarNumero?.Invoke(numero) ?? numero;
                yield return new Apuesta(normalizado, monto);
            }
        }
    }

    public static string NormalizeNumber(string value)
    {
        var trimmed = (value ?? string.Empty).Trim();

        // NumberStyles.None accepts digits only; short values pad to two digits ("7" to "07"),
        // longer ones keep their width ("007" stays "007"), and anything else, including values
        // too large for int, is upper-cased.
        if (int.TryParse(trimmed, NumberStyles.None, CultureInfo.InvariantCulture, out var numero))
        {
            return trimmed.Length > 2
                ? numero.ToString(new string('0', trimmed.Length), CultureInfo.InvariantCulture)
                : numero.ToString("00", CultureInfo.InvariantCulture);
        }

        return trimmed.ToUpperInvariant();
    }

    private static string NumberKey(RestriccionEntity restriction)
    {
        // Without NumberText, Numero 0–99 pads to two digits and other values print plainly, e.g.
        // 150 gives "150".
        return !string.IsNullOrWhiteSpace(restriction.NumberText)
            ? NormalizeNumber(restriction.NumberText)
            : restriction.Numero switch
            {
                >= 0 and <= 99 => restriction.Numero.ToString("00", CultureInfo.InvariantCulture),
                _ => restriction.Numero.ToString(CultureInfo.InvariantCulture)
            };
    }

    /// <summary>
    /// Compared after trimming, so the exact text "0" blocks rather than meaning a zero limit.
    /// </summary>
    private static bool EsBloqueo(string texto) =>
        texto.Equals("B", StringComparison.OrdinalIgnoreCase)
        || texto.Equals("bloqueado", StringComparison.OrdinalIgnoreCase)
        || texto == "0";

    private static decimal ObtenerLimite(string texto, decimal totalLista)
    {
        if (string.IsNullOrWhiteSpace(texto)) return 0;

        // "10%" with a total of 500 gives 50; only trailing percent signs are removed before
        // parsing.
        if (texto.Contains('%', StringComparison.Ordinal))
        {
            if (!decimal.TryParse(texto.TrimEnd('%'), NumberStyles.Any, CultureInfo.InvariantCulture, out var pct))
                return 0;
            return totalLista * pct / 100;
        }

        return decimal.TryParse(texto, NumberStyles.Any, CultureInfo.InvariantCulture, out var monto)
            ? monto
            : 0;
    }
}
