namespace TiemposMaui.Services;

/// <summary>
/// Guard para validar que la app tiene conexion a internet antes de operaciones criticas.
/// </summary>
public interface IOnlineGuardService
{
    // Every check returns an OnlineGuardResult, so callers inspect the result instead of catching
    // exceptions.
    /// <summary>
    /// Comprueba si hay conexion a internet y el servidor es alcanzable.
    /// </summary>
    Task<OnlineGuardResult> EnsureOnlineAsync();

    /// <summary>
    /// Comprueba conexion + autenticacion (token vigente).
    /// </summary>
    Task<OnlineGuardResult> EnsureAuthenticatedOnlineAsync();
}
