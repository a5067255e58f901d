/*
 * Holds at most one pending purchase: Preparar stores a copy of the given Compra, replacing any
 * earlier one, and Consumir hands it out once and clears it, so a second Consumir returns null
 * until Preparar runs again.
 */
using TiemposMaui.Domain;

namespace TiemposMaui.Services;

/// <summary>
/// Guarda temporalmente una compra cerrada para abrirla como ticket inmutable
/// desde el historial local, sin tocar el ticket que el vendedor está editando.
/// </summary>
public sealed class RepeticionFacturaService : IRepeticionFacturaService
{
    private Compra? _pendiente;

    public void Preparar(Compra compra)
    {
        _pendiente = Copiar(compra);
    }

    public Compra? Consumir()
    {
        var compra = _pendiente;
        _pendiente = null;
        return compra;
    }

    /// <summary>
    /// Builds a new Compra by assigning each listed property from the source, so reassigning
    /// properties on the original later does not change the pending copy.
    /// </summary>
    private static Compra Copiar(Compra compra)
    {
        return new Compra
        {
            NumFactura = compra.NumFactura,
            Ventas = compra.Ventas,
            Monto = compra.Monto,
            Sorteo = compra.Sorteo,
            Vendedor = compra.Vendedor,
            Fecha = compra.Fecha,
            Text = compra.Text,
            TextRev = compra.TextRev,
            FechaReal = compra.FechaReal,
            Premio = compra.Premio,
            Imprime = compra.Imprime,
            FechaAnula = compra.FechaAnula,
            VentaReventada = compra.VentaReventada,
            MontoReventado = compra.MontoReventado,
            Cliente = compra.Cliente,
            EsParley = compra.EsParley,
            EsJuegaFecha = compra.EsJuegaFecha,
            EsTica = compra.EsTica,
            EsHonduras = compra.EsHonduras,
            EsSalvador = compra.EsSalvador,
            Uuid = compra.Uuid
        };
    }
}
