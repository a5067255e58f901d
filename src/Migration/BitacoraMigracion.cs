/*
 * Keeps migration warnings and errors in memory as tagged text lines, in the order they are
 * logged.
 */
namespace TiemposMaui.Migration;

public sealed class BitacoraMigracion : IBitacoraMigracion
{
    private readonly List<string> _entradas = new();

    public IReadOnlyList<string> Entradas => _entradas;

    public void Advertir(string mensaje)
    {
        _entradas.Add($"[ADVERTENCIA] {mensaje}");
    }

    public void Error(string mensaje, Exception excepcion)
    {
        // Only the exception's Message is kept; its stack trace and inner exceptions are not
        // recorded.
        _entradas.Add($"[ERROR] {mensaje} :: {excepcion.Message}");
    }
}
