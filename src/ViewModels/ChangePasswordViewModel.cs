/*
 * Drives the password-change screen, which must succeed before the session continues. CambiarAsync
 * checks length and confirmation locally, then asks the auth service to change the password. Only
 * on success does it clear the fields, start synchronisation and the midnight timer, and move to
 * the sale route. CancelarAsync logs out, stops the timer and returns to login.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Services;

namespace TiemposMaui.ViewModels;

public sealed partial class ChangePasswordViewModel : ViewModelBase
{
    private const int LongitudMinima = 8;

    private readonly IAuthService _authService;
    private readonly IDailySessionService _dailySessionService;
    private readonly SyncService _syncService;

    [ObservableProperty] private string _currentPassword = string.Empty;
    [ObservableProperty] private string _newPassword = string.Empty;
    [ObservableProperty] private string _confirmPassword = string.Empty;
    [ObservableProperty] private string _mensaje = string.Empty;

    public ChangePasswordViewModel(IAuthService authService, IDailySessionService dailySessionService, SyncService syncService)
    {
        _authService = authService;
        _dailySessionService = dailySessionService;
        _syncService = syncService;
        Titulo = "Cambiar contraseña";
    }

    [RelayCommand]
    private async Task CambiarAsync()
    {
        // Repeated taps are ignored while a change is in flight.
        if (EstaOcupado) return;
        // The local checks run before EstaOcupado is set, so a rejected entry never reaches the
        // auth service. For example, a seven-character password stops here.
        if (NewPassword.Length < LongitudMinima)
        {
            Mensaje = $"La nueva contraseña debe tener al menos {LongitudMinima} caracteres.";
            return;
        }
        if (NewPassword != ConfirmPassword)
        {
            Mensaje = "La confirmación no coincide con la nueva contraseña.";
            return;
        }

        EstaOcupado = true;
        try
        {
            var (ok, message) = await _authService.ChangePasswordAsync(CurrentPassword, NewPassword);
            if (!ok)
            {
                // The service's message is shown as given, and the typed fields are kept so the
                // user can correct them.
                Mensaje = message;
                return;
            }

            Mensaje = string.Empty;
            CurrentPassword = NewPassword = ConfirmPassword = string.Empty;
            // Sync and the midnight timer start only here, after the change succeeds;
            // CancelarAsync stops the timer again on the way back to login.
            _syncService.Iniciar();
            _dailySessionService.StartMidnightTimer();
            await Shell.Current.GoToAsync("//vender");
        }
        finally
        {
            EstaOcupado = false;
        }
    }

    /// <summary>The password change cannot be skipped: cancelling ends the session.</summary>
    [RelayCommand]
    private async Task CancelarAsync()
    {
        await _authService.LogoutAsync();
        _dailySessionService.StopMidnightTimer();
        CurrentPassword = NewPassword = ConfirmPassword = string.Empty;
        await Shell.Current.GoToAsync("//login");
    }
}
