using TiemposMaui.Domain;
using TiemposMaui.Services;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Country of a tiempos screen, read from its route ("tica", "honduras", "salvador"; else Nicaragua),
/// and that country's current draw in the session.
/// </summary>
internal static class PaisTiempos
{
    public static string DesdeRuta(string ruta) => ruta.Contains("tica")
        ? "tica"
        : ruta.Contains("honduras")
            ? "honduras"
            : ruta.Contains("salvador") ? "salvador" : "normal";

    public static Sorteo? SorteoActual(ISessionState sesion, string pais) => pais switch
    {
        "tica" => sesion.SorteoActualTica,
        "honduras" => sesion.SorteoActualHonduras,
        "salvador" => sesion.SorteoActualSalvador,
        _ => sesion.SorteoActual
    };

    public static string Nombre(string pais) => pais switch
    {
        "tica" => "Tica 🇨🇷",
        "honduras" => "Honduras 🇭🇳",
        "salvador" => "Salvador 🇸🇻",
        _ => "Nicaragua"
    };

    /// <summary>Alert on the page on screen, through its dispatcher (the main thread); true when accepted.</summary>
    public static Task<bool> AlertarAsync(string titulo, string mensaje, string? aceptar, string cancelar)
    {
        Page? pagina = Shell.Current ?? Application.Current?.MainPage;
        return pagina is null
            ? Task.FromResult(false)
            : pagina.Dispatcher.DispatchAsync(() => pagina.DisplayAlert(titulo, mensaje, aceptar, cancelar));
    }
}
