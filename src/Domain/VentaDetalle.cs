namespace TiemposMaui.Domain;

/// <summary>
/// Una partida de venta dentro de un ticket: un número y un monto.
/// </summary>
public sealed class VentaDetalle
{
    /// <summary>
    /// Kept as text, matching the raw number part of Ventas.
    /// </summary>
    public string Numero { get; set; } = string.Empty;
    public decimal Monto { get; set; }
}
