namespace TiemposMaui.Services;

public interface IOnlineGuardService
{
    /// <summary>
    /// Every check returns an OnlineGuardResult, so callers inspect the result instead of catching
    /// exceptions.
    /// </summary>
    Task<OnlineGuardResult> EnsureOnlineAsync();
    Task<OnlineGuardResult> EnsureAuthenticatedOnlineAsync();
}
