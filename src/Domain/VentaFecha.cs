/*
 * Plain data holder for a date play: day and month as text, a decimal amount, and printed text.
 */
namespace TiemposMaui.Domain;

/// <summary>
/// Jugada por fecha.
/// </summary>
public sealed class VentaFecha
{
    public string Id { get; set; }
    public string Dia { get; set; } = string.Empty;
    public string Mes { get; set; } = string.Empty;
    public decimal Monto { get; set; }
    public string Impresion { get; set; } = string.Empty;
}
