/*
 * Asks the server for the latest app version. If it is newer than the installed one, downloads the
 * package to the cache directory and hands it to the platform installer. CheckForUpdatesAsync lets
 * only one check run at a time and decides what the user sees: manual checks show every outcome in
 * an alert, while automatic ones only log failures. ActualizarAsync runs the query, the
 * comparison, the download and the install in that order, and stops with a message at the first
 * step that fails.
 */
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace TiemposMaui.Services;

public sealed class AppUpdateService : IAppUpdateService
{
    private readonly ApiConfiguration _api;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IDispositivoService _dispositivo;
    private readonly IApkInstallerService _instalador;
    private readonly ILogger<AppUpdateService> _logger;
    /// <summary>
    /// Allows one check at a time and is released in the finally block whatever the outcome.
    /// </summary>
    private readonly SemaphoreSlim _enCurso = new(1, 1);

    public AppUpdateService(
        ApiConfiguration api,
        IHttpClientFactory httpClientFactory,
        IDispositivoService dispositivo,
        IApkInstallerService instalador,
        ILogger<AppUpdateService> logger)
    {
        _api = api;
        _httpClientFactory = httpClientFactory;
        _dispositivo = dispositivo;
        _instalador = instalador;
        _logger = logger;
    }

    public async Task CheckForUpdatesAsync(bool manual)
    {
        // Las busquedas automaticas no se acumulan; la manual espera a la que este en curso.
        if (manual)
        {
            await _enCurso.WaitAsync().ConfigureAwait(false);
        }
        else if (!await _enCurso.WaitAsync(0).ConfigureAwait(false))
        {
            return;
        }

        try
        {
            var mensaje = await ActualizarAsync().ConfigureAwait(false);
            // Automatic checks never show their message, not even a failure. Manual ones show it
            // unless the install went ahead.
            if (manual && mensaje is not null)
            {
                await AvisarAsync(mensaje).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "No se pudo buscar actualizaciones.");
            if (manual)
            {
                await AvisarAsync($"No se pudo buscar actualizaciones: {ex.Message}").ConfigureAwait(false);
            }
        }
        finally
        {
            _enCurso.Release();
        }
    }

    /// <summary>
    /// Devuelve el mensaje para el usuario, o null cuando el instalador quedo abierto.
    /// </summary>
    private async Task<string?> ActualizarAsync()
    {
        var http = _httpClientFactory.CreateClient();
        // La descarga del paquete puede tardar mas que una consulta normal.
        http.Timeout = TimeSpan.FromMinutes(10);

        // The trailing slash makes relative paths append to the base path. Without it, combining
        // would replace the base's last segment.
        var baseUri = new Uri(_api.SalesApiBaseUrl.TrimEnd('/') + "/");
        // This token bounds the version query by the configured timeout. The download below passes
        // no token, so only the client's ten-minute limit applies to it.
        using var consulta = new CancellationTokenSource(TimeSpan.FromSeconds(_api.HttpTimeoutSeconds));
        using var respuesta = await http.GetAsync(new Uri(baseUri, "api/v2/mobile/app/version"), consulta.Token).ConfigureAwait(false);
        if (!respuesta.IsSuccessStatusCode)
        {
            return $"El servidor no informo la version disponible ({(int)respuesta.StatusCode}).";
        }

        var info = await respuesta.Content.ReadFromJsonAsync<VersionDto>(consulta.Token).ConfigureAwait(false);
        if (info is null || !Version.TryParse(info.LatestVersion, out var ultima) || string.IsNullOrWhiteSpace(info.DownloadUrl))
        {
            return "El servidor no informo una version valida.";
        }

        var actual = VersionActual();
        // A missing build or revision counts as 0 on both sides. Version ranks 2.1 below 2.1.0,
        // but once normalised they are equal and no update is offered.
        if (Normalizar(ultima) <= Normalizar(actual))
        {
            return $"La aplicacion esta actualizada (version {actual}).";
        }

        var ruta = Path.Combine(FileSystem.CacheDirectory, $"actualizacion-{ultima}.apk");
        // DownloadUrl is resolved against the base: a relative path lands under the API, and an
        // absolute one is used as given. ResponseHeadersRead lets the body stream into the file
        // instead of being buffered first.
        using (var descarga = await http.GetAsync(new Uri(baseUri, info.DownloadUrl), HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
        {
            if (!descarga.IsSuccessStatusCode)
            {
                return $"No se pudo descargar la version {ultima} ({(int)descarga.StatusCode}).";
            }

            // The file is closed when this block ends, before the installer is asked to read it.
            await using var archivo = File.Create(ruta);
            await descarga.Content.CopyToAsync(archivo).ConfigureAwait(false);
        }

        // If the install permission is missing, the settings screen is opened and the install is
        // still attempted. The install's own result decides the message.
        if (!await _instalador.CanInstallPackagesAsync().ConfigureAwait(false))
        {
            await _instalador.OpenInstallPermissionSettingsAsync().ConfigureAwait(false);
        }

        var (exito, error) = await _instalador.InstallAsync(ruta).ConfigureAwait(false);
        return exito ? null : error ?? "No se pudo instalar la actualizacion.";
    }

    /// <summary>
    /// Version del paquete instalado ("2.1 (15)" da 2.1); si no se puede leer, la de ApiConfiguration.
    /// </summary>
    private Version VersionActual()
    {
        var instalada = _dispositivo.ObtenerVersionApk().Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        // If neither the installed version nor the configured one parses, 0.0 is used, so any
        // valid server version counts as newer.
        return Version.TryParse(instalada, out var version) || Version.TryParse(_api.AppVersion, out version)
            ? version
            : new Version(0, 0);
    }

    private static Version Normalizar(Version v) =>
        new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));

    private static Task AvisarAsync(string mensaje) =>
        MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // Alerts run on the main thread. If no page is available, the message is dropped
            // without notice.
            var pagina = Shell.Current ?? Application.Current?.MainPage;
            if (pagina is not null)
            {
                await pagina.DisplayAlert("Actualizacion", mensaje, "Aceptar");
            }
        });

    private sealed class VersionDto
    {
        [JsonPropertyName("latest_version")] public string? LatestVersion { get; set; }
        [JsonPropertyName("download_url")] public string? DownloadUrl { get; set; }
    }
}
