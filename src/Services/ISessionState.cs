/*
 * Holds mutable, settable session state: the current draw for each game and country variant, the
 * logged-in seller and tenant, feature flags, authentication tokens and their expiry times, and
 * device identity. An enum of app integrity check results is declared next to it.
 */
using System;
using TiemposMaui.Domain;

namespace TiemposMaui.Services;

public interface ISessionState
{
    Sorteo? SorteoActual { get; set; }
    Sorteo? SorteoActualParley { get; set; }
    Sorteo? SorteoActualParleyTica { get; set; }
    Sorteo? SorteoActualParleyHonduras { get; set; }
    Sorteo? SorteoActualJuegaFecha { get; set; }
    Sorteo? SorteoActualTica { get; set; }
    Sorteo? SorteoActualHonduras { get; set; }
    Sorteo? SorteoActualSalvador { get; set; }
    /// <summary>
    /// Vendedor is a plain string kept alongside the richer VendedorActual object, so the two can
    /// be set independently of each other.
    /// </summary>
    string Vendedor { get; set; }
    VendedorSesion? VendedorActual { get; set; }
    TenantSesion? TenantActual { get; set; }
    bool EsAdministrador { get; set; }
    int NumeroFactura { get; set; }
    DateTime FechaRed { get; set; }
    bool ProgramaActivo { get; set; }
    bool ParleyActivo { get; set; }
    bool JuegaFechaActivo { get; set; }
    bool ReventadosActivo { get; set; }
    string AccessToken { get; set; }
    string RefreshToken { get; set; }
    DateTime AccessTokenExpiresAt { get; set; }
    DateTime RefreshTokenExpiresAt { get; set; }
    DateTime OfflineValidUntil { get; set; }
    DateTime LastServerTime { get; set; }
    bool MustChangePassword { get; set; }
    string InstallationId { get; set; }
    string DeviceModel { get; set; }
    string OsVersion { get; set; }
    /// <summary>
    /// AuthSessionDay is a string, unlike the DateTime fields around it.
    /// </summary>
    string AuthSessionDay { get; set; }
    DateTime AuthSessionExpiresAt { get; set; }
    void LimpiarSesionLocal();
}

public enum IntegrityResult
{
    /// <summary>
    /// The values are fixed explicitly, 0 for Valid and 1 to 5 for the others, so they stay stable
    /// when stored or compared as integers.
    /// </summary>
    Valid = 0,
    InvalidSignature = 1,
    InvalidPackageName = 2,
    DebugBuild = 3,
    SuspiciousEnvironment = 4,
    ValidationError = 5
}
