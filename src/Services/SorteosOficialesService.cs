/*
 * Reconciles the repository's draw catalogue with a fixed table of definitions, one caller at a
 * time through a single-slot semaphore. Each definition is looked up first by API code, time and
 * flags, then by name and flags. A match is corrected in place and saved only when a field
 * differs. A definition with no match is inserted with the next sequence number. A second run
 * against an unchanged repository finds every definition and writes nothing. EstaDisponibleEnFecha
 * separately limits 18:00 draws without a Tica, Honduras or Salvador flag to Saturdays.
 */
using System.Collections.Concurrent;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;

namespace TiemposMaui.Services;

/// <summary>Catalogación oficial e idempotente de sorteos monazos, Tica y sus equivalentes Juega 3.</summary>
public static class SorteosOficialesService
{
    /// <summary>
    /// Static, so it is shared by every caller in the process, and concurrent AsegurarAsync runs
    /// cannot both insert the same draw.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);
    /// <summary>
    /// Flags default to false, so a table entry passes only the flags up to the last one it sets.
    /// </summary>
    private sealed record Definicion(
        string Nombre,
        string CodigoApi,
        string Hora,
        int Primero,
        bool EsJuega3 = false,
        bool EsJuegaFecha = false,
        bool EsTica = false,
        bool EsHonduras = false,
        bool EsSalvador = false);

    /// <summary>
    /// Table order sets the sequence numbers of new entities: on an empty repository the first of
    /// these 26 entries gets 0 and the last gets 25.
    /// </summary>
    private static readonly Definicion[] Definiciones =
    [
        new("Nicaragua 11am", "diaria", "11:00", 80),
        new("Nicaragua 3pm", "diaria", "15:00", 80),
        new("Nicaragua Sábado 6pm", "diaria", "18:00", 80),
        new("Nicaragua 9pm", "diaria", "21:00", 80),
        new("Juega Fecha Nicaragua 11am", "fechas", "11:00", 200, false, true),
        new("Juega Fecha Nicaragua 3pm", "fechas", "15:00", 200, false, true),
        new("Juega Fecha Nicaragua Sábado 6pm", "fechas", "18:00", 200, false, true),
        new("Juega Fecha Nicaragua 9pm", "fechas", "21:00", 200, false, true),
        new("Juega 3 Nicaragua 11am", "juega3", "11:00", 600, true),
        new("Juega 3 Nicaragua 3pm", "juega3", "15:00", 600, true),
        new("Juega 3 Nicaragua Sábado 6pm", "juega3", "18:00", 600, true),
        new("Juega 3 Nicaragua 9pm", "juega3", "21:00", 600, true),
        new("Tica 1pm", "juegatica", "13:00", 80, false, false, true),
        new("Tica 4:30pm", "juegatica", "16:30", 80, false, false, true),
        new("Tica noche", "juegatica", "19:30", 80, false, false, true),
        new("Juega 3 Tica 1pm", "monazos3", "13:00", 600, true, false, true),
        new("Juega 3 Tica 4:30pm", "monazos3", "16:30", 600, true, false, true),
        new("Juega 3 Tica 7:30pm", "monazos3", "19:30", 600, true, false, true),
        new("Honduras 11am", "diaria", "11:00", 80, false, false, false, true),
        new("Honduras 3pm", "diaria", "15:00", 80, false, false, false, true),
        new("Honduras 9pm", "diaria", "21:00", 80, false, false, false, true),
        new("Juega 3 Honduras 11am", "juega3", "11:00", 600, true, false, false, true),
        new("Juega 3 Honduras 3pm", "juega3", "15:00", 600, true, false, false, true),
        new("Juega 3 Honduras 9pm", "juega3", "21:00", 600, true, false, false, true),
        new("Salvador 11am", "diaria", "11:00", 80, false, false, false, false, true),
        new("Salvador 9pm", "diaria", "21:00", 80, false, false, false, false, true)
    ];

    /// <summary>
    /// Returns false only for an 18:00 draw without the Tica, Honduras or Salvador flag on a
    /// non-Saturday. For example, "Juega 3 Nicaragua Sábado 6pm" is unavailable on a Friday.
    /// </summary>
    public static bool EstaDisponibleEnFecha(SorteoEntity sorteo, DateTime fecha) =>
        sorteo.HoraResultado != "18:00" || sorteo.EsTica || sorteo.EsHonduras || sorteo.EsSalvador || fecha.DayOfWeek == DayOfWeek.Saturday;

    public static async Task AsegurarAsync(ISorteoRepository repositorio)
    {
        // Must be paired with the Release in finally, or every later call would wait forever.
        await Gate.WaitAsync().ConfigureAwait(false);
        try
        {
            var existentes = await repositorio.ObtenerTodosAsync().ConfigureAwait(false);
            // New entities continue after the highest existing number: a maximum of 7 makes the
            // first insert 8.
            var consecutivo = existentes.Count == 0 ? 0 : existentes.Max(s => s.Consecutivo) + 1;

            foreach (var definicion in Definiciones)
            {
                // The first lookup keeps an entity's identity when its name differs from the
                // table. The name fallback catches an entity whose code or time no longer matches,
                // so both can be corrected.
                var entidad = existentes.FirstOrDefault(s => s.CodigoApi == definicion.CodigoApi &&
                    s.HoraResultado == definicion.Hora && s.EsJuega3 == definicion.EsJuega3 &&
                    s.EsJuegaFecha == definicion.EsJuegaFecha && s.EsTica == definicion.EsTica &&
                    s.EsHonduras == definicion.EsHonduras && s.EsSalvador == definicion.EsSalvador) ??
                    existentes.FirstOrDefault(s => s.Nombre == definicion.Nombre && s.EsJuega3 == definicion.EsJuega3 &&
                    s.EsJuegaFecha == definicion.EsJuegaFecha && s.EsTica == definicion.EsTica &&
                    s.EsHonduras == definicion.EsHonduras && s.EsSalvador == definicion.EsSalvador);
                if (entidad is not null)
                {
                    var cambiado = false;
                    if (entidad.CodigoApi != definicion.CodigoApi) { entidad.CodigoApi = definicion.CodigoApi; cambiado = true; }
                    if (entidad.HoraResultado != definicion.Hora) { entidad.HoraResultado = definicion.Hora; cambiado = true; }
                    if (entidad.Primero != definicion.Primero) { entidad.Primero = definicion.Primero; cambiado = true; }
                    // Every catalogued draw is forced to zero commission.
                    if (entidad.Comision != 0m) { entidad.Comision = 0m; cambiado = true; }
                    if (cambiado) await repositorio.ActualizarAsync(entidad).ConfigureAwait(false);
                    continue;
                }

                entidad = new SorteoEntity
                {
                    Nombre = definicion.Nombre,
                    CodigoApi = definicion.CodigoApi,
                    HoraResultado = definicion.Hora,
                    Primero = definicion.Primero,
                    Comision = 0m,
                    Consecutivo = consecutivo++,
                    EsJuega3 = definicion.EsJuega3,
                    EsJuegaFecha = definicion.EsJuegaFecha,
                    EsTica = definicion.EsTica,
                    EsHonduras = definicion.EsHonduras,
                    EsSalvador = definicion.EsSalvador
                };
                await repositorio.AgregarAsync(entidad).ConfigureAwait(false);
                // Adding the new entity to the in-memory list lets later lookups in this loop see
                // it.
                existentes.Add(entidad);
            }
        }
        finally
        {
            Gate.Release();
        }
    }
}
