using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;

namespace TiemposMaui.ViewModels;

/// <summary>Ítem para la lista de impresoras emparejadas.</summary>
public sealed class PrinterInfo
{
    /// <summary>
    /// Display name of a paired printer.
    /// </summary>
    public string Nombre { get; set; } = string.Empty;
    /// <summary>
    /// The printer's MAC address.
    /// </summary>
    public string Mac { get; set; } = string.Empty;
}
