/*
 * Decides whether a critical operation may go ahead by checking, in order, app integrity, device
 * network access and backend reachability, stopping at the first failure. The backend probe is a
 * GET to the health endpoint, falling back to a POST of an empty JSON object to the heartbeat
 * endpoint when that GET is not successful. EnsureAuthenticatedOnlineAsync runs the same chain and
 * then requires a non-empty access token. Failures come back as OnlineGuardResult values carrying
 * a user-facing message.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.Logging;

namespace TiemposMaui.Services;

/// <summary>
/// Resultado de la comprobacion de conexion online.
/// </summary>
public class OnlineGuardResult
{
    /// <summary>
    /// IsOnline false means integrity or network access failed; IsOnline true with IsServerReady
    /// false means the backend check failed.
    /// </summary>
    public bool IsOnline { get; set; }
    public bool IsServerReady { get; set; }
    /// <summary>
    /// Can be non-empty even when both flags are true, when the access token is missing, so callers
    /// must check this too.
    /// </summary>
    public string ErrorMessage { get; set; } = string.Empty;
}

/// <summary>
/// Servicio para comprobar conexion a internet antes de operaciones criticas (ventas, cancelaciones).
/// Si no hay conexion, bloquea la operacion y muestra mensaje de error.
/// </summary>
public sealed class OnlineGuardService : IOnlineGuardService
{
    private readonly ApiConfiguration _api;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IAuthService _auth;
    private readonly IAppIntegrityService _integrity;
    private readonly ILogger<OnlineGuardService> _logger;

    public OnlineGuardService(
        ApiConfiguration api,
        IHttpClientFactory httpClientFactory,
        IAuthService auth,
        IAppIntegrityService integrity,
        ILogger<OnlineGuardService> logger)
    {
        _api = api;
        _httpClientFactory = httpClientFactory;
        _auth = auth;
        _integrity = integrity;
        _logger = logger;
    }

    public async Task<OnlineGuardResult> EnsureOnlineAsync()
    {
        // Primero validamos integridad.
        var result = await _integrity.ValidateAsync().ConfigureAwait(false);
        // ValidateAsync sits outside the try below, so its exceptions reach the caller; an
        // IntegrityResult without a mapped message gives an empty ErrorMessage.
        if (result != IntegrityResult.Valid)
        {
            return new OnlineGuardResult
            {
                IsOnline = false,
                IsServerReady = false,
                ErrorMessage = result.ToUserMessage(),
            };
        }

        if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
        {
            return new OnlineGuardResult
            {
                IsOnline = false,
                IsServerReady = false,
                ErrorMessage = "Sin conexion. Las ventas estan desactivadas.",
            };
        }

        // Intentamos un ping al backend para verificar disponibilidad real.
        try
        {
            var client = _httpClientFactory.CreateClient();
            // Applies to each request separately, so a failing GET plus the fallback POST can take
            // up to about ten seconds.
            client.Timeout = TimeSpan.FromSeconds(5);

            var pingUrl = $"{_api.WebBaseUrl}/api/v2/health/live";
            using var response = await client.GetAsync(pingUrl).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // Intentamos endpoint alternativo.
                using var altResponse = await client.PostAsync(
                    $"{_api.WebBaseUrl}/api/v2/mobile/sync/heartbeat",
                    new StringContent("{}", Encoding.UTF8, "application/json")).ConfigureAwait(false);

                // A 401 from the heartbeat still proves the server answers, so it counts as ready,
                // as does any success status.
                if (!altResponse.IsSuccessStatusCode && altResponse.StatusCode != HttpStatusCode.Unauthorized)
                {
                    return new OnlineGuardResult
                    {
                        IsOnline = true,
                        IsServerReady = false,
                        ErrorMessage = "El servidor no responde. Intente nuevamente mas tarde.",
                    };
                }
            }
        }
        catch (Exception ex)
        {
            // Timeouts and transport errors land here; the device has network, so IsOnline stays
            // true.
            _logger.LogWarning(ex, "Error haciendo ping al backend.");
            return new OnlineGuardResult
            {
                IsOnline = true,
                IsServerReady = false,
                ErrorMessage = "No se pudo establecer conexion con el servidor. Verifique su conexion.",
            };
        }

        return new OnlineGuardResult
        {
            IsOnline = true,
            IsServerReady = true,
        };
    }

    public async Task<OnlineGuardResult> EnsureAuthenticatedOnlineAsync()
    {
        var onlineResult = await EnsureOnlineAsync().ConfigureAwait(false);
        if (!onlineResult.IsServerReady)
        {
            return onlineResult;
        }

        // Not wrapped in a try, so exceptions from the token lookup propagate to the caller.
        var accessToken = await _auth.GetValidAccessTokenAsync().ConfigureAwait(false);
        if (string.IsNullOrEmpty(accessToken))
        {
            return new OnlineGuardResult
            {
                IsOnline = true,
                IsServerReady = true,
                ErrorMessage = "Sesion invalida o expirada. Inicie sesion de nuevo.",
            };
        }

        return new OnlineGuardResult
        {
            IsOnline = true,
            IsServerReady = true,
        };
    }
}
