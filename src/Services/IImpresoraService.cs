namespace TiemposMaui.Services;

/// <summary>
/// Servicio para imprimir tickets en impresoras térmicas Bluetooth.
/// </summary>
public interface IImpresoraService
{
    /// <summary>
    /// Imprime un ticket de compra en la impresora Bluetooth configurada.
    /// </summary>
    /// <param name="textoTicket">Texto del ticket a imprimir.</param>
    /// <param name="macImpresora">Dirección MAC de la impresora Bluetooth.</param>
    /// <returns>True si la impresión fue exitosa, false en caso contrario.</returns>
    Task<bool> ImprimirAsync(string textoTicket, string macImpresora);

    /// <summary>
    /// Verifica si Bluetooth está disponible en el dispositivo.
    /// </summary>
    Task<bool> EstaDisponibleAsync();

    /// <summary>
    /// Obtiene la lista de dispositivos Bluetooth emparejados.
    /// </summary>
    Task<List<(string Nombre, string Direccion)>> ObtenerDispositivosVinculadosAsync();
}
