// Stands in for what the Android platform gives a MAUI app (Essentials, the main thread, dialogs), for the host and the tests.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace TiemposMaui.Host;

public static class EntornoHeadless
{
    private static readonly Lazy<HiloPrincipal> _hilo = new(() => new HiloPrincipal());

    public static HiloPrincipal Hilo => _hilo.Value;

    public static Alertas Alertas { get; } = new();

    public static Lanzador Lanzador { get; } = new();

    /// <summary>Installs the Essentials stand-ins over <paramref name="carpetaDatos"/> and the main thread's dispatcher. Call before building the app.</summary>
    public static HiloPrincipal Instalar(string carpetaDatos)
    {
        Directory.CreateDirectory(carpetaDatos);
        Establecer(typeof(SecureStorage), "SetDefault", new AlmacenSeguro(Path.Combine(carpetaDatos, "securestorage.json")));
        Establecer(typeof(FileSystem), "SetCurrent", new SistemaArchivos(carpetaDatos));
        Establecer(typeof(Connectivity), "SetCurrent", new Conectividad());
        Establecer(typeof(Launcher), "SetDefault", Lanzador);
        Establecer(typeof(Share), "SetDefault", Lanzador);
        DispatcherProvider.SetCurrent(Hilo);
        return Hilo;
    }

    private static void Establecer(Type fachada, string metodo, object implementacion) =>
        fachada.GetMethod(metodo, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, [implementacion]);
}
