/*
 * Loads the signed-in user's daily summary report from the results API as a ResumenOnlineDto. It
 * first obtains a valid access token from the auth service and returns null at once if there is
 * none. The request carries that token as a Bearer header, and the optional group and schedule
 * filters are appended to the query. A non-success status and the listed network, timeout, JSON
 * and format errors are logged at debug level and also turn into null, so callers only ever see a
 * summary or nothing.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace TiemposMaui.Services;

public sealed class ResumenOnlineService : IResumenOnlineService
{
    /// <summary>
    /// Web defaults match camelCase JSON properties case-insensitively to the DTO.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new(JsonSerializerDefaults.Web);
    private string ApiBaseUrl => $"{_api.ResultadosApiBaseUrl}/api/v2";

    private readonly ApiConfiguration _api;
    private readonly IAuthService _auth;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<ResumenOnlineService> _logger;

    public ResumenOnlineService(
        ApiConfiguration api,
        IAuthService auth,
        IHttpClientFactory httpClientFactory,
        ILogger<ResumenOnlineService> logger)
    {
        _api = api;
        _auth = auth;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public async Task<ResumenOnlineDto?> ObtenerResumenDiarioAsync(
        DateTime fecha,
        string? grupo = null,
        string? horario = null,
        CancellationToken cancellationToken = default)
    {
        // This call sits outside the try block, so any exception from the auth service reaches the
        // caller.
        var token = await _auth.GetValidAccessTokenAsync().ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(token))
        {
            return null;
        }

        try
        {
            var url = $"{ApiBaseUrl}/mobile/reports/daily-summary?date={fecha:yyyy-MM-dd}";
            if (!string.IsNullOrWhiteSpace(grupo))
            {
                // Filters are escaped before being appended. For example, a group of "A B" becomes
                // "&group=A%20B".
                url += "&group=" + Uri.EscapeDataString(grupo);
            }

            if (!string.IsNullOrWhiteSpace(horario))
            {
                url += "&schedule=" + Uri.EscapeDataString(horario);
            }

            // A fresh client is created per call, so the timeout and Authorization header set here
            // apply only to this request.
            var http = _httpClientFactory.CreateClient();
            http.Timeout = TimeSpan.FromSeconds(_api.HttpTimeoutSeconds);
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            using var response = await http.GetAsync(url, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogDebug("Resumen online status {Status}", response.StatusCode);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<ResumenOnlineDto>(JsonOpts, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is TaskCanceledException or HttpRequestException or JsonException)
        {
            _logger.LogDebug(ex, "No fue posible cargar resumen online.");
            return null;
        }
        catch (FormatException ex)
        {
            _logger.LogDebug(ex, "Respuesta de resumen online invalida.");
            return null;
        }
    }
}
