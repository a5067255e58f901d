using TiemposMaui.Domain;

namespace TiemposMaui.Services;

/// <summary>
/// Transporta la última venta confirmada para prellenar el flujo de repetición.
/// </summary>
public interface IRepeticionFacturaService
{
    /// <summary>
    /// Stores a confirmed purchase so a later screen can prefill a repeat sale.
    /// </summary>
    void Preparar(Compra compra);

    /// <summary>
    /// Returns the stored purchase, or null when none has been prepared.
    /// </summary>
    Compra? Consumir();
}
