namespace TiemposMaui.Services;

/// <summary>
/// Servicio para obtener información del dispositivo.
/// </summary>
public interface IDispositivoService
{
    string ObtenerIdentificador();
    string ObtenerModelo();
    string ObtenerVersionAndroid();
    string ObtenerVersionApk();
    string ObtenerNumeroTelefono();
    /// <summary>
    /// Takes a local file path to a package and starts its installation on the device.
    /// </summary>
    void InstalarApk(string rutaLocal);
}
