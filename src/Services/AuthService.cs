using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace TiemposMaui.Services;

/// <summary>
/// Servicio central de autenticacion.
/// Endpoints: <c>POST /api/v2/mobile/auth/login</c>, <c>POST .../auth/refresh</c>,
/// <c>POST .../auth/logout</c>, <c>GET .../auth/me</c>, <c>GET .../bootstrap</c>.
/// </summary>
public sealed class AuthService : IAuthService
{
    private const string SecureKeyInstallationId = "auth_installation_id";
    private const string SecureKeyAccessToken = "auth_access_token";
    private const string SecureKeyRefreshToken = "auth_refresh_token";
    private const string SecureKeyAccessExpires = "auth_access_expires";
    private const string SecureKeyRefreshExpires = "auth_refresh_expires";
    private const string SecureKeyOfflineValidUntil = "auth_offline_valid_until";
    private const string SecureKeyVendorJson = "auth_vendor_json";
    private const string SecureKeyTenantJson = "auth_tenant_json";
    private const string SecureKeyDeviceJson = "auth_device_json";

    private readonly ApiConfiguration _api;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IDispositivoService _dispositivoService;
    private readonly IAppIntegrityService _integrityService;
    private readonly ISessionState _sessionState;
    private readonly ILogger<AuthService> _logger;

    private static readonly JsonSerializerOptions JsonOpts = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public AuthService(
        ApiConfiguration api,
        IHttpClientFactory httpClientFactory,
        IDispositivoService dispositivoService,
        IAppIntegrityService integrityService,
        ISessionState sessionState,
        ILogger<AuthService> logger)
    {
        _api = api;
        _httpClientFactory = httpClientFactory;
        _dispositivoService = dispositivoService;
        _integrityService = integrityService;
        _sessionState = sessionState;
        _logger = logger;
    }

    public async Task<(bool ok, string message)> LoginAsync(string username, string password)
    {
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
        {
            return (false, "Usuario y contrasena son obligatorios.");
        }

        try
        {
            var integrity = await _integrityService.ValidateAsync().ConfigureAwait(false);
            if (integrity != IntegrityResult.Valid)
            {
                _logger.LogWarning("Login bloqueado por integridad fallida: {Integrity}", integrity);
                return (false, integrity.ToUserMessage());
            }

            await AsegurarInstallationIdAsync();

            var client = _httpClientFactory.CreateClient();
            client.Timeout = TimeSpan.FromSeconds(_api.HttpTimeoutSeconds);

            var body = new
            {
                username = username.Trim().ToLowerInvariant(),
                password,
                installation_id = _sessionState.InstallationId,
                app_version = _api.AppVersion,
                platform = _dispositivoService.ObtenerVersionAndroid(),
                device_model = _dispositivoService.ObtenerModelo()
            };

            var url = $"{_api.SalesApiBaseUrl}/api/v2/mobile/auth/login";
            using var response = await client.PostAsJsonAsync(url, body, JsonOpts);

            if (!response.IsSuccessStatusCode)
            {
                var detalle = await ExtraerDetalleErrorAsync(response);
                return (false, detalle);
            }

            var login = await response.Content.ReadFromJsonAsync<LoginResponseDto>(JsonOpts);
            if (login is null)
            {
                return (false, "Respuesta invalida del servidor.");
            }

            await AplicarLoginExitosoAsync(login);
            return (true, string.Empty);
        }
        catch (TaskCanceledException)
        {
            return (false, "Tiempo de espera agotado. Verifique su conexion.");
        }
        catch (HttpRequestException ex)
        {
            LoggearExcepcionSiAndroid(ex);
            return (false, $"Error de conexion: {ex.Message}");
        }
        catch (Exception ex)
        {
            LoggearExcepcionSiAndroid(ex);
            _logger.LogError(ex, "Error inesperado durante login");
            return (false, $"Error inesperado: {ex.Message}");
        }
    }

