namespace TiemposMaui.Services;

/// <summary>
/// Consulta resultados oficiales publicados por el servidor.
/// </summary>
public interface IResultadoLotoService
{
    /// <summary>
    /// Obtiene el primer resultado disponible para el juego y la fecha indicados.
    /// </summary>
    Task<ResultadoLoto?> ObtenerAsync(string juego, DateTime fecha, string? horaPreferida = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Obtiene el resultado del juego Juega3 para un país específico.
    /// </summary>
    Task<ResultadoLoto?> ObtenerJuega3PaisAsync(string pais, DateTime fecha, string? horaPreferida = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Obtiene el resultado de un juego para un país específico.
    /// </summary>
    Task<ResultadoLoto?> ObtenerPaisAsync(string pais, string juego, DateTime fecha, string? horaPreferida = null, CancellationToken cancellationToken = default);
}
