namespace TiemposMaui.Services;

/// <summary>
/// Busca en el backend una version mas nueva de la app, la descarga y la entrega al instalador.
/// </summary>
public interface IAppUpdateService
{
    /// <summary>
    /// With manual=true the user is told when the app is up to date or what failed.
    /// </summary>
    Task CheckForUpdatesAsync(bool manual);
}
