namespace TiemposMaui.Services;

/// <summary>
/// Consulta reportes agregados publicados por el backend online.
/// </summary>
public interface IResumenOnlineService
{
    /// <summary>
    /// Group and schedule are optional filters; a null result means no summary was returned.
    /// </summary>
    Task<ResumenOnlineDto?> ObtenerResumenDiarioAsync(DateTime fecha, string? grupo = null, string? horario = null, CancellationToken cancellationToken = default);
}
