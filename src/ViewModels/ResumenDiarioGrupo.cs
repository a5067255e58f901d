using System.Collections.ObjectModel;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Grupo del resumen (un país, o grupo y horario en el resumen por sorteo) con sus filas.
/// </summary>
public sealed class ResumenDiarioGrupo
{
    public string Pais { get; set; } = string.Empty;
    public string Bandera { get; set; } = string.Empty;
    public decimal VentaBruta { get; set; }
    public decimal VentaNeta { get; set; }
    public int Tickets { get; set; }
    public string TotalTexto { get; set; } = string.Empty;
    public string VentaBrutaTexto { get; set; } = string.Empty;
    public string GananciaTexto { get; set; } = string.Empty;
    public bool IsExpanded { get; set; }
    public ObservableCollection<ResumenDiarioFila> Filas { get; } = [];
}
