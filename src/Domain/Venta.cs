namespace TiemposMaui.Domain;

/// <summary>
/// One line of a 2-digit sale: number 00-99, amount and reventado amount.
/// </summary>
public sealed class Venta
{
    public int Numero { get; set; }
    public decimal Monto { get; set; }
    public decimal Reventado { get; set; }
}
