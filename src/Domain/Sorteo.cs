/*
 * A draw model with the same values as SorteoEntity, except that Id is a string and the closing
 * time is one TimeSpan instead of separate hour and minute integers.
 */
namespace TiemposMaui.Domain;

/// <summary>
/// Sorteo (draw): prize multipliers, commission and closing time.
/// </summary>
public sealed class Sorteo
{
    public string Id { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public int Primero { get; set; }
    public int Segundo { get; set; }
    public int Tercero { get; set; }
    public decimal Comision { get; set; }
    public int Consecutivo { get; set; }
    public TimeSpan HoraCierre { get; set; }
    public DateTime? CerradoHasta { get; set; }
    public bool EsJuega3 { get; set; }
    public bool EsJuegaFecha { get; set; }
    public bool EsTica { get; set; }
    public bool EsHonduras { get; set; }
    public bool EsSalvador { get; set; }
    public string CodigoApi { get; set; } = string.Empty;
    public string HoraResultado { get; set; } = string.Empty;
}
