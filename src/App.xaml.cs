/*
 * Runs the app's startup gate and repeats parts of it when connectivity returns or the app
 * resumes. Every entry path first calls ValidarIntegridadAsync and stops if it returns false.
 * Startup then loads configuration, runs the legacy migration and ensures the official draws, all
 * before validating the session online. Startup and reconnection share the same checks in order:
 * online authentication, daily session day, forced password change, then starting sync, the
 * midnight timer, navigation to //vender and an update check. The tokens and flags in
 * ISessionState decide whether a failed validation sends the user to //login or keeps the local
 * state.
 */
using Microsoft.Extensions.Logging;
using TiemposMaui.Migration;
using TiemposMaui.Services;
using TiemposMaui.Data.Repositories;

namespace TiemposMaui;

public partial class App : Application
{
    private readonly ILegacyMigrator _migrador;
    private readonly IAuthService _authService;
    private readonly IConfiguracionService _configuracion;
    /// <summary>
    /// Shared session state; its AccessToken, RefreshToken and MustChangePassword values decide the
    /// routing after each validation step.
    /// </summary>
    private readonly ISessionState _sesion;
    private readonly SyncService _syncService;
    private readonly IDailySessionService _dailySessionService;
    private readonly IAppIntegrityService _integrityService;
    private readonly ILogger<App> _logger;
    private readonly ISorteoRepository _sorteos;
    private readonly ApiConfiguration _api;
    private readonly IAppUpdateService _appUpdateService;

    /// <summary>
    /// The service provider is used only to resolve the AppShell set as MainPage and is not stored.
    /// </summary>
    public App(
        ILegacyMigrator migrador,
        IAuthService authService,
        IConfiguracionService configuracion,
        ISessionState sesion,
        SyncService syncService,
        IDailySessionService dailySessionService,
        IAppIntegrityService integrityService,
        ISorteoRepository sorteos,
        ApiConfiguration api,
        IAppUpdateService appUpdateService,
        IServiceProvider services,
        ILogger<App> logger)
    {
        InitializeComponent();
        _migrador = migrador;
        _authService = authService;
        _configuracion = configuracion;
        _sesion = sesion;
        _syncService = syncService;
        _dailySessionService = dailySessionService;
        _integrityService = integrityService;
        _sorteos = sorteos;
        _api = api;
        _appUpdateService = appUpdateService;
        _logger = logger;
        // MainPage is assigned here, before OnStart runs the startup sequence that navigates
        // through Shell.Current.
        MainPage = services.GetRequiredService<AppShell>();
    }

    protected override void OnStart()
    {
        base.OnStart();

        // The subscription is wrapped so that a failure here is logged and the startup sequence
        // below still runs.
        try
        {
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error al suscribirse a ConnectivityChanged en OnStart.");
        }

        // OnStart is synchronous, so the startup task is discarded; EjecutarArranqueAsync catches
        // and logs its own exceptions because nothing awaits it.
        _ = EjecutarArranqueAsync();
    }

