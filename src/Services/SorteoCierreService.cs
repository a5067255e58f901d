/*
 * Decides whether a draw still accepts sales by parsing its result time, anchoring it to the
 * current day and closing five minutes earlier. PuedeVender and EvaluarAsync both go through
 * Evaluar. EvaluarAsync first loads every draw from the repository and picks one by name and
 * flags, falling back to name alone. An unparseable time or an unknown draw yields an open state
 * with no closing time.
 */
using System.Globalization;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;

namespace TiemposMaui.Services;

/// <summary>
/// Reglas únicas de cierre comercial: cada sorteo suspende venta cinco minutos antes del resultado.
/// </summary>
public static class SorteoCierreService
{
    public sealed record Estado(bool Cerrado, DateTime? CierraA, string Mensaje);

    /// <summary>Costa Rica permanece en UTC-6 todo el año.</summary>
    public static DateTime AhoraCentroamerica() =>
        DateTimeOffset.UtcNow.ToOffset(TimeSpan.FromHours(-6)).DateTime;

    public static bool PuedeVender(SorteoEntity sorteo, DateTime? ahora = null) =>
        !Evaluar(sorteo, ahora ?? AhoraCentroamerica()).Cerrado;

    public static Estado Evaluar(SorteoEntity sorteo, DateTime ahora)
    {
        // HoraResultado must parse as an invariant-culture TimeSpan such as "16:30"; anything else
        // leaves the draw open.
        if (!TimeSpan.TryParse(sorteo.HoraResultado, CultureInfo.InvariantCulture, out var hora))
            return new Estado(false, null, string.Empty);

        // Only the date part of ahora is kept, so the result time always falls on the same day as
        // ahora.
        var resultado = ahora.Date.Add(hora);
        var cierra = resultado.AddMinutes(-5);
        // For hora 16:30, cierra is 16:25: at 16:24 the draw is open, and from 16:25 until
        // midnight it is closed.
        if (ahora < cierra)
            return new Estado(false, cierra, string.Empty);

        return new Estado(true, cierra,
            $"Sorteo cerrado. Las ventas finalizaron a las {cierra:hh:mm tt}, cinco minutos antes del sorteo.");
    }

    public static async Task<Estado> EvaluarAsync(ISorteoRepository repositorio, string nombre,
        bool esJuega3 = false, bool esJuegaFecha = false, bool esTica = false, bool esHonduras = false, bool esSalvador = false)
    {
        var sorteos = await repositorio.ObtenerTodosAsync().ConfigureAwait(false);
        // If no draw matches both name and flags, the first draw with that name is used, whatever
        // its flags.
        var sorteo = sorteos.FirstOrDefault(s => s.Nombre == nombre && s.EsJuega3 == esJuega3 &&
            s.EsJuegaFecha == esJuegaFecha && s.EsTica == esTica && s.EsHonduras == esHonduras && s.EsSalvador == esSalvador)
            ?? sorteos.FirstOrDefault(s => s.Nombre == nombre);
        return sorteo is null ? new Estado(false, null, string.Empty) : Evaluar(sorteo, AhoraCentroamerica());
    }
}
