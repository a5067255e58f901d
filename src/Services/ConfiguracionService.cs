/*
 * Reads and writes named configuration values through IConfiguracionRepository, keeping each value
 * it sees in a concurrent in-memory dictionary. Typed getters all call ObtenerValorAsync with a
 * key and a default, then parse the text to int, bool or decimal with their own fallbacks; setters
 * call GuardarValorAsync. Cached values are only returned after CargarAsync sets the loaded flag,
 * so before that every getter goes to the repository.
 */
using System.Collections.Concurrent;
using System.Globalization;
using TiemposMaui.Data.Repositories;

namespace TiemposMaui.Services;

/// <summary>
/// Implementacion del servicio de configuracion.
/// </summary>
public sealed class ConfiguracionService : IConfiguracionService
{
    private readonly IConfiguracionRepository _repositorio;
    private readonly ConcurrentDictionary<string, string> _cache = new();
    /// <summary>
    /// Only CargarAsync sets this and nothing clears it, so once cache lookups are enabled they
    /// stay enabled.
    /// </summary>
    private bool _cargada;

    public ConfiguracionService(IConfiguracionRepository repositorio)
    {
        _repositorio = repositorio;
    }

    public Task CargarAsync()
    {
        _cargada = true;
        return Task.CompletedTask;
    }

    public Task<string> ObtenerVendedorAsync()
        => ObtenerValorAsync("Vendedor", "");

    [Obsolete]
    public Task EstablecerVendedorAsync(string vendedor)
    {
        // No-op: no sobreescribir.
        return Task.CompletedTask;
    }

    public Task<string> ObtenerTiemposAsync()
        => ObtenerValorAsync("Tiempos", "");

    /// <summary>
    /// Only a positive integer is accepted: "6" gives 6, while "0", "-3" or "abc" fall back to 4.
    /// </summary>
    public async Task<int> ObtenerNumerosPorFilaAsync()
        => int.TryParse(await ObtenerValorAsync("NumerosPorFila", "4").ConfigureAwait(false), out var value) && value > 0 ? value : 4;

    public Task<string> ObtenerMensaje1Async()
        => ObtenerValorAsync("Mensaje1", "");

    public Task<string> ObtenerMensaje2Async()
        => ObtenerValorAsync("Mensaje2", "");

    public async Task<bool> ObtenerImprimeAsync()
        => ParsearBool(await ObtenerValorAsync("swImprime", "False").ConfigureAwait(false));

    public Task<string> ObtenerTokenDropboxAsync()
        => ObtenerValorAsync("TokenDropbox", "");

    public async Task<bool> ObtenerParleyHabilitadoAsync()
        => ParsearBool(await ObtenerValorAsync("swParley", "True").ConfigureAwait(false));

    public async Task<bool> ObtenerJuegaFechaHabilitadoAsync()
        => ParsearBool(await ObtenerValorAsync("swJuegaFecha", "True").ConfigureAwait(false));

    public Task<string> ObtenerSignoMonedaAsync()
        => ObtenerValorAsync("SignoMoneda", "C$");

    public Task<string> ObtenerMultiplicadorReventadosAsync()
        => ObtenerValorAsync("Reventados", "0");

    // Zona horaria (offset en horas).
    public async Task<int> ObtenerZonaHorariaAsync()
        => int.TryParse(await ObtenerValorAsync("Zona", "0").ConfigureAwait(false), out var value) ? value : 0;

    // Impresora Bluetooth: direccion MAC de la impresora de tickets.
    public Task<string> ObtenerMacImpresoraAsync()
        => ObtenerValorAsync("MacImpresora", "");

    public Task EstablecerMacImpresoraAsync(string mac)
        => GuardarValorAsync("MacImpresora", mac);

    // Password del administrador.
    public Task<string> ObtenerPasswordAdminAsync()
        => ObtenerValorAsync("PasswordAdmin", "");

    // Secuencial de ventas local.
    public async Task<int> ObtenerNumeroFacturaAsync()
        => int.TryParse(await ObtenerValorAsync("NumeroFactura", "0").ConfigureAwait(false), out var value) ? value : 0;

    public Task EstablecerNumeroFacturaAsync(int numero)
        => GuardarValorAsync("NumeroFactura", numero.ToString(CultureInfo.InvariantCulture));

    // Acumulado del fondo de reventados.
    public async Task<decimal> ObtenerAcumuladoFondoAsync()
        => decimal.TryParse(
               await ObtenerValorAsync("AcumuladoFondo", "0").ConfigureAwait(false),
               NumberStyles.Any,
               CultureInfo.InvariantCulture,
               out var value)
            ? value
            : 0m;

    /// <summary>
    /// Written with the invariant culture, as the getter reads it, so 1234.5m round-trips as
    /// "1234.5" on any device locale.
    /// </summary>
    public Task EstablecerAcumuladoFondoAsync(decimal acumulado)
        => GuardarValorAsync("AcumuladoFondo", acumulado.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Obtiene valor cacheado o lo lee del repositorio si no esta en cache.
    /// </summary>
    public async Task<string> ObtenerValorAsync(string clave, string valorPorDefecto = "")
    {
        // A cache hit ignores valorPorDefecto: later calls get whatever the repository returned on
        // the first read of the key, with that first call's default.
        if (_cargada && _cache.TryGetValue(clave, out var cached))
        {
            return cached;
        }

        var valor = await _repositorio.ObtenerAsync(clave, valorPorDefecto).ConfigureAwait(false);
        // Cached even before CargarAsync runs, so early reads pre-fill entries for later lookups.
        _cache[clave] = valor;
        return valor;
    }

    public async Task GuardarValorAsync(string clave, string valor)
    {
        // Repository first: if saving throws, the cache is not touched and reads keep the last
        // saved value.
        await _repositorio.GuardarAsync(clave, valor).ConfigureAwait(false);
        _cache[clave] = valor;
    }

    private static bool ParsearBool(string valor)
    {
        if (bool.TryParse(valor, out var parsed))
        {
            return parsed;
        }

        // Fallback when bool.TryParse rejects the text: "1" and the listed spellings of "si" also
        // count as true, while any other text, such as "0", "no", empty or null, is false.
        return valor == "1" || valor == "si" || valor == "Si" || valor == "SI" || valor == "true" || valor == "True";
    }
}
