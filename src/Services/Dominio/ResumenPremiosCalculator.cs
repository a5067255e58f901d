/*
 * Counts how many non-voided purchases win a draw and how much must be paid in total. For each
 * purchase, its Ventas text is parsed through VentaService.ParsearVentasRaw and every matching
 * amount is multiplied by sorteo.Primero. Purchases that are neither parley nor date-style also
 * have their VentaReventada text parsed, with matches paid at the given multiplier. Coincide
 * decides a match: date-style purchases compare day and month with the result, and the rest
 * compare numbers padded to three digits for parley and two otherwise.
 */
using System.Globalization;
using TiemposMaui.Data.Entities;
using TiemposMaui.Domain;

namespace TiemposMaui.Services.Dominio;

public static class ResumenPremiosCalculator
{
    public static Resultado Calcular(
        IReadOnlyList<CompraEntity> compras,
        SorteoEntity sorteo,
        ResultadoLoto resultado,
        decimal multiplicadorReventado)
    {
        // Without a result text nothing can match, so zero winners and zero amount are returned
        // before any purchase is parsed.
        if (string.IsNullOrWhiteSpace(resultado.Resultado))
            return new Resultado(0, 0m);

        var ticketsGanadores = 0;
        var montoPagar = 0m;

        foreach (var compra in compras.Where(c => !c.EsAnulada))
        {
            var monto = 0m;

            foreach (var (numero, valor) in VentaService.ParsearVentasRaw(compra.Ventas))
            {
                if (Coincide(numero, compra, resultado))
                    monto += valor * sorteo.Primero;
            }

            if (!compra.EsParley && !compra.EsJuegaFecha && !string.IsNullOrWhiteSpace(compra.VentaReventada))
            {
                // The separator marker is stripped so it is not parsed as a bet.
                var ventaReventada = compra.VentaReventada.Replace("--------REV--------", string.Empty).Trim();

                foreach (var (numero, valor) in VentaService.ParsearVentasRaw(ventaReventada))
                {
                    if (Coincide(numero, compra, resultado))
                        monto += valor * multiplicadorReventado;
                }
            }

            // A purchase counts once as a winner however many of its bets match, and only when its
            // total is positive.
            if (monto <= 0) continue;

            ticketsGanadores++;
            montoPagar += monto;
        }

        return new Resultado(ticketsGanadores, montoPagar);
    }

    private static bool Coincide(string numeroApostado, CompraEntity compra, ResultadoLoto resultado)
    {
        if (compra.EsJuegaFecha)
        {
            // Expects "day/month", e.g. "15/ENE" matches Dia 15 and Mes 1; the month goes through
            // MesNumero.
            var piezas = numeroApostado.Trim().Split('/', StringSplitOptions.TrimEntries);
            return piezas.Length == 2
                && resultado.Dia is not null
                && resultado.Mes is not null
                && int.TryParse(piezas[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var dia)
                && dia == resultado.Dia
                && MesNumero(piezas[1]) == resultado.Mes;
        }

        var ancho = compra.EsParley ? 3 : 2;
        // Padding makes "7" and "007" equal for parley; Calcular has already ensured the result
        // text is not blank.
        return NormalizarNumero(numeroApostado, ancho) == NormalizarNumero(resultado.Resultado!, ancho);
    }

    private static string NormalizarNumero(string valor, int ancho)
    {
        // Non-numeric values are compared as trimmed text without padding.
        if (!int.TryParse(valor.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var numero))
            return valor.Trim();

        return numero.ToString(new string('0', ancho), CultureInfo.InvariantCulture);
    }

    private static int MesNumero(string mes)
    {
        // Accepts 1–12 or Spanish month names and abbreviations; anything else gives 0.
        var normalizado = mes.Trim().ToUpperInvariant();

        if (int.TryParse(normalizado, out var numero) && numero is >= 1 and <= 12)
            return numero;

        return normalizado switch
        {
            "ENE" or "ENERO" => 1,
            "FEB" or "FEBRERO" => 2,
            "MAR" or "MARZO" => 3,
            "ABR" or "ABRIL" => 4,
            "MAY" or "MAYO" => 5,
            "JUN" or "JUNIO" => 6,
            "JUL" or "JULIO" => 7,
            "AGO" or "AGOSTO" => 8,
            "SEP" or "SEPT" or "SEPTIEMBRE" => 9,
            "OCT" or "OCTUBRE" => 10,
            "NOV" or "NOVIEMBRE" => 11,
            "DIC" or "DICIEMBRE" => 12,
            _ => 0
        };
    }

    public sealed record Resultado(int TicketsGanadores, decimal MontoPagar);
}