    private void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        _ = HandleConnectivityChangeAsync(e.NetworkAccess);
    }

    private async Task HandleConnectivityChangeAsync(NetworkAccess access)
    {
        // Any access level other than Internet counts as lost here, so the session stays and no
        // online check runs.
        if (access != NetworkAccess.Internet)
        {
            _logger.LogWarning("Conexion perdida. Se conserva la sesion local y se bloquean operaciones online.");
            return;
        }

        try
        {
            var integridadValida = await ValidarIntegridadAsync().ConfigureAwait(false);
            if (!integridadValida)
            {
                return;
            }

            // The pause comes after the integrity check, so an integrity failure shows its alert
            // without waiting.
            await Task.Delay(2000).ConfigureAwait(false);

            var autenticado = await _authService.ValidateOnlineAsync().ConfigureAwait(false);
            if (!autenticado)
            {
                // Login is forced only when both tokens are empty; with either one present, for
                // example an empty AccessToken but a RefreshToken, the user stays where they are
                // and only a warning is logged.
                if (string.IsNullOrEmpty(_sesion.AccessToken) && string.IsNullOrEmpty(_sesion.RefreshToken))
                {
                    await NavegarEnMainThreadAsync("//login").ConfigureAwait(false);
                }
                else
                {
                    _logger.LogWarning("No se pudo validar la sesion al recuperar conexion. Se conserva estado local hasta nueva validacion.");
                }
                return;
            }

            // A session from an earlier day triggers the daily logout instead of continuing to
            // sales.
            var valida = await _dailySessionService.IsSessionDayValidAsync().ConfigureAwait(false);
            if (!valida)
            {
                await _dailySessionService.EnforceDailyLogoutAsync().ConfigureAwait(false);
                return;
            }

            if (_sesion.MustChangePassword)
            {
                await NavegarEnMainThreadAsync("//cambiar-password").ConfigureAwait(false);
                return;
            }

            // Unlike startup, reconnection starts sync only when at least one token exists; with
            // both empty after a successful validation nothing more happens.
            if (!string.IsNullOrEmpty(_sesion.AccessToken) || !string.IsNullOrEmpty(_sesion.RefreshToken))
            {
                _syncService.Iniciar();
                _dailySessionService.StartMidnightTimer();
                await NavegarEnMainThreadAsync("//vender").ConfigureAwait(false);
                _appUpdateService.CheckForUpdatesAsync(false);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error inesperado validando online al recuperar conexión.");
        }
    }

    /// <summary>
    /// Navigation runs on the main thread; it is skipped when Shell.Current is null, and a
    /// GoToAsync error is logged rather than thrown, so callers always continue after this call.
    /// </summary>
    private async Task NavegarEnMainThreadAsync(string ruta)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            if (Shell.Current is not null)
            {
                try
                {
                    await Shell.Current.GoToAsync(ruta).ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "No se pudo navegar a {Ruta}.", ruta);
                }
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// The local steps (configuration, migration, official draws) run before online authentication,
    /// so they complete even when the device cannot validate the session.
    /// </summary>
    private async Task EjecutarArranqueAsync()
    {
        try
        {
            var integridadValida = await ValidarIntegridadAsync().ConfigureAwait(false);
            if (!integridadValida)
            {
                return;
            }

            await _configuracion.CargarAsync().ConfigureAwait(false);

            // The migration is logged only when it did work on this run; a result with
            // YaCompletada set produces no log entry.
            var resultado = await _migrador.MigrarAsync(false).ConfigureAwait(false);
            if (!resultado.YaCompletada)
            {
                _logger.LogInformation(
                    "Migración: {Archivos} archivos, {Registros} registros, {Advertencias} advertencias.",
                    resultado.ArchivosProcesados,
                    resultado.RegistrosInsertados,
                    resultado.Advertencias.Count);
            }

            // The official draws are ensured in the repository before any session check or
            // navigation to sales.
            await SorteosOficialesService.AsegurarAsync(_sorteos).ConfigureAwait(false);

            var autenticado = await _authService.ValidateOnlineAsync().ConfigureAwait(false);
            if (!autenticado)
            {
                // As on reconnection, only a session with no tokens at all is sent to //login;
                // otherwise the app keeps its local state.
                if (string.IsNullOrEmpty(_sesion.AccessToken) && string.IsNullOrEmpty(_sesion.RefreshToken))
                {
                    await NavegarEnMainThreadAsync("//login").ConfigureAwait(false);
                }
                else
                {
                    _logger.LogWarning("No se pudo validar la sesion durante el arranque. Se conserva estado local y las ventas siguen protegidas por conexion online.");
                }
                return;
            }

            var valida = await _dailySessionService.IsSessionDayValidAsync().ConfigureAwait(false);
            if (!valida)
            {
                await _dailySessionService.EnforceDailyLogoutAsync().ConfigureAwait(false);
                return;
            }

            // A pending password change blocks sync and the sales page until the user goes through
            // //cambiar-password.
            if (_sesion.MustChangePassword)
            {
                await NavegarEnMainThreadAsync("//cambiar-password").ConfigureAwait(false);
                return;
            }

            // Reaching this point means online validation, the day check and the password check
            // all passed, so sync starts without a token check.
            _syncService.Iniciar();
            _dailySessionService.StartMidnightTimer();
            await NavegarEnMainThreadAsync("//vender").ConfigureAwait(false);
            _appUpdateService.CheckForUpdatesAsync(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error durante el arranque de la aplicación.");
        }
    }

    protected override void OnResume()
    {
        base.OnResume();
        _ = RevalidarAlResumirAsync();
    }

    /// <summary>
    /// Unlike the other entry paths, resuming does not validate the session online or navigate on
    /// success; it only enforces the day boundary and refreshes the timer.
    /// </summary>
    private async Task RevalidarAlResumirAsync()
    {
        var integridadValida = await ValidarIntegridadAsync().ConfigureAwait(false);
        if (!integridadValida)
        {
            return;
        }

        // Si cambió de día mientras la app estaba en background, forzar logout directo tras el retorno.
        var valida = await _dailySessionService.IsSessionDayValidAsync().ConfigureAwait(false);
        if (!valida)
        {
            await _dailySessionService.EnforceDailyLogoutAsync().ConfigureAwait(false);
            return;
        }

        // Only AccessToken is checked here; a session holding just a RefreshToken does not restart
        // the timer.
        if (!string.IsNullOrEmpty(_sesion.AccessToken))
        {
            // Reprograma el timer y verifica actualizaciones.
            _dailySessionService.StartMidnightTimer();
            _appUpdateService.CheckForUpdatesAsync(false);
        }
    }

    /// <summary>
    /// Gates every entry path (startup, reconnection, resume). It returns true only for
    /// IntegrityResult.Valid; any other result, or an exception from the check, yields false and the
    /// caller stops.
    /// </summary>
    private async Task<bool> ValidarIntegridadAsync()
    {
        try
        {
            var integrity = await _integrityService.ValidateAsync().ConfigureAwait(false);
            if (integrity == IntegrityResult.Valid)
            {
                return true;
            }

            _logger.LogWarning("Validacion de integridad fallida: {Integrity}", integrity);

            // On a failed check, the app first navigates to //login and then shows the alert with
            // the result's user message; a failure in either step is logged and does not change
            // the return value.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    if (Shell.Current is not null)
                    {
                        await Shell.Current.GoToAsync("//login").ConfigureAwait(true);
                    }

                    var page = Application.Current?.MainPage;
                    if (page is not null)
                    {
                        await page.DisplayAlert(
                            "App no oficial",
                            integrity.ToUserMessage(),
                            "Aceptar").ConfigureAwait(true);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "No se pudo mostrar alerta de integridad.");
                }
            }).ConfigureAwait(false);

            // The caller gets false whether or not the navigation and alert succeeded.
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error validando integridad.");
            return false;
        }
    }
}
