namespace TiemposMaui.Domain;

/// <summary>
/// Jugada de parley.
/// </summary>
public sealed class VentaParley
{
    /// <summary>
    /// Unlike VentaFecha, neither Id nor Impresion gets a default, so both stay null until
    /// assigned.
    /// </summary>
    public string Id { get; set; }

    public int Numero { get; set; }

    public decimal Monto { get; set; }
    public string Impresion { get; set; }
}
