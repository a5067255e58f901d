using Microsoft.Extensions.Logging;

namespace TiemposMaui.Services;

/// <summary>
/// Implementacion del servicio de sesion diaria.
/// Mantiene la sesion hasta su fecha de expiracion y la cierra automaticamente.
/// </summary>
public sealed class DailySessionService : IDailySessionService
{
    /// <summary>
    /// Holds the expiry instant, compared against UTC time below.
    /// </summary>
    private readonly ISessionState _sessionState;
    private readonly ILogger<DailySessionService> _logger;
    /// <summary>
    /// At most one pending timer; it fires once and is replaced on each start.
    /// </summary>
    private System.Threading.Timer? _midnightTimer;

    public DailySessionService(
        ISessionState sessionState,
        ILogger<DailySessionService> logger)
    {
        _sessionState = sessionState;
        _logger = logger;
    }

    /// <summary>
    /// Verifica si la sesion del dia actual sigue siendo valida.
    /// </summary>
    public async Task<bool> IsSessionDayValidAsync()
    {
        var expiresAt = _sessionState.AuthSessionExpiresAt;
        // MinValue means no expiry is known in memory yet, so SecureStorage is tried once to
        // restore it.
        if (expiresAt == DateTime.MinValue)
        {
            // Intenta leer de SecureStorage.
            try
            {
                var stored = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("auth_session_expires_at");
                // The parsed value is cached in the session state so later calls skip storage.
                if (!string.IsNullOrEmpty(stored) && DateTime.TryParse(stored, out var parsed))
                {
                    _sessionState.AuthSessionExpiresAt = parsed;
                    expiresAt = parsed;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error al leer auth_session_expires_at de SecureStorage.");
            }
        }

        // With no stored expiry the session counts as valid rather than expired.
        if (expiresAt == DateTime.MinValue)
        {
            // No hay fecha almacenada: asumimos valida.
            return true;
        }

        // Expiry is treated as UTC; a stored local time would shift the cutoff by the device
        // offset.
        return DateTime.UtcNow < expiresAt;
    }

    /// <summary>
    /// Fuerza el cierre de sesion diario y redirige al login.
    /// </summary>
    public async Task EnforceDailyLogoutAsync()
    {
        // Runs for any expiry, not only midnight, since the timer targets the stored expiry
        // instant.
        _logger.LogInformation("Cierre de sesion diario por medianoche detectado.");

        // Limpiamos estado local.
        _sessionState.LimpiarSesionLocal();

        // Limpiamos SecureStorage.
        try
        {
            // Each key is removed in turn; if one removal throws, the keys after it stay stored
            // and the error is only logged.
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("auth_access_token");
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("auth_refresh_token");
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("auth_access_expires");
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("auth_refresh_expires");
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("auth_offline_valid_until");
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("auth_vendor_json");
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("auth_tenant_json");
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("auth_device_json");
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("auth_session_day");
            Microsoft.Maui.Storage.SecureStorage.Default.Remove("auth_session_expires_at");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error al limpiar SecureStorage en logout diario.");
        }

        // Navega al login en el hilo principal.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Without a Shell (e.g. app not yet shown) local state is still cleared but no
            // navigation or alert happens.
            if (Microsoft.Maui.Controls.Shell.Current is not null)
            {
                await Microsoft.Maui.Controls.Shell.Current.GoToAsync("//login", animate: true);

                // Muestra aviso al usuario.
                await Microsoft.Maui.Controls.Shell.Current.DisplayAlert(
                    "Sesion Expirada",
                    "La sesion diaria finalizo. Inicie sesion nuevamente.",
                    "Aceptar");
            }
        });

        // Only keeps the method async; the navigation posted above is not awaited.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Inicia el temporizador hasta la expiracion de la sesion.
    /// </summary>
    public void StartMidnightTimer()
    {
        // Cancels any previous timer first so restarting never leaves two logouts scheduled.
        StopMidnightTimer();

        var expiresAt = _sessionState.AuthSessionExpiresAt;
        if (expiresAt == DateTime.MinValue)
        {
            return;
        }

        var now = DateTime.UtcNow;
        if (now >= expiresAt)
        {
            // Ya expiro, cerramos ahora.
            _logger.LogInformation("La sesion ya expiro. Ejecutando cierre de sesion inmediato.");
            // Fire-and-forget; the logout continues after this method returns.
            _ = EnforceDailyLogoutAsync();
            return;
        }

        // Example: expiry at 06:00 UTC and now 05:30 UTC gives a 30-minute delay.
        var delay = expiresAt - now;
        _logger.LogInformation("Programando temporizador de cierre diario en {Delay}", delay);

        // InfiniteTimeSpan as period makes the timer fire exactly once.
        _midnightTimer = new System.Threading.Timer(
            async _ => await EnforceDailyLogoutAsync(),
            null,
            delay,
            System.Threading.Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Cancela el temporizador de medianoche.
    /// </summary>
    public void StopMidnightTimer()
    {
        _midnightTimer?.Dispose();
        _midnightTimer = null;
    }
}
