/*
 * Exposes typed async getters, and a few setters, for individual configuration values. Generic
 * string access by key is also available for values without a typed member. Every member is
 * asynchronous, so callers await even simple reads.
 */
namespace TiemposMaui.Services;

/// <summary>
/// Servicio para leer configuración desde SQLite con fallback en memoria.
/// Mantiene compatibilidad con la estructura legacy key-value.
/// </summary>
public interface IConfiguracionService
{
    Task CargarAsync();
    Task<string> ObtenerVendedorAsync();
    [Obsolete("El vendedor proviene del usuario autenticado, no se persiste localmente.")]
    Task EstablecerVendedorAsync(string vendedor);
    Task<string> ObtenerTiemposAsync();
    Task<int> ObtenerNumerosPorFilaAsync();
    Task<string> ObtenerMensaje1Async();
    Task<string> ObtenerMensaje2Async();
    Task<bool> ObtenerImprimeAsync();
    Task<string> ObtenerTokenDropboxAsync();
    Task<bool> ObtenerParleyHabilitadoAsync();
    Task<bool> ObtenerJuegaFechaHabilitadoAsync();
    Task<string> ObtenerSignoMonedaAsync();
    /// <summary>
    /// The reventados multiplier comes back as a string rather than a number, so callers have to
    /// parse it themselves.
    /// </summary>
    Task<string> ObtenerMultiplicadorReventadosAsync();
    Task<int> ObtenerZonaHorariaAsync();
    Task<string> ObtenerMacImpresoraAsync();
    Task EstablecerMacImpresoraAsync(string mac);
    Task<string> ObtenerPasswordAdminAsync();
    Task<int> ObtenerNumeroFacturaAsync();
    /// <summary>
    /// The invoice number and the fund total are read and written through separate calls, so an
    /// update is a read followed by a write with nothing here tying the two together.
    /// </summary>
    Task EstablecerNumeroFacturaAsync(int numero);
    Task<decimal> ObtenerAcumuladoFondoAsync();
    Task EstablecerAcumuladoFondoAsync(decimal acumulado);
    Task<string> ObtenerValorAsync(string clave, string valorPorDefecto = "");
    Task GuardarValorAsync(string clave, string valor);
}
