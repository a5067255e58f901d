// Stands in for Mono.Android's Android.Runtime, plus the settings a host or test gives the stand-in.
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Android.Runtime;

/// <summary>
/// Only DoNotTransfer is declared here; Mono.Android's enum also has TransferLocalRef and
/// TransferGlobalRef.
/// </summary>
public enum JniHandleOwnership { DoNotTransfer = 0 }

/// <summary>
/// This stub carries only Exception; Mono.Android's class also has a settable Handled flag, which
/// handlers set to mark the exception as dealt with.
/// </summary>
public class RaiseThrowableEventArgs(Exception exception) : EventArgs
{
    public Exception Exception { get; } = exception;
}

public static class AndroidEnvironment
{
#pragma warning disable CS0067 // raised by Android when an exception reaches Java; nothing here does
    public static event EventHandler<RaiseThrowableEventArgs>? UnhandledExceptionRaiser;
#pragma warning restore CS0067
}

/// <summary>
/// Settings of the stand-in. CarpetaDatos: the phone's storage (env BETTIX_DATA_DIR, else a folder under
/// the temp dir). Impresoras: the paired Bluetooth devices (env BETTIX_PRINTERS, "Nombre=AA:BB:..;Otra=..").
/// RutaManifiesto: src/Platforms/Android/AndroidManifest.xml, by default copied next to the binaries.
/// </summary>
public static class AndroidEntorno
{
    public static string CarpetaDatos { get; set; } =
        Environment.GetEnvironmentVariable("BETTIX_DATA_DIR") is { Length: > 0 } d ? d : Path.Combine(Path.GetTempPath(), "bettix-android");

    public static List<(string Nombre, string Mac)> Impresoras { get; set; } =
        LeerImpresoras(Environment.GetEnvironmentVariable("BETTIX_PRINTERS"));

    public static string RutaManifiesto { get; set; } = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");

    public static List<(string Nombre, string Mac)> LeerImpresoras(string? texto) =>
        (texto ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(p => p.Split('=', 2, StringSplitOptions.TrimEntries))
            .Where(p => p.Length == 2)
            .Select(p => (p[0], p[1]))
            .ToList();

    /// <summary>What Android does to start an activity: OnCreate, then OnPostCreate and OnResume.</summary>
    public static TActivity IniciarActividad<TActivity>(Android.OS.Bundle? estado = null) where TActivity : Android.App.Activity, new()
    {
        var actividad = new TActivity();
        actividad.Iniciar(estado);
        return actividad;
    }

    internal static string Carpeta(params string[] partes) =>
        Directory.CreateDirectory(Path.Combine([CarpetaDatos, .. partes])).FullName;

    internal static void Registrar(string archivo, string linea)
    {
        Console.WriteLine(linea);
        File.AppendAllText(Path.Combine(Carpeta(), archivo), $"{DateTime.Now:s} {linea}{Environment.NewLine}");
    }

    internal static string IdAndroid()
    {
        var ruta = Path.Combine(Carpeta(), "android_id");
        if (!File.Exists(ruta))
            File.WriteAllText(ruta, Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8)));
        return File.ReadAllText(ruta).Trim();
    }

    static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

    static XElement Manifiesto() => XDocument.Load(RutaManifiesto).Root!;

    internal static string Paquete => (string?)Manifiesto().Attribute("package") ?? "";
    internal static string? VersionNombre => (string?)Manifiesto().Attribute(A + "versionName");
    internal static long VersionCodigo => long.TryParse((string?)Manifiesto().Attribute(A + "versionCode"), out var c) ? c : 0;

    internal static IEnumerable<string> AutoridadesProveedor =>
        Manifiesto().Descendants("provider").SelectMany(p => ((string?)p.Attribute(A + "authorities") ?? "").Split(';'));
}
