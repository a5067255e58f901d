namespace TiemposMaui.Services;

/// <summary>
/// Hands a downloaded package to the system installer.
/// </summary>
public interface IApkInstallerService
{
    Task<bool> CanInstallPackagesAsync();
    Task OpenInstallPermissionSettingsAsync();
    Task<(bool Exito, string? Error)> InstallAsync(string apkPath);
}
