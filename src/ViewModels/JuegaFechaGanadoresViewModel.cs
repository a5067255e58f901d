/*
 * Lets an operator pick a Juega Fecha draw that is open today, fills the first-place day and month
 * from an official result lookup, and computes winners for up to three day and month pairs.
 * AparecerAsync rebuilds the draw list, restores the session's saved draw by name and then loads
 * the official result. A selection change writes the session and starts a result load, except
 * while the list is being rebuilt. CalcularAsync validates the days, hands them to the prize
 * service, shows the winners and total, then closes the draw until tomorrow and clears the session
 * selection.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Domain;
using TiemposMaui.Mappers;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;
using TiemposMaui.Data.Repositories;

namespace TiemposMaui.ViewModels;

/// <summary>
/// ViewModel para Juega Fecha · Ganadores. El operador escribe el día y mes
/// premiados del 1er, 2do y 3er lugar y se calculan los ganadores del sorteo.
/// </summary>
public sealed partial class JuegaFechaGanadoresViewModel : ViewModelBase
{
    private readonly IPremioService _premioService;
    private readonly Data.Repositories.ISorteoRepository _sorteoRepository;
    private readonly ISessionState _sesion;
    private readonly IResultadoLotoService _resultadoLoto;
    /// <summary>
    /// This is true only while AparecerAsync rebuilds Sorteos. During that time
    /// OnSorteoSeleccionadoChanged returns early, so selection changes caused by the rebuild
    /// neither overwrite the session's saved draw nor start result loads.
    /// </summary>
    private bool _estaCargando;

    [ObservableProperty]
    private Domain.Sorteo? _sorteoSeleccionado;

    /// <summary>
    /// SorteoActual is the name CalcularAsync uses, so it is kept in step here. A null selection
    /// empties it, and CalcularAsync then refuses to run.
    /// </summary>
    partial void OnSorteoSeleccionadoChanged(Domain.Sorteo? value)
    {
        if (_estaCargando)
        {
            return;
        }

        _sesion.SorteoActualJuegaFecha = value;
        SorteoActual = value?.Nombre ?? string.Empty;

        if (value is not null)
        {
            // This call is not awaited. Its errors are caught inside the method, and answers that
            // belong to an earlier selection are dropped there.
            _ = CargarResultadoOficialAsync();
        }
    }

    public ObservableCollection<Domain.Compra> Ganadores { get; } = new();

    // El operador escribe el DÍA (número) y selecciona el MES.
    [ObservableProperty]
    private string _dia1 = string.Empty;

    [ObservableProperty]
    private string _mes1 = string.Empty;

    [ObservableProperty]
    private string _dia2 = string.Empty;

    [ObservableProperty]
    private string _mes2 = string.Empty;

    [ObservableProperty]
    private string _dia3 = string.Empty;

    [ObservableProperty]
    private string _mes3 = string.Empty;

    /// <summary>Meses disponibles para las listas desplegables.</summary>
    public List<string> Meses { get; } = new()
    {
        "",
        "Enero",
        "Febrero",
        "Marzo",
        "Abril",
        "Mayo",
        "Junio",
        "Julio",
        "Agosto",
        "Septiembre",
        "Octubre",
        "Noviembre",
        "Diciembre"
    };

    [ObservableProperty]
    private string _sorteoActual = string.Empty;

    [ObservableProperty]
    private string _premioTotal = string.Empty;

    [ObservableProperty]
    private string _mensaje = string.Empty;

    public ObservableCollection<Domain.Sorteo> Sorteos { get; } = new();

    public JuegaFechaGanadoresViewModel(
        IPremioService premioService,
        ISessionState sesion,
        Data.Repositories.ISorteoRepository sorteoRepository,
        IResultadoLotoService resultadoLoto)
    {
        _premioService = premioService;
        _sesion = sesion;
        _sorteoRepository = sorteoRepository;
        _resultadoLoto = resultadoLoto;
        Titulo = "Juega Fecha · Ganadores";

        // Mes actual por defecto en el primer campo (los demás en blanco).
        Mes1 = ObtenerMesActualEspañol();
    }

    [RelayCommand]
    private async Task AparecerAsync()
    {
        // The flag is cleared in finally, so a failed load cannot leave later selection changes
        // ignored.
        _estaCargando = true;
        try
        {
            try
            {
                await SorteosOficialesService.AsegurarAsync(_sorteoRepository);
                // The saved draw is read before the list is cleared, because the rebuild may
                // change the selection.
                var guardado = _sesion.SorteoActualJuegaFecha;
                Sorteos.Clear();
                List<Data.Entities.SorteoEntity> sorteosDb;
                // A failed read gives an empty list and its message, so the screen shows no draws.
                try { sorteosDb = await _sorteoRepository.ObtenerTodosAsync(); }
                catch (Exception ex) { sorteosDb = new List<Data.Entities.SorteoEntity>(); Mensaje = $"Error al cargar ganadores Juega Fecha: {ex.Message}"; }
                foreach (var s in sorteosDb)
                {
                    // Only draws that are available on today's date and flagged Juega Fecha enter
                    // the list, in repository order.
                    if (SorteosOficialesService.EstaDisponibleEnFecha(s, DateTime.Today) && s.EsJuegaFecha)
                        Sorteos.Add(s.ToDominio());
                }
                // The saved draw is matched by name because the list holds newly mapped objects.
                // If that name is no longer listed, the selection becomes null and the session
                // keeps the old draw. With nothing saved, the first listed draw is chosen and
                // stored in the session.
                SorteoSeleccionado = guardado is not null
                    ? Sorteos.FirstOrDefault(s => s.Nombre == guardado.Nombre)
                    : Sorteos.FirstOrDefault();
                if (guardado is null && SorteoSeleccionado is not null)
                    _sesion.SorteoActualJuegaFecha = SorteoSeleccionado;
                SorteoActual = SorteoSeleccionado?.Nombre ?? string.Empty;
            }
            catch (Exception ex)
            {
                Mensaje = $"Error al cargar ganadores Juega Fecha: {ex.Message}";
            }
        }
        finally
        {
            _estaCargando = false;
        }

        // This runs after the flag is cleared, so the load is not suppressed, and only when a draw
        // ended up selected.
        if (SorteoSeleccionado is not null)
            await CargarResultadoOficialAsync();
    }

    [RelayCommand]
    private async Task CargarResultadoOficialAsync()
    {
        if (SorteoSeleccionado is null)
        {
            Mensaje = "Debe seleccionar un sorteo Juega Fecha.";
            return;
        }

        var seleccionado = SorteoSeleccionado;
        EstaOcupado = true;
        try
        {
            // A blank HoraResultado falls back to a time resolved from the draw name.
            var hora = string.IsNullOrWhiteSpace(SorteoSeleccionado.HoraResultado)
                ? ResultadoLotoService.ResolverHora(SorteoSeleccionado.Nombre)
                : SorteoSeleccionado.HoraResultado;
            var resultado = await _resultadoLoto.ObtenerAsync("fechas", DateTime.Today, hora!);
            // A newer selection has started its own load; this older answer is dropped.
            if (seleccionado != SorteoSeleccionado) return;
            // Mes indexes Meses, whose index 0 is the blank entry, so only 1 to 12 are accepted.
            // For example, Mes 3 gives "Marzo", while 0, 13 or a missing day is reported as not
            // yet published.
            if (resultado?.Dia is null || resultado.Mes is null || resultado.Mes < 1 || resultado.Mes >= Meses.Count)
            {
                Mensaje = "El resultado oficial de Juega Fecha todavía no está publicado.";
                return;
            }
            // The day is padded to two digits, so 7 becomes "07". Places 2 and 3 are cleared,
            // leaving only the official first place.
            Dia1 = resultado.Dia.Value.ToString("00", CultureInfo.InvariantCulture);
            Mes1 = Meses[resultado.Mes.Value];
            Dia2 = Dia3 = string.Empty;
            Mes2 = Mes3 = string.Empty;
            Mensaje = $"Resultado oficial cargado: {Dia1} de {Mes1} · {resultado.Hora} · sorteo #{resultado.NumeroSorteo}.";
        }
        catch (Exception ex)
        {
            Mensaje = $"No se pudo obtener el resultado oficial: {ex.Message}";
        }
        finally
        {
            EstaOcupado = false;
        }
    }

    [RelayCommand]
    private async Task CalcularAsync()
    {
        // The draw is identified by its name in SorteoActual, not by the selected object.
        if (string.IsNullOrEmpty(SorteoActual))
        {
            Mensaje = "Debe seleccionar un sorteo.";
            return;
        }

        if (string.IsNullOrWhiteSpace(Dia1) || string.IsNullOrWhiteSpace(Mes1))
        {
            Mensaje = "Debe digitar el día y mes premiado del 1er lugar.";
            return;
        }

        // The first-place day must parse as 1 to 31 and is normalized to two digits, so "5"
        // becomes "05". The month is passed on as text without checking it against Meses.
        if (!int.TryParse(Dia1, out int d1) || d1 < 1 || d1 > 31)
        {
            Mensaje = "El día del 1er lugar debe ser de 01 a 31.";
            return;
        }

        var dia1 = d1.ToString("00", CultureInfo.InvariantCulture);
        var dia2 = string.Empty;
        // Places 2 and 3 are optional. A blank day is sent as an empty string, while its month is
        // still sent as it stands.
        if (!string.IsNullOrWhiteSpace(Dia2))
        {
            if (!int.TryParse(Dia2, out int d2) || d2 < 1 || d2 > 31)
            {
                Mensaje = "El día del 2do lugar debe ser de 01 a 31.";
                return;
            }

            dia2 = d2.ToString("00", CultureInfo.InvariantCulture);
        }

        var dia3 = string.Empty;
        if (!string.IsNullOrWhiteSpace(Dia3))
        {
            if (!int.TryParse(Dia3, out int d3) || d3 < 1 || d3 > 31)
            {
                Mensaje = "El día del 3er lugar debe ser de 01 a 31.";
                return;
            }

            dia3 = d3.ToString("00", CultureInfo.InvariantCulture);
        }

        // A failure in the calculation or in the draw update is reported in Mensaje, and
        // EstaOcupado is reset in finally.
        EstaOcupado = true;
        try
        {
            var resultado = await _premioService.CalcularPremiosJuegaFechaAsync(
                SorteoActual,
                dia1, Mes1,
                dia2, Mes2,
                dia3, Mes3);

            // Winners from an earlier calculation are replaced, not appended.
            Ganadores.Clear();
            foreach (var g in resultado.Ganadores)
            {
                Ganadores.Add(g);
            }

            // Invariant formatting keeps the total's text the same whatever the device culture.
            PremioTotal = resultado.PremioTotal.ToString(CultureInfo.InvariantCulture);
            Mensaje = $"Cálculo completado: {Ganadores.Count} ganador(es) Juega Fecha.";

            // Cerrar el sorteo hasta mañana para impedir jugadas futuras.
            var sorteoEntity = await _sorteoRepository.ObtenerPorNombreAsync(SorteoActual);
            // Winners are already shown at this point. If the update throws, the error message
            // replaces the completion message. If no draw has this name, nothing is closed and the
            // session keeps its selection.
            if (sorteoEntity != null)
            {
                // The draw is closed until midnight at the start of tomorrow. A calculation on the
                // 14th, for example, closes it until the 15th at 00:00.
                sorteoEntity.CerradoHasta = DateTime.Today.AddDays(1);
                await _sorteoRepository.ActualizarAsync(sorteoEntity);
                _sesion.SorteoActualJuegaFecha = null;
            }
        }
        catch (Exception ex)
        {
            Mensaje = $"Error al calcular ganadores Juega Fecha: {ex.Message}";
        }
        finally
        {
            EstaOcupado = false;
        }
    }

    /// <summary>Devuelve el nombre del mes actual en español.</summary>
    private static string ObtenerMesActualEspañol() => DateTime.Now.Month switch
    {
        1    => "Enero",
        2    => "Febrero",
        3    => "Marzo",
        4    => "Abril",
        5    => "Mayo",
        6    => "Junio",
        7    => "Julio",
        8    => "Agosto",
        9    => "Septiembre",
        10   => "Octubre",
        11   => "Noviembre",
        12   => "Diciembre",
        _    => "Enero"
    };
}
