/*
 * Describes the outcome of a sale as one of three states plus a message and an optional purchase.
 * The private constructor limits creation to the three factory methods, and only Exitosa sets
 * Compra, while the other two carry a message instead.
 */
using TiemposMaui.Domain;

namespace TiemposMaui.Services.Dominio;

public sealed class ResultadoVenta
{
    private ResultadoVenta(EstadoVenta estado, string mensaje, Compra? compra)
    {
        Estado = estado;
        Mensaje = mensaje;
        Compra = compra;
    }

    public EstadoVenta Estado { get; }
    public string Mensaje { get; }
    public Compra? Compra { get; }
    public bool EsExitosa => Estado == EstadoVenta.Exitosa;

    public static ResultadoVenta Exitosa(Compra compra) =>
        new(EstadoVenta.Exitosa, string.Empty, compra);

    public static ResultadoVenta RequiereConfirmacion(string mensaje) =>
        new(EstadoVenta.RequiereConfirmacion, mensaje, null);

    public static ResultadoVenta Rechazada(string mensaje) =>
        new(EstadoVenta.Rechazada, mensaje, null);
}
