/*
 * Keeps string settings as one row per key, read with a fallback and written by insert-or-replace.
 */
using TiemposMaui.Data.Entities;

namespace TiemposMaui.Data.Repositories;

public interface IConfiguracionRepository
{
    Task<string> ObtenerAsync(string clave, string valorPorDefecto);
    Task GuardarAsync(string clave, string valor);
}

/// <summary>Key/value settings store.</summary>
public sealed class ConfiguracionRepository : IConfiguracionRepository
{
    private readonly ITiemposDatabase _database;

    public ConfiguracionRepository(ITiemposDatabase database)
    {
        _database = database;
    }

    public async Task<string> ObtenerAsync(string clave, string valorPorDefecto)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        var fila = await conexion.FindAsync<ConfiguracionEntity>(clave).ConfigureAwait(false);
        // The fallback is used only when no row exists. A stored empty string comes back as empty.
        return fila?.Valor ?? valorPorDefecto;
    }

    public async Task GuardarAsync(string clave, string valor)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        // A null value is stored as an empty string, and any existing row with the same key is
        // overwritten.
        await conexion.InsertOrReplaceAsync(new ConfiguracionEntity { Clave = clave, Valor = valor ?? string.Empty }).ConfigureAwait(false);
    }
}
