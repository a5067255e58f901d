namespace TiemposMaui.Services;

/// <summary>
/// Login, token refresh, password change and logout against the sales backend.
/// </summary>
public interface IAuthService
{
    Task<(bool ok, string message)> LoginAsync(string username, string password);
    Task<(bool ok, string message)> RefreshAsync();
    Task<VendedorSesion?> GetCurrentUserAsync();
    Task<(bool ok, string message)> BootstrapAsync();
    Task<(bool ok, string message)> ChangePasswordAsync(string currentPassword, string newPassword);
    Task LogoutAsync();
    Task<bool> ValidateOnlineAsync();
    Task<bool> CanUseOfflineAsync();
    Task<string?> GetValidAccessTokenAsync();
}
