/*
 * Holds one summary row as plain settable values: the counters and decimal totals, plus display
 * strings that whoever fills the row must set separately.
 */
namespace TiemposMaui.ViewModels;

/// <summary>
/// Fila del resumen: un sorteo de un juego y país. Se usa como clave por referencia.
/// </summary>
public sealed class ResumenDiarioFila
{
    public string Pais { get; set; } = string.Empty;
    public string Juego { get; set; } = string.Empty;
    public string Sorteo { get; set; } = string.Empty;
    public string Horario { get; set; } = string.Empty;
    public string CodigoApi { get; set; } = string.Empty;
    public int Tickets { get; set; }
    public int Anulados { get; set; }
    public decimal VentaBruta { get; set; }
    public decimal Venta { get; set; }
    public decimal MontoAnulado { get; set; }
    public decimal Premios { get; set; }
    public string NumeroGanador { get; set; } = string.Empty;
    /// <summary>
    /// None of the Texto properties is formatted here from its matching number, so changing
    /// VentaBruta alone leaves VentaBrutaTexto showing the old figure.
    /// </summary>
    public string VentaBrutaTexto { get; set; } = string.Empty;
    public string VentaTexto { get; set; } = string.Empty;
    public string PremiosTexto { get; set; } = string.Empty;
    public string GananciaTexto { get; set; } = string.Empty;
}
