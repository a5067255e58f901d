/*
 * Lists the Juega3 draws open today for the country taken from the current route, keeps the chosen
 * draw in the session, fetches that draw's official result and computes parley winners for the
 * entered number. AparecerAsync rebuilds Sorteos while _estaCargando mutes the selection handler,
 * then loads the result once. A user's change of selection is saved to the session and starts an
 * unawaited result load. CargarResultadoOficialAsync drops answers that arrive after the selection
 * moved on. CalcularAsync sends only Numero1 to the prize service, fills Ganadores and
 * PremioTotal, then sets the draw's CerradoHasta to tomorrow and clears the saved selection.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Mappers;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;

namespace TiemposMaui.ViewModels;

public sealed partial class ParleyGanadoresViewModel : ViewModelBase
{
    private readonly IPremioService _premioService;
    private readonly ISorteoRepository _sorteoRepository;
    private readonly ISessionState _sesion;
    private readonly IResultadoLotoService _resultadoLoto;
    /// <summary>
    /// Recomputed from RutaActual on every read, so every method branches on the route's country at
    /// the moment it runs.
    /// </summary>
    private PaisJuega3 Pais => Juega3Contexto.DesdeRuta(RutaActual);

    public ObservableCollection<Sorteo> Sorteos { get; } = new();

    [ObservableProperty]
    private Sorteo? _sorteoSeleccionado;

    /// <summary>
    /// True only while AparecerAsync rebuilds the list. It keeps the rebuild and the programmatic
    /// selection from writing to the session or starting result loads. AparecerAsync loads the
    /// result itself afterwards.
    /// </summary>
    private bool _estaCargando;

    partial void OnSorteoSeleccionadoChanged(Sorteo? value)
    {
        if (_estaCargando)
        {
            return;
        }

        // The selection is stored per country, and a null is stored too.
        Juega3Contexto.EstablecerSeleccion(_sesion, Pais, value);
        SorteoActual = value?.Nombre ?? string.Empty;

        if (value is not null)
        {
            // Not awaited. CargarResultadoOficialAsync catches its own exceptions and reports them
            // through Mensaje.
            _ = CargarResultadoOficialAsync();
        }
    }

    public ObservableCollection<Compra> Ganadores { get; } = new();

    [ObservableProperty]
    private string _numero1 = string.Empty;

    [ObservableProperty]
    private string _numero2 = string.Empty;

    [ObservableProperty]
    private string _numero3 = string.Empty;

    [ObservableProperty]
    private string _sorteoActual = string.Empty;

    [ObservableProperty]
    private string _premioTotal = string.Empty;

    [ObservableProperty]
    private string _mensaje = string.Empty;

    public ParleyGanadoresViewModel(
        IPremioService premioService,
        ISessionState sesion,
        ISorteoRepository sorteoRepository,
        IResultadoLotoService resultadoLoto)
    {
        _premioService = premioService;
        _sesion = sesion;
        _sorteoRepository = sorteoRepository;
        _resultadoLoto = resultadoLoto;
        Titulo = "Parley · Ganadores";
    }

    [RelayCommand]
    private async Task AparecerAsync()
    {
        Titulo = Juega3Contexto.Nombre(Pais) + " · Ganadores";
        _estaCargando = true;

        try
        {
            await SorteosJuega3Oficiales.AsegurarAsync(_sorteoRepository).ConfigureAwait(true);
            // Read before the list is rebuilt. The handler is muted, so nothing in the rebuild
            // overwrites it.
            var seleccionGuardada = Juega3Contexto.ObtenerSeleccion(_sesion, Pais);
            Sorteos.Clear();

            List<SorteoEntity> todos;
            try
            {
                todos = await _sorteoRepository.ObtenerTodosAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // A repository failure leaves the list empty, which yields a null selection, and
                // says why.
                todos = new List<SorteoEntity>();
                Mensaje = "Error al cargar ganadores Juega3: " + ex.Message;
            }

            foreach (var sorteo in todos)
            {
                // A draw is listed only if it is available today and belongs to the route's
                // country. Anything else is skipped.
                if (SorteosOficialesService.EstaDisponibleEnFecha(sorteo, DateTime.Today)
                    && Juega3Contexto.Coincide(sorteo, Pais))
                {
                    Sorteos.Add(sorteo.ToDominio());
                }
            }

            SorteoSeleccionado = seleccionGuardada is null
                ? Sorteos.FirstOrDefault()
                : Sorteos.FirstOrDefault(s => s.Nombre == seleccionGuardada.Nombre);

            // Only when nothing was saved is the first listed draw stored as the default.
            if (seleccionGuardada is null && SorteoSeleccionado is not null)
            {
                Juega3Contexto.EstablecerSeleccion(_sesion, Pais, SorteoSeleccionado);
            }

            // Set here because the muted handler did not set it.
            SorteoActual = SorteoSeleccionado?.Nombre ?? string.Empty;
        }
        catch (Exception ex)
        {
            Mensaje = "Error al cargar ganadores Juega3: " + ex.Message;
        }
        finally
        {
            _estaCargando = false;
        }

        // Runs after the finally, so the flag is already false. Unlike the handler, this load is
        // awaited.
        if (SorteoSeleccionado is not null)
        {
            await CargarResultadoOficialAsync().ConfigureAwait(true);
        }
    }

    [RelayCommand]
    private async Task CargarResultadoOficialAsync()
    {
        if (SorteoSeleccionado is null)
        {
            Mensaje = "Debe seleccionar un sorteo Juega3.";
            return;
        }

        // Captured so it can be compared with the selection after the awaits.
        var seleccionado = SorteoSeleccionado;
        EstaOcupado = true;

        try
        {
            ResultadoLoto? resultado;
            // Tica and Honduras use the country-specific fetch; any other country uses the general
            // "juega3" source. Each branch takes the draw's HoraResultado, or resolves an hour
            // from its name when it is blank.
            if (Pais == PaisJuega3.Tica)
            {
                var horaTica = string.IsNullOrWhiteSpace(SorteoSeleccionado.HoraResultado)
                    ? ResultadoLotoService.ResolverHoraJuega3Pais(SorteoSeleccionado.Nombre, "tica")
                    : SorteoSeleccionado.HoraResultado;
                resultado = await _resultadoLoto.ObtenerJuega3PaisAsync(
                    "tica",
                    DateTime.Today,
                    horaTica).ConfigureAwait(true);
            }
            else if (Pais == PaisJuega3.Honduras)
            {
                var horaHn = string.IsNullOrWhiteSpace(SorteoSeleccionado.HoraResultado)
                    ? ResultadoLotoService.ResolverHoraJuega3Pais(SorteoSeleccionado.Nombre, "honduras")
                    : SorteoSeleccionado.HoraResultado;
                resultado = await _resultadoLoto.ObtenerJuega3PaisAsync(
                    "honduras",
                    DateTime.Today,
                    horaHn).ConfigureAwait(true);
            }
            else
            {
                var hora = string.IsNullOrWhiteSpace(SorteoSeleccionado.HoraResultado)
                    ? ResultadoLotoService.ResolverHora(SorteoSeleccionado.Nombre)
                    : SorteoSeleccionado.HoraResultado;

                resultado = await _resultadoLoto.ObtenerAsync("juega3", DateTime.Today, hora).ConfigureAwait(true);
            }
            // A newer selection has started its own load; this older answer is dropped.
            if (seleccionado != SorteoSeleccionado) return;

            if (resultado is null)
            {
                Mensaje = "El resultado oficial de Juega3 todavía no está publicado.";
                return;
            }

            // Only the first number is filled; Numero2 and Numero3 are left as they were.
            Numero1 = resultado.Resultado;
            // A NumeroSorteo of "123" adds " · sorteo #123" to the message; a blank one adds
            // nothing.
            var sorteoTexto = string.IsNullOrWhiteSpace(resultado.NumeroSorteo)
                ? string.Empty
                : $" · sorteo #{resultado.NumeroSorteo}";
            Mensaje = $"Resultado oficial cargado: {resultado.Resultado} · {resultado.Hora}{sorteoTexto}.";
        }
        catch (Exception ex)
        {
            Mensaje = "No se pudo obtener el resultado oficial: " + ex.Message;
        }
        finally
        {
            EstaOcupado = false;
        }
    }

    [RelayCommand]
    private async Task CalcularAsync()
    {
        // Checks the stored name, not SorteoSeleccionado.
        if (string.IsNullOrEmpty(SorteoActual))
        {
            Mensaje = "Debe seleccionar un sorteo.";
            return;
        }

        if (string.IsNullOrWhiteSpace(Numero1))
        {
            Mensaje = "Debe digitar el número premiado.";
            return;
        }

        EstaOcupado = true;
        try
        {
            var n1 = ParsearNumero(Numero1);
            // Rejects the -1 that marks unparsable text, and values such as "1,234", which parses
            // to 1234. The return still passes through the finally, so EstaOcupado is reset.
            if (n1 is < 0 or > 999)
            {
                Mensaje = "Digite un número de 3 dígitos (000-999).";
                return;
            }
            // The second and third numbers are always sent as zero.
            var n2 = 0;
            var n3 = 0;

            var resultado = await _premioService.CalcularPremiosParleyAsync(
                SorteoActual, n1, n2, n3, Juega3Contexto.EsTica(Pais), Juega3Contexto.EsHonduras(Pais), false).ConfigureAwait(true);

            Ganadores.Clear();
            foreach (var ganador in resultado.Ganadores)
            {
                Ganadores.Add(ganador);
            }

            PremioTotal = resultado.PremioTotal.ToString(CultureInfo.InvariantCulture);
            Mensaje = $"Cálculo completado: {Ganadores.Count} ganador(es) Juega3.";

            // Sorteos holds domain objects, so the entity is reloaded and matched by both name and
            // country before it is updated.
            var sorteos = await _sorteoRepository.ObtenerTodosAsync().ConfigureAwait(true);
            var sorteo = sorteos.FirstOrDefault(s => s.Nombre == SorteoActual && Juega3Contexto.Coincide(s, Pais));
            if (sorteo is not null)
            {
                // Today's date plus one day. The saved selection is then cleared, so the next
                // AparecerAsync picks the first listed draw.
                sorteo.CerradoHasta = DateTime.Today.AddDays(1);
                await _sorteoRepository.ActualizarAsync(sorteo).ConfigureAwait(true);
                Juega3Contexto.EstablecerSeleccion(_sesion, Pais, null);
            }
        }
        catch (Exception ex)
        {
            Mensaje = "Error al calcular ganadores Juega3: " + ex.Message;
        }
        finally
        {
            EstaOcupado = false;
        }
    }

    private static int ParsearNumero(string texto)
    {
        // NumberStyles.Any accepts signs, spaces and thousands separators, so "1,234" parses as
        // 1234. Text that cannot be parsed becomes -1, which the caller rejects.
        return int.TryParse(texto, NumberStyles.Any, CultureInfo.InvariantCulture, out var valor)
            ? valor
            : -1;
    }
}
