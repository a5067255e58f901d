using System.Text.Json.Serialization;

namespace TiemposMaui.Services;

/// <summary>
/// Objeto "user" de login, me y bootstrap; se guarda en ISessionState.VendedorActual.
/// </summary>
public sealed class VendedorSesion
{
    [JsonPropertyName("display_name")]
    public string NombreMostrado { get; set; } = string.Empty;

    [JsonPropertyName("must_change_password")]
    public bool MustChangePassword { get; set; }
}

/// <summary>
/// Objeto "tenant" (banca) de la sesion.
/// </summary>
public sealed class TenantSesion
{
}

/// <summary>
/// Objeto "device" de la sesion.
/// </summary>
public sealed class DispositivoSesion
{
}
