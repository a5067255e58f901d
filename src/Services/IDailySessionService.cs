namespace TiemposMaui.Services;

/// <summary>
/// Servicio para gestionar la sesion de ventas por dia.
/// </summary>
public interface IDailySessionService
{
    /// <summary>
    /// Verifica si la sesion del dia actual sigue siendo valida.
    /// </summary>
    /// <returns>True si la sesion es valida; false si ha expirado.</returns>
    Task<bool> IsSessionDayValidAsync();

    /// <summary>
    /// Fuerza el cierre de sesion diario y redirige al login.
    /// </summary>
    Task EnforceDailyLogoutAsync();

    /// <summary>
    /// Inicia el temporizador hasta la expiracion de la sesion.
    /// </summary>
    void StartMidnightTimer();

    /// <summary>
    /// Cancela el temporizador de medianoche de forma manual (ej. al cerrar sesion).
    /// </summary>
    void StopMidnightTimer();
}
