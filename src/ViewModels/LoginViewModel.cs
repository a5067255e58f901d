/*
 * Signs the seller in and decides where the app goes next. LoginAsync sends the typed credentials
 * to the auth service and shows its message on failure. On success it clears the password and
 * reads the session's MustChangePassword flag. If that flag is set it goes to the password change
 * screen. Otherwise it starts sync and the midnight timer, then opens the sale screen. EstaOcupado
 * stops a second tap while a login is still running.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Services;

namespace TiemposMaui.ViewModels;

public sealed partial class LoginViewModel : ViewModelBase
{
    private readonly IAuthService _authService;
    private readonly ISessionState _sesion;
    private readonly IDailySessionService _dailySessionService;
    private readonly SyncService _syncService;

    [ObservableProperty] private string _username = string.Empty;
    [ObservableProperty] private string _password = string.Empty;
    [ObservableProperty] private bool _ocultarPassword = true;
    [ObservableProperty] private string _mostrarPasswordLabel = "Mostrar contraseña";
    [ObservableProperty] private bool _tieneMensaje;
    [ObservableProperty] private string _mensaje = string.Empty;

    public LoginViewModel(IAuthService authService, ISessionState sesion, IDailySessionService dailySessionService, SyncService syncService)
    {
        _authService = authService;
        _sesion = sesion;
        _dailySessionService = dailySessionService;
        _syncService = syncService;
        Titulo = "Iniciar sesión";
    }

    /// <summary>
    /// TieneMensaje always follows Mensaje, so clearing the message also hides its area.
    /// </summary>
    partial void OnMensajeChanged(string value) => TieneMensaje = !string.IsNullOrEmpty(value);

    [RelayCommand]
    private void AlternarPassword()
    {
        OcultarPassword = !OcultarPassword;
        MostrarPasswordLabel = OcultarPassword ? "Mostrar contraseña" : "Ocultar contraseña";
    }

    /// <summary>
    /// After a successful login the seller goes to the password change when the server asks for it;
    /// otherwise sync and the daily timer start, as at start-up, and the sale screen opens.
    /// </summary>
    [RelayCommand]
    private async Task LoginAsync()
    {
        // A repeated tap while a login is in flight is ignored, so only one request is ever sent.
        if (EstaOcupado) return;
        EstaOcupado = true;
        Mensaje = string.Empty;
        try
        {
            var (ok, message) = await _authService.LoginAsync(Username, Password);
            if (!ok)
            {
                Mensaje = message;
                return;
            }

            // The password is dropped only after a successful login; on failure it stays so the
            // seller can retry.
            Password = string.Empty;
            // The flag is read from the session after the login call, so it reflects that login.
            // On this path sync and the midnight timer are not started.
            if (_sesion.MustChangePassword)
            {
                await Shell.Current.GoToAsync("//cambiar-password");
                return;
            }

            _syncService.Iniciar();
            _dailySessionService.StartMidnightTimer();
            await Shell.Current.GoToAsync("//vender");
        }
        finally
        {
            // Runs on every exit, including the early returns and a thrown exception, so the
            // button is never left disabled.
            EstaOcupado = false;
        }
    }
}
