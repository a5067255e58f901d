namespace TiemposMaui.Services;

/// <summary>
/// Gestiona la política de sesión diaria: invalida la sesión a medianoche (hora de red)
/// y fuerza un cierre de sesión al reabrir la app en un día distinto al del token.
/// </summary>
public interface IDailySessionService
{
    /// <summary>
    /// Devuelve <see langword="true"/> si la sesión almacenada pertenece al día actual
    /// y el token no ha expirado. Devuelve <see langword="false"/> si es un día diferente
    /// o si no hay sesión activa.
    /// </summary>
    Task<bool> IsSessionDayValidAsync();

    /// <summary>
    /// Cierra la sesión del día: limpia los tokens y regresa al inicio de sesión.
    /// Puede llamarse desde cualquier punto de la app.
    /// </summary>
    Task EnforceDailyLogoutAsync();

    /// <summary>
    /// Arranca un temporizador que se dispara al llegar la medianoche.
    /// Llama a <see cref="EnforceDailyLogoutAsync"/>.
    /// </summary>
    void StartMidnightTimer();

    /// <summary>
    /// Detiene y libera el temporizador de medianoche.
    /// </summary>
    void StopMidnightTimer();
}
