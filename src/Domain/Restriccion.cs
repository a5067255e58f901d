/*
 * A number limit holding Numero, plus Monto and NumMont as strings.
 */
namespace TiemposMaui.Domain;

public sealed class Restriccion
{
    public int Numero { get; set; }
    public string Monto { get; set; } = string.Empty;
    public string NumMont { get; set; } = string.Empty;
}
