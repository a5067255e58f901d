/*
 * A fund movement with its text and date, both kept as strings.
 */
namespace TiemposMaui.Domain;

public sealed class MovimientoFondo
{
    public string Texto { get; set; } = string.Empty;
    public string Fecha { get; set; } = string.Empty;
}