    public async Task<(bool ok, string message)> RefreshAsync()
    {
        if (string.IsNullOrWhiteSpace(_sessionState.RefreshToken))
        {
            return (false, "No hay refresh token almacenado.");
        }

        try
        {
            await AsegurarInstallationIdAsync();

            var client = _httpClientFactory.CreateClient();
            client.Timeout = TimeSpan.FromSeconds(_api.HttpTimeoutSeconds);

            var body = new
            {
                refresh_token = _sessionState.RefreshToken,
                installation_id = _sessionState.InstallationId
            };

            var url = $"{_api.SalesApiBaseUrl}/api/v2/mobile/auth/refresh";
            using var response = await client.PostAsJsonAsync(url, body, JsonOpts);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Refresh fallo con status {Status}", response.StatusCode);
                // Solo un rechazo (4xx) borra la sesion local; un error del servidor (5xx) la conserva.
                if ((int)response.StatusCode < 500)
                    await LogoutLocalSinServidorAsync();
                var detalle = await ExtraerDetalleErrorAsync(response);
                return (false, detalle);
            }

            var refresh = await response.Content.ReadFromJsonAsync<LoginResponseDto>(JsonOpts);
            if (refresh is null)
            {
                return (false, "Respuesta invalida al refrescar.");
            }

            await AplicarLoginExitosoAsync(refresh);
            return (true, string.Empty);
        }
        catch (Exception ex) when (ex is TaskCanceledException or HttpRequestException)
        {
            // Sin conexion: no borrar la sesion local.
            return (false, $"Error al refrescar: {ex.Message}");
        }
    }

    public async Task<VendedorSesion?> GetCurrentUserAsync()
    {
        // Devuelve el cache local del login.
        if (_sessionState.VendedorActual is not null)
        {
            return _sessionState.VendedorActual;
        }

        var resultado = await BootstrapAsync();
        return resultado.ok ? _sessionState.VendedorActual : null;
    }

    public async Task<(bool ok, string message)> BootstrapAsync()
    {
        var token = await GetValidAccessTokenAsync();
        if (string.IsNullOrEmpty(token))
        {
            return (false, "Sesion invalida o expirada.");
        }

        try
        {
            var client = _httpClientFactory.CreateClient();
            client.Timeout = TimeSpan.FromSeconds(_api.HttpTimeoutSeconds);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var url = $"{_api.SalesApiBaseUrl}/api/v2/mobile/bootstrap";
            using var response = await client.GetAsync(url);

            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode is System.Net.HttpStatusCode.Unauthorized)
                {
                    await LogoutLocalSinServidorAsync();
                }
                var detalle = await ExtraerDetalleErrorAsync(response);
                return (false, detalle);
            }

            var boot = await response.Content.ReadFromJsonAsync<BootstrapResponseDto>(JsonOpts);
            if (boot is null)
            {
                return (false, "Bootstrap vacio.");
            }

            AplicarBootstrap(boot);
            await PersistirSesionAsync();
            return (true, string.Empty);
        }
        catch (Exception ex)
        {
            return (false, $"Error en bootstrap: {ex.Message}");
        }
    }

    public async Task<(bool ok, string message)> ChangePasswordAsync(string currentPassword, string newPassword)
    {
        if (string.IsNullOrWhiteSpace(currentPassword))
        {
            return (false, "Debe ingresar la contrasena actual.");
        }
        if (string.IsNullOrWhiteSpace(newPassword) || newPassword.Length < 8)
        {
            return (false, "La nueva contrasena debe tener al menos 8 caracteres.");
        }

        var token = await GetValidAccessTokenAsync();
        if (string.IsNullOrEmpty(token))
        {
            return (false, "Sesion invalida o expirada.");
        }

        try
        {
            var client = _httpClientFactory.CreateClient();
            client.Timeout = TimeSpan.FromSeconds(_api.HttpTimeoutSeconds);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var url = $"{_api.SalesApiBaseUrl}/api/v2/mobile/auth/change-password";
            var body = new { current_password = currentPassword, new_password = newPassword };

            using var response = await client.PostAsJsonAsync(url, body, JsonOpts);
            if (!response.IsSuccessStatusCode)
            {
                var detalle = await ExtraerDetalleErrorAsync(response);
                return (false, detalle);
            }

            _sessionState.MustChangePassword = false;
            await PersistirSesionAsync();
            return (true, string.Empty);
        }
        catch (Exception ex)
        {
            return (false, $"Error cambiando contrasena: {ex.Message}");
        }
    }

    public async Task LogoutAsync()
    {
        // Intentar logout en servidor (no bloqueante si no hay red).
        if (!string.IsNullOrWhiteSpace(_sessionState.RefreshToken))
        {
            try
            {
                var client = _httpClientFactory.CreateClient();
                client.Timeout = TimeSpan.FromSeconds(5);
                var url = $"{_api.SalesApiBaseUrl}/api/v2/mobile/auth/logout";
                var body = new
                {
                    refresh_token = _sessionState.RefreshToken,
                    installation_id = _sessionState.InstallationId
                };
                using var msg = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = JsonContent.Create(body)
                };
                using var response = await client.SendAsync(msg);
            }
            catch
            {
                // Ignorar; local logout siempre procede.
            }
        }

        await LogoutLocalSinServidorAsync();
    }

    public async Task<bool> ValidateOnlineAsync()
    {
        var token = await GetValidAccessTokenAsync();
        if (string.IsNullOrEmpty(token))
        {
            return false;
        }

        try
        {
            var client = _httpClientFactory.CreateClient();
            client.Timeout = TimeSpan.FromSeconds(_api.HttpTimeoutSeconds);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var url = $"{_api.SalesApiBaseUrl}/api/v2/mobile/auth/me";
            using var response = await client.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                var me = await response.Content.ReadFromJsonAsync<MeResponseDto>(JsonOpts);
                if (me is not null)
                {
                    AplicarMe(me);
                    await PersistirSesionAsync();
                }
                return true;
            }

            if (response.StatusCode is System.Net.HttpStatusCode.Unauthorized)
            {
                await LogoutLocalSinServidorAsync();
                return false;
            }

            return false;
        }
        catch
        {
            return false;
        }
    }

    public async Task<bool> CanUseOfflineAsync()
    {
        // Siempre exige red – online-first.
        return false;
    }

    public async Task<string?> GetValidAccessTokenAsync()
    {
        // Cargar del cache si no esta en memoria.
        if (string.IsNullOrWhiteSpace(_sessionState.AccessToken))
        {
            var stored = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(SecureKeyAccessToken);
            if (!string.IsNullOrEmpty(stored))
            {
                _sessionState.AccessToken = stored;
            }
        }
        if (string.IsNullOrWhiteSpace(_sessionState.RefreshToken))
        {
            var stored = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(SecureKeyRefreshToken);
            if (!string.IsNullOrEmpty(stored))
            {
                _sessionState.RefreshToken = stored;
            }
        }

        if (string.IsNullOrEmpty(_sessionState.AuthSessionDay))
        {
            var storedDay = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("auth_session_day");
            if (!string.IsNullOrEmpty(storedDay))
            {
                _sessionState.AuthSessionDay = storedDay;
            }
        }
        if (_sessionState.AuthSessionExpiresAt == DateTime.MinValue)
        {
            var storedExp = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("auth_session_expires_at");
            if (!string.IsNullOrEmpty(storedExp) && DateTime.TryParse(storedExp, out var exp))
            {
                _sessionState.AuthSessionExpiresAt = exp;
            }
        }
        if (_sessionState.AccessTokenExpiresAt == DateTime.MinValue)
        {
            var storedExp = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(SecureKeyAccessExpires);
            if (!string.IsNullOrEmpty(storedExp) && DateTime.TryParse(storedExp, null, DateTimeStyles.RoundtripKind, out var exp))
            {
                _sessionState.AccessTokenExpiresAt = exp;
            }
        }
        if (_sessionState.RefreshTokenExpiresAt == DateTime.MinValue)
        {
            var storedExp = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(SecureKeyRefreshExpires);
            if (!string.IsNullOrEmpty(storedExp) && DateTime.TryParse(storedExp, null, DateTimeStyles.RoundtripKind, out var exp))
            {
                _sessionState.RefreshTokenExpiresAt = exp;
            }
        }
        if (_sessionState.OfflineValidUntil == DateTime.MinValue)
        {
            var storedExp = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(SecureKeyOfflineValidUntil);
            if (!string.IsNullOrEmpty(storedExp) && DateTime.TryParse(storedExp, out var exp))
            {
                _sessionState.OfflineValidUntil = exp;
            }
        }
        if (_sessionState.VendedorActual is null)
        {
            var vjson = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(SecureKeyVendorJson);
            if (!string.IsNullOrEmpty(vjson))
            {
                try { _sessionState.VendedorActual = JsonSerializer.Deserialize<VendedorSesion>(vjson, JsonOpts); _sessionState.Vendedor = _sessionState.VendedorActual?.NombreMostrado ?? string.Empty; } catch { }
            }
        }
        if (_sessionState.TenantActual is null)
        {
            var tjson = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(SecureKeyTenantJson);
            if (!string.IsNullOrEmpty(tjson))
            {
                try { _sessionState.TenantActual = JsonSerializer.Deserialize<TenantSesion>(tjson, JsonOpts); } catch { }
            }
        }

        // Si el token sigue vigente (con margen de 30s), usarlo directamente.
        if (!string.IsNullOrEmpty(_sessionState.AccessToken) &&
            _sessionState.AccessTokenExpiresAt > DateTime.UtcNow.AddSeconds(30))
        {
            return _sessionState.AccessToken;
        }

        // Expirado (o no existe en memoria tras reinicio): intentar refresh online.
        if (!string.IsNullOrEmpty(_sessionState.RefreshToken) &&
            _sessionState.RefreshTokenExpiresAt > DateTime.UtcNow)
        {
            var resultado = await RefreshAsync();
            if (resultado.ok && !string.IsNullOrEmpty(_sessionState.AccessToken))
            {
                return _sessionState.AccessToken;
            }
        }

        return null;
    }

    // -------- Helpers privados ----------

    private async Task AsegurarInstallationIdAsync()
    {
        if (!string.IsNullOrEmpty(_sessionState.InstallationId))
        {
            return;
        }

        var stored = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(SecureKeyInstallationId);
        if (!string.IsNullOrEmpty(stored))
        {
            _sessionState.InstallationId = stored;
            return;
        }

        var nuevo = Guid.NewGuid().ToString("D");
        await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(SecureKeyInstallationId, nuevo);
        _sessionState.InstallationId = nuevo;
    }

    private async Task AplicarLoginExitosoAsync(LoginResponseDto login)
    {
        _sessionState.AccessToken = login.AccessToken ?? string.Empty;
        _sessionState.RefreshToken = login.RefreshToken ?? string.Empty;
        _sessionState.AccessTokenExpiresAt = DateTime.UtcNow.AddSeconds(login.AccessExpiresIn > 0 ? login.AccessExpiresIn : 900);
        _sessionState.RefreshTokenExpiresAt = login.RefreshExpiresAt ?? DateTime.UtcNow.AddDays(30);
        _sessionState.OfflineValidUntil = login.OfflineValidUntil ?? DateTime.UtcNow.AddHours(24);
        _sessionState.LastServerTime = login.ServerTime ?? DateTime.UtcNow;
        _sessionState.MustChangePassword = login.MustChangePassword;

        var now = login.ServerTime ?? DateTime.UtcNow;
        var session = now.AddHours(-6);
        _sessionState.AuthSessionDay = session.ToString("yyyy-MM-dd");
        _sessionState.AuthSessionExpiresAt = session.Date.AddDays(1).AddHours(6);

        _sessionState.VendedorActual = login.User;
        _sessionState.TenantActual = login.Tenant;
        _sessionState.Vendedor = login.User?.NombreMostrado ?? string.Empty;
        _sessionState.ProgramaActivo = true;
        _sessionState.ParleyActivo = true;
        _sessionState.JuegaFechaActivo = true;

        await PersistirSesionAsync();
    }

    private void AplicarBootstrap(BootstrapResponseDto boot)
    {
        _sessionState.VendedorActual = boot.User ?? _sessionState.VendedorActual;
        _sessionState.TenantActual = boot.Tenant ?? _sessionState.TenantActual;
        _sessionState.Vendedor = boot.User?.NombreMostrado ?? _sessionState.Vendedor;
        _sessionState.MustChangePassword = boot.User?.MustChangePassword ?? _sessionState.MustChangePassword;
        _sessionState.ProgramaActivo = true;
        _sessionState.ParleyActivo = true;
        _sessionState.JuegaFechaActivo = true;

        if (boot.OfflineValidUntil is { } offUntil)
        {
            _sessionState.OfflineValidUntil = offUntil;
        }

        if (boot.ServerTime is { } serverTime)
        {
            _sessionState.LastServerTime = serverTime;
            var session = serverTime.AddHours(-6);
            _sessionState.AuthSessionDay = session.ToString("yyyy-MM-dd");
            _sessionState.AuthSessionExpiresAt = session.Date.AddDays(1).AddHours(6);
        }
    }

    private void AplicarMe(MeResponseDto me)
    {
        _sessionState.VendedorActual = me.User ?? _sessionState.VendedorActual;
        _sessionState.TenantActual = me.Tenant ?? _sessionState.TenantActual;
        _sessionState.Vendedor = me.User?.NombreMostrado ?? _sessionState.Vendedor;
        _sessionState.MustChangePassword = me.User?.MustChangePassword ?? _sessionState.MustChangePassword;
        _sessionState.ProgramaActivo = true;
        _sessionState.ParleyActivo = true;
        _sessionState.JuegaFechaActivo = true;

        if (me.ServerTime is { } serverTime)
        {
            _sessionState.LastServerTime = serverTime;
            var session = serverTime.AddHours(-6);
            _sessionState.AuthSessionDay = session.ToString("yyyy-MM-dd");
            _sessionState.AuthSessionExpiresAt = session.Date.AddDays(1).AddHours(6);
        }
    }

    private async Task PersistirSesionAsync()
    {
        await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(SecureKeyInstallationId, _sessionState.InstallationId);
        await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(SecureKeyAccessToken, _sessionState.AccessToken);
        await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(SecureKeyRefreshToken, _sessionState.RefreshToken);
        await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(SecureKeyAccessExpires, _sessionState.AccessTokenExpiresAt.ToString("O"));
        await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(SecureKeyRefreshExpires, _sessionState.RefreshTokenExpiresAt.ToString("O"));
        await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(SecureKeyOfflineValidUntil, _sessionState.OfflineValidUntil.ToString("O"));
        await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("auth_session_day", _sessionState.AuthSessionDay);
        await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("auth_session_expires_at", _sessionState.AuthSessionExpiresAt.ToString("O"));

        if (_sessionState.VendedorActual is not null)
        {
            var json = JsonSerializer.Serialize(_sessionState.VendedorActual, JsonOpts);
            await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(SecureKeyVendorJson, json);
        }
        if (_sessionState.TenantActual is not null)
        {
            var json = JsonSerializer.Serialize(_sessionState.TenantActual, JsonOpts);
            await Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(SecureKeyTenantJson, json);
        }
    }

    private async Task LogoutLocalSinServidorAsync()
    {
        _sessionState.LimpiarSesionLocal();
        try
        {
            Microsoft.Maui.Storage.SecureStorage.Default.Remove(SecureKeyAccessToken);
            Microsoft.Maui.Storage.SecureStorage.Default.Remove(SecureKeyRefreshToken);
            Microsoft.Maui.Storage.SecureStorage.Default.Remove(SecureKeyAccessExpires);
            Microsoft.Maui.Storage.SecureStorage.Default.Remove(SecureKeyRefreshExpires);
            Microsoft.Maui.Storage.SecureStorage.Default.Remove(SecureKeyOfflineValidUntil);
            Microsoft.Maui.Storage.SecureStorage.Default.Remove(SecureKeyVendorJson);
            Microsoft.Maui.Storage.SecureStorage.Default.Remove(SecureKeyTenantJson);
            Microsoft.Maui.Storage.SecureStorage.Default.Remove(SecureKeyDeviceJson);
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("auth_session_day");
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("auth_session_expires_at");
        }
        catch
        {
            // Ignorar errores de almacenamiento.
        }
        await Task.CompletedTask;
    }

    private static async Task<string> ExtraerDetalleErrorAsync(HttpResponseMessage response)
    {
        try
        {
            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            if (doc.RootElement.TryGetProperty("detail", out var detail))
            {
                if (detail.ValueKind == JsonValueKind.String)
                {
                    return detail.GetString() ?? $"Error {response.StatusCode}";
                }
                if (detail.ValueKind == JsonValueKind.Array)
                {
                    // Lista de objetos con msg.
                    var sb = new System.Text.StringBuilder();
                    foreach (var item in detail.EnumerateArray())
                    {
                        if (item.TryGetProperty("msg", out var msg))
                        {
                            if (sb.Length > 0) sb.Append(' ');
                            sb.Append(msg.GetString());
                        }
                    }
                    if (sb.Length > 0)
                    {
                        return sb.ToString();
                    }
                }
            }
        }
        catch
        {
            // ignorar errores de parseo
        }
        return $"Error {response.StatusCode}.";
    }

    // -------- DTOs de respuesta ----------

    private sealed class LoginResponseDto
    {
        [JsonPropertyName("access_token")] public string? AccessToken { get; set; }
        [JsonPropertyName("refresh_token")] public string? RefreshToken { get; set; }
        [JsonPropertyName("token_type")] public string? TokenType { get; set; }
        [JsonPropertyName("access_expires_in")] public int AccessExpiresIn { get; set; }
        [JsonPropertyName("refresh_expires_at")] public DateTime? RefreshExpiresAt { get; set; }
        [JsonPropertyName("offline_valid_until")] public DateTime? OfflineValidUntil { get; set; }
        [JsonPropertyName("must_change_password")] public bool MustChangePassword { get; set; }
        [JsonPropertyName("user")] public VendedorSesion? User { get; set; }
        [JsonPropertyName("tenant")] public TenantSesion? Tenant { get; set; }
        [JsonPropertyName("device")] public DispositivoSesion? Device { get; set; }
        [JsonPropertyName("permissions")] public Dictionary<string, object>? Permissions { get; set; }
        [JsonPropertyName("server_time")] public DateTime? ServerTime { get; set; }
    }

    private sealed class MeResponseDto
    {
        [JsonPropertyName("user")] public VendedorSesion? User { get; set; }
        [JsonPropertyName("tenant")] public TenantSesion? Tenant { get; set; }
        [JsonPropertyName("device")] public DispositivoSesion? Device { get; set; }
        [JsonPropertyName("permissions")] public Dictionary<string, object>? Permissions { get; set; }
        [JsonPropertyName("server_time")] public DateTime? ServerTime { get; set; }
    }

    private sealed class BootstrapResponseDto
    {
        [JsonPropertyName("user")] public VendedorSesion? User { get; set; }
        [JsonPropertyName("tenant")] public TenantSesion? Tenant { get; set; }
        [JsonPropertyName("device")] public DispositivoSesion? Device { get; set; }
        [JsonPropertyName("permissions")] public Dictionary<string, object>? Permissions { get; set; }
        [JsonPropertyName("offline_valid_until")] public DateTime? OfflineValidUntil { get; set; }
        [JsonPropertyName("server_time")] public DateTime? ServerTime { get; set; }
        [JsonPropertyName("min_app_version")] public string? MinAppVersion { get; set; }
        [JsonPropertyName("latest_app_version")] public string? LatestAppVersion { get; set; }
        [JsonPropertyName("mandatory_update")] public bool MandatoryUpdate { get; set; }
    }

    private void LoggearExcepcionSiAndroid(Exception ex)
    {
        try
        {
#if ANDROID
            var dir = Android.App.Application.Context.GetExternalFilesDir(null);
            if (dir != null)
            {
                var path = System.IO.Path.Combine(dir.AbsolutePath, "ellavio_crash.txt");
                var content = $"--- AUTH EXCEPTION ---\nTimestamp: {DateTime.Now}\nType: {ex.GetType().FullName}\nMessage: {ex.Message}\nStackTrace: {ex.StackTrace}\n";
                System.IO.File.WriteAllText(path, content);
                Android.Widget.Toast.MakeText(Android.App.Application.Context, $"Auth Error: {ex.Message}", Android.Widget.ToastLength.Long)?.Show();
            }
#endif
        }
        catch { }
    }
}
