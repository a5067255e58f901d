namespace TiemposMaui.Domain;

/// <summary>
/// Monto acumulado de un número en un sorteo, con sus textos de presentación.
/// </summary>
public sealed class AcumuladoNumero
{
    /// <summary>
    /// Only Numero and Monto are stored; the text and Color fields are built for display.
    /// </summary>
    public int Numero { get; set; }
    public decimal Monto { get; set; }
    public string? NumMont1 { get; set; }
    public string? NumMont2 { get; set; }
    public string? NumMont3 { get; set; }
    public string? NumMont4 { get; set; }
    public string? NumMont5 { get; set; }
    public string? NumMont6 { get; set; }
    public string? Color { get; set; }
}
