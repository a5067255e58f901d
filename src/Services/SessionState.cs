/*
 * Holds the app's in-memory session as one mutable object: the current draw for each game and
 * country, the signed-in seller and tenant, feature flags, and auth tokens with their expiry
 * times. Callers read and write the properties directly, and LimpiarSesionLocal resets only the
 * login-related part.
 */
using System;
using TiemposMaui.Domain;

namespace TiemposMaui.Services;

public sealed class SessionState : ISessionState
{
    /// <summary>
    /// This is declared non-nullable but starts as null, so it must be assigned before any code
    /// reads it.
    /// </summary>
    public Sorteo SorteoActual { get; set; } = null!;
    public Sorteo? SorteoActualParley { get; set; }
    public Sorteo? SorteoActualParleyTica { get; set; }
    public Sorteo? SorteoActualParleyHonduras { get; set; }
    public Sorteo? SorteoActualJuegaFecha { get; set; }
    public Sorteo? SorteoActualTica { get; set; }
    public Sorteo? SorteoActualHonduras { get; set; }
    public Sorteo? SorteoActualSalvador { get; set; }
    public VendedorSesion VendedorActual { get; set; } = null!;

    /// <summary>
    /// Contexto de la banca autenticada (tenant).
    /// </summary>
    public TenantSesion? TenantActual { get; set; }

    public bool EsAdministrador { get; set; }
    public int NumeroFactura { get; set; }
    public DateTime FechaRed { get; set; }
    public bool ProgramaActivo { get; set; }
    public bool ParleyActivo { get; set; }
    public bool JuegaFechaActivo { get; set; }
    public bool ReventadosActivo { get; set; }
    public bool MustChangePassword { get; set; }
    public string Vendedor { get; set; } = string.Empty;
    public string AccessToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
    /// <summary>
    /// The DateTime fields default to MinValue, which is earlier than any real time.
    /// </summary>
    public DateTime AccessTokenExpiresAt { get; set; } = DateTime.MinValue;
    public DateTime RefreshTokenExpiresAt { get; set; } = DateTime.MinValue;
    public DateTime OfflineValidUntil { get; set; } = DateTime.MinValue;
    public DateTime LastServerTime { get; set; } = DateTime.MinValue;
    public string InstallationId { get; set; } = string.Empty;
    public string DeviceModel { get; set; } = string.Empty;
    public string OsVersion { get; set; } = string.Empty;
    public string AuthSessionDay { get; set; } = string.Empty;
    public DateTime AuthSessionExpiresAt { get; set; } = DateTime.MinValue;

    /// <summary>
    /// This clears tokens, expiries, user identity and feature flags. It leaves the current draws,
    /// NumeroFactura, FechaRed, InstallationId and the device fields untouched. VendedorActual
    /// becomes null despite its non-nullable type.
    /// </summary>
    public void LimpiarSesionLocal()
    {
        AccessToken = string.Empty;
        RefreshToken = string.Empty;
        AccessTokenExpiresAt = DateTime.MinValue;
        RefreshTokenExpiresAt = DateTime.MinValue;
        OfflineValidUntil = DateTime.MinValue;
        LastServerTime = DateTime.MinValue;
        MustChangePassword = false;
        Vendedor = string.Empty;
        VendedorActual = default!;
        TenantActual = null;
        EsAdministrador = false;
        ProgramaActivo = false;
        ParleyActivo = false;
        JuegaFechaActivo = false;
        ReventadosActivo = false;
        AuthSessionDay = string.Empty;
        AuthSessionExpiresAt = DateTime.MinValue;
    }
}
