/*
 * Pushes local tickets to the sales server and sends a heartbeat on a timer that fires once at
 * start and then every Intervalo. Each pass first gets a valid access token. Without one, it waits
 * for the next tick, or stops the timer if the session holds no tokens at all. Accepted tickets
 * are recorded as marks in a settings value, so a ticket is sent once as valid and once more if it
 * is later annulled. Passes never overlap, and failures are logged and retried on a later pass.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using TiemposMaui.Data.Repositories;

namespace TiemposMaui.Services;

/// <summary>
/// Envia al backend cada ticket nuevo o anulado una sola vez (por su Uuid) y mantiene el heartbeat,
/// mientras haya una sesion valida.
/// </summary>
public sealed class SyncService
{
    /// <summary>
    /// Marcas "uuid|V" (enviado valido) o "uuid|A" (enviado anulado), una por linea.
    /// </summary>
    private const string ClaveEnviados = "SyncTicketsEnviados";
    private static readonly TimeSpan Intervalo = TimeSpan.FromMinutes(1);
    /// <summary>
    /// With this policy, serialising CompraEntity turns names like NumFactura into num_factura in
    /// the ticket body.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    private readonly ApiConfiguration _api;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IAuthService _auth;
    private readonly ISessionState _sesion;
    private readonly ICompraRepository _compras;
    private readonly ISorteoRepository _sorteos;
    private readonly IConfiguracionService _configuracion;
    private readonly ILogger<SyncService> _logger;
    /// <summary>
    /// _pase stops passes from overlapping when a timer tick and a direct call coincide. _bloqueo
    /// only guards creating and disposing _timer.
    /// </summary>
    private readonly SemaphoreSlim _pase = new(1, 1);
    private readonly object _bloqueo = new();
    private Timer? _timer;

    public SyncService(
        ApiConfiguration api,
        IHttpClientFactory httpClientFactory,
        IAuthService auth,
        ISessionState sesion,
        ICompraRepository compras,
        ISorteoRepository sorteos,
        IConfiguracionService configuracion,
        ILogger<SyncService> logger)
    {
        _api = api;
        _httpClientFactory = httpClientFactory;
        _auth = auth;
        _sesion = sesion;
        _compras = compras;
        _sorteos = sorteos;
        _configuracion = configuracion;
        _logger = logger;
    }

    /// <summary>
    /// Arranca el ciclo (una pasada inmediata y luego cada minuto); si ya corre no hace nada.
    /// </summary>
    public void Iniciar()
    {
        lock (_bloqueo)
        {
            // TimeSpan.Zero makes the first pass run right away on a thread-pool thread. The
            // returned task is discarded; SincronizarAsync catches and logs its own exceptions.
            _timer ??= new Timer(_ => _ = SincronizarAsync(), null, TimeSpan.Zero, Intervalo);
        }
    }

    /// <summary>
    /// Una pasada: envia los tickets pendientes y el heartbeat. Sin sesion (logout) detiene el ciclo.
    /// </summary>
    public async Task SincronizarAsync()
    {
        await _pase.WaitAsync().ConfigureAwait(false);
        try
        {
            var token = await _auth.GetValidAccessTokenAsync().ConfigureAwait(false);
            if (string.IsNullOrEmpty(token))
            {
                // While either token is still present, the timer keeps running and the next pass
                // tries again. Only a session with both tokens empty stops it.
                if (string.IsNullOrEmpty(_sesion.AccessToken) && string.IsNullOrEmpty(_sesion.RefreshToken))
                {
                    Detener();
                }
                return;
            }

            var http = _httpClientFactory.CreateClient();
            http.Timeout = TimeSpan.FromSeconds(_api.HttpTimeoutSeconds);
            // A fresh client is made each pass with the current token, so a renewed token is used
            // from the next pass on.
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            await EnviarTicketsAsync(http).ConfigureAwait(false);

            // The heartbeat's status code is not checked; only a thrown exception gets logged.
            using var latido = await http.PostAsJsonAsync(
                $"{_api.WebBaseUrl}/api/v2/mobile/sync/heartbeat",
                new { installation_id = _sesion.InstallationId }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Sincronizacion de tickets fallida; se reintenta en la proxima pasada.");
        }
        finally
        {
            _pase.Release();
        }
    }

    private async Task EnviarTicketsAsync(HttpClient http)
    {
        var enviados = (await _configuracion.ObtenerValorAsync(ClaveEnviados).ConfigureAwait(false))
            .Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .ToHashSet();
        var compras = await _compras.ObtenerTodasAsync().ConfigureAwait(false);
        var sorteos = await _sorteos.ObtenerTodosAsync().ConfigureAwait(false);

        try
        {
            foreach (var compra in compras.Where(c => !string.IsNullOrEmpty(c.Uuid)))
            {
                // Example: a ticket accepted as valid stores uuid|V. Once annulled, its mark
                // becomes uuid|A, which is not in the set yet, so the ticket is sent again.
                var marca = $"{compra.Uuid}|{(compra.EsAnulada ? "A" : "V")}";
                if (enviados.Contains(marca))
                {
                    continue;
                }

                // The draw is matched by name and by every country and game flag. If none matches,
                // horario is sent empty and factor_premio as 0.
                var sorteo = sorteos.FirstOrDefault(s => s.Nombre == compra.Sorteo
                    && s.EsTica == compra.EsTica && s.EsHonduras == compra.EsHonduras && s.EsSalvador == compra.EsSalvador
                    && s.EsJuega3 == compra.EsParley && s.EsJuegaFecha == compra.EsJuegaFecha);
                var cuerpo = JsonSerializer.SerializeToNode(compra, JsonOpts)!.AsObject();
                cuerpo["horario"] = sorteo?.HoraResultado ?? string.Empty;
                cuerpo["factor_premio"] = sorteo?.Primero ?? 0;

                using var respuesta = await http.PutAsJsonAsync(
                    $"{_api.SalesApiBaseUrl}/api/v2/mobile/sync/tickets/{Uri.EscapeDataString(compra.Uuid)}", cuerpo).ConfigureAwait(false);
                // A rejected ticket gets no mark, so it is tried again on the next pass.
                if (!respuesta.IsSuccessStatusCode)
                {
                    _logger.LogWarning("Ticket {Uuid} no sincronizado: {Status}", compra.Uuid, respuesta.StatusCode);
                    continue;
                }

                // Removing the V mark leaves one mark per ticket after an annulment is accepted.
                enviados.Remove($"{compra.Uuid}|V");
                enviados.Add(marca);
            }
        }
        finally
        {
            // Solo se conservan las marcas de tickets que siguen en la base local.
            var vigentes = compras.Select(c => c.Uuid).ToHashSet();
            // This also runs when a request throws, so marks earned before the failure are kept. A
            // mark's ticket is the text before the bar.
            enviados.RemoveWhere(m => !vigentes.Contains(m.Split('|')[0]));
            await _configuracion.GuardarValorAsync(ClaveEnviados, string.Join('\n', enviados)).ConfigureAwait(false);
        }
    }

    private void Detener()
    {
        lock (_bloqueo)
        {
            // Once _timer is null again, a later Iniciar creates a new timer.
            _timer?.Dispose();
            _timer = null;
        }
    }
}
