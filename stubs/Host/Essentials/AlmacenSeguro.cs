// Stands in for MAUI Essentials' SecureStorage (Android Keystore): a JSON file in the data folder.
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace TiemposMaui.Host;

/// <summary>
/// Values are kept in a plain, unencrypted JSON file, unlike MAUI's SecureStorage, which encrypts
/// them with the Android Keystore.
/// </summary>
public sealed class AlmacenSeguro(string archivo) : ISecureStorage
{
    private readonly object _candado = new();

    public Task<string?> GetAsync(string key)
    {
        lock (_candado)
            return Task.FromResult(Leer().TryGetValue(key, out var valor) ? valor : null);
    }

    public Task SetAsync(string key, string value)
    {
        lock (_candado)
        {
            var datos = Leer();
            datos[key] = value;
            Escribir(datos);
        }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (_candado)
        {
            var datos = Leer();
            if (!datos.Remove(key)) return false;
            Escribir(datos);
            return true;
        }
    }

    public void RemoveAll()
    {
        lock (_candado)
            Escribir(new Dictionary<string, string>());
    }

    private Dictionary<string, string> Leer() =>
        File.Exists(archivo)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(archivo)) ?? new()
            : new();

    private void Escribir(Dictionary<string, string> datos) =>
        File.WriteAllText(archivo, JsonSerializer.Serialize(datos));
}
