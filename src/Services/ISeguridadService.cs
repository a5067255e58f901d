namespace TiemposMaui.Services;

/// <summary>
/// Servicio de encriptación/desencriptación para autenticación.
/// </summary>
public interface ISeguridadService
{
    /// <summary>
    /// Encripta una cadena.
    /// </summary>
    /// <param name="cadena">Texto plano a encriptar</param>
    /// <param name="esTiempos">False para contraseña, true para tiempos</param>
    /// <returns>Cadena encriptada</returns>
    string Encriptar(string cadena, bool esTiempos);

    /// <summary>
    /// Desencripta una cadena que fue encriptada con Encriptar().
    /// </summary>
    /// <param name="cadena">Texto encriptado</param>
    /// <param name="esTiempos">False para contraseña, true para tiempos</param>
    /// <returns>Texto plano desencriptado</returns>
    string Desencriptar(string cadena, bool esTiempos);
}
