namespace TiemposMaui.Services;

/// <summary>
/// Checks that the running app is the official build (package name, signature, environment).
/// </summary>
public interface IAppIntegrityService
{
    Task<IntegrityResult> ValidateAsync();
    string GetSigningCertificateSha256();
    bool IsDebugBuild();
    bool IsPackageNameValid();
}
