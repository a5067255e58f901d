/*
 * Drives a prize-number screen: when it appears, it loads the draws available today for the
 * country taken from the current route and restores that country's remembered draw from the shared
 * session. It then tries to fill the winning number from the official LOTO result. Calculating
 * sends the typed number to the prize service, shows the winners and totals, closes the draw until
 * tomorrow and clears the session's remembered draw. Country detection repeats the same substring
 * test on the route in several methods, and each method maps the result to one of four session
 * slots.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Mappers;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;

namespace TiemposMaui.ViewModels;

/// <summary>
/// ViewModel de la pantalla NumeroPremiadoPage.
/// Calcula premios y muestra la lista de ganadores con totales.
/// </summary>
public sealed partial class NumeroPremiadoViewModel : ViewModelBase
{
    private readonly IPremioService _premioService;
    private readonly ISessionState _sesion;

    [ObservableProperty]
    private string _numero1 = string.Empty;
    [ObservableProperty]
    private string _numero2 = string.Empty;
    [ObservableProperty]
    private string _numero3 = string.Empty;
    [ObservableProperty]
    private bool _incluirReventados;

    private readonly ISorteoRepository _sorteoRepository;
    [ObservableProperty]
    private Sorteo? _sorteoSeleccionado;
    /// <summary>
    /// True while AparecerAsync rebuilds the list and sets the selection, so
    /// OnSorteoSeleccionadoChanged neither writes the session nor starts a result load during that
    /// time; AparecerAsync loads the result itself afterwards.
    /// </summary>
    private bool _estaCargando;

    /// <summary>
    /// Replaced wholesale on each successful calculation, so it holds the winners of the last
    /// calculation only.
    /// </summary>
    public ObservableCollection<Compra> Ganadores { get; } = [];
    public ObservableCollection<Sorteo> Sorteos { get; } = [];

    [ObservableProperty]
    private string _sorteoActual = string.Empty;
    [ObservableProperty]
    private string _premioTotal = string.Empty;
    [ObservableProperty]
    private string _totalLista = string.Empty;
    [ObservableProperty]
    private string _comision = string.Empty;
    [ObservableProperty]
    private string _mensaje = string.Empty;

    private readonly IResultadoLotoService _resultadoLoto;

    public NumeroPremiadoViewModel(IPremioService premioService, ISessionState sesion,
                                   ISorteoRepository sorteoRepository, IResultadoLotoService resultadoLoto)
    {
        _premioService = premioService;
        _sesion = sesion;
        _sorteoRepository = sorteoRepository;
        _resultadoLoto = resultadoLoto;
        Titulo = "Número premiado";
    }

    /// <summary>
    /// Runs for every assignment that changes SorteoSeleccionado, including the one made inside
    /// AparecerAsync, which is why it exits early while _estaCargando is set.
    /// </summary>
    partial void OnSorteoSeleccionadoChanged(Sorteo? value)
    {
        if (_estaCargando) return;

        // RutaActual wins when set; otherwise the Shell location is used, and "" if that is
        // unavailable, which falls through to "normal".
        var ruta = string.IsNullOrEmpty(RutaActual)
            ? Shell.Current?.CurrentState?.Location?.ToString() ?? ""
            : RutaActual;
        // Substring tests in order tica, honduras, salvador; for example a route containing
        // "honduras" gives "honduras", and a route with none of the three gives "normal".
        var pais = ruta.Contains("tica")
            ? "tica"
            : ruta.Contains("honduras")
                ? "honduras"
                : ruta.Contains("salvador") ? "salvador" : "normal";

        // Each country keeps its own slot in the session, so picking a draw on one country's
        // screen does not change another's.
        if (pais == "tica") _sesion.SorteoActualTica = value;
        else if (pais == "honduras") _sesion.SorteoActualHonduras = value;
        else if (pais == "salvador") _sesion.SorteoActualSalvador = value;
        else _sesion.SorteoActual = value;

        SorteoActual = value?.Nombre ?? string.Empty;
        // Not awaited; failures inside its try only surface through Mensaje.
        if (value != null)
            _ = CargarResultadoOficialAsync();
    }

    [RelayCommand]
    private async Task AparecerAsync()
    {
        // Set before Sorteos.Clear and the selection assignment, both of which could otherwise
        // trigger the change handler.
        _estaCargando = true;
        try
        {
            // Cargar sorteos del país en curso, omitiendo sorteos especiales (JUEGA 3, Juega Fecha).
            await SorteosOficialesService.AsegurarAsync(_sorteoRepository).ConfigureAwait(true);
            var ruta = string.IsNullOrEmpty(RutaActual)
                ? Shell.Current?.CurrentState?.Location?.ToString() ?? ""
                : RutaActual;
            var pais = ruta.Contains("tica")
                ? "tica"
                : ruta.Contains("honduras")
                    ? "honduras"
                    : ruta.Contains("salvador") ? "salvador" : "normal";
            Titulo = pais == "tica"
                ? "Número premiado Tica 🇨🇷"
                : pais == "honduras"
                    ? "Número premiado Honduras 🇭🇳"
                    : pais == "salvador" ? "Número premiado Salvador 🇸🇻" : "Número premiado";
            // Read before the list is rebuilt so the remembered draw can be matched again
            // afterwards.
            var sorteoActualPais = pais == "tica"
                ? _sesion.SorteoActualTica
                : pais == "honduras"
                    ? _sesion.SorteoActualHonduras
                    : pais == "salvador" ? _sesion.SorteoActualSalvador : _sesion.SorteoActual;
            Sorteos.Clear();
            List<Data.Entities.SorteoEntity> todosSorteos;
            try
            {
                // A repository failure leaves an empty list and a message but does not stop the
                // method; the selection then becomes null.
                todosSorteos = await _sorteoRepository.ObtenerTodosAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                todosSorteos = [];
                Mensaje = $"Error al cargar número premiado: {ex.Message}";
            }

            foreach (var s in todosSorteos)
            {
                // Only draws available today and not special (Juega3 or Juega Fecha) pass; the
                // country checks then keep draws flagged for the page's country, and on the
                // "normal" page drop any draw flagged for Tica, Honduras or Salvador.
                if (!SorteosOficialesService.EstaDisponibleEnFecha(s, DateTime.Today)) continue;
                if (s.EsJuega3 || s.EsJuegaFecha) continue;

                if (pais == "tica" && !s.EsTica) continue;
                if (pais == "honduras" && !s.EsHonduras) continue;
                if (pais == "salvador" && !s.EsSalvador) continue;
                if (pais == "normal" && (s.EsTica || s.EsHonduras || s.EsSalvador)) continue;

                Sorteos.Add(s.ToDominio());
            }
            SorteoSeleccionado = sorteoActualPais != null
                ? Sorteos.FirstOrDefault(s => s.Nombre == sorteoActualPais.Nombre)
                : Sorteos.FirstOrDefault();

            // Only when nothing was remembered is the first listed draw stored as the country's
            // default, so later visits reuse it.
            if (sorteoActualPais == null && SorteoSeleccionado != null)
            {
                if (pais == "tica") _sesion.SorteoActualTica = SorteoSeleccionado;
                else if (pais == "honduras") _sesion.SorteoActualHonduras = SorteoSeleccionado;
                else if (pais == "salvador") _sesion.SorteoActualSalvador = SorteoSeleccionado;
                else _sesion.SorteoActual = SorteoSeleccionado;
            }
            SorteoActual = SorteoSeleccionado?.Nombre ?? string.Empty;
        }
        catch (Exception ex)
        {
            Mensaje = $"Error al cargar número premiado: {ex.Message}";
        }
        finally
        {
            // Cleared in finally so a failed load does not leave the change handler disabled.
            _estaCargando = false;
        }

        // Copied from the session each time the screen appears, overwriting any earlier toggle on
        // this screen.
        IncluirReventados = _sesion.ReventadosActivo;

        // El resultado oficial se carga automáticamente al entrar a la pantalla,
        // según el sorteo seleccionado. Si falla o todavía no está
        // publicado, el usuario puede reintentar con el botón "Resultado oficial".
        if (SorteoSeleccionado != null)
            await CargarResultadoOficialAsync().ConfigureAwait(true);
    }

    /// <summary>Consume el resultado oficial publicado por LOTO para la fecha y sorteo seleccionados.</summary>
    [RelayCommand]
    private async Task CargarResultadoOficialAsync()
    {
        // Also reached through the command binding, so it checks the selection itself rather than
        // relying on callers.
        if (SorteoSeleccionado == null)
        {
            Mensaje = "Debe seleccionar un sorteo.";
            return;
        }

        // Snapshot compared after the await to tell whether the user picked another draw
        // meanwhile.
        var seleccionado = SorteoSeleccionado;
        EstaOcupado = true;
        try
        {
            var ruta = string.IsNullOrEmpty(RutaActual)
                ? Shell.Current?.CurrentState?.Location?.ToString() ?? ""
                : RutaActual;
            var pais = ruta.Contains("tica")
                ? "tica"
                : ruta.Contains("honduras")
                    ? "honduras"
                    : ruta.Contains("salvador") ? "salvador" : "normal";

            // HoraResultado proviene del catálogo; si no está, la resuelve el servicio.
            var hora = !string.IsNullOrWhiteSpace(SorteoSeleccionado.HoraResultado)
                ? SorteoSeleccionado.HoraResultado
                : pais == "normal"
                    ? ResultadoLotoService.ResolverHora(SorteoSeleccionado.Nombre)
                    : ResultadoLotoService.ResolverHoraJuega3Pais(SorteoSeleccionado.Nombre, pais);
            // Draws without a code fall back to "diaria".
            var codigoApi = string.IsNullOrWhiteSpace(SorteoSeleccionado.CodigoApi)
                ? "diaria"
                : SorteoSeleccionado.CodigoApi;

            // "normal" uses the plain lookup; the other countries pass the country key to the
            // per-country lookup, both for today's date.
            var resultado = pais == "normal"
                ? await _resultadoLoto.ObtenerAsync(codigoApi, DateTime.Today, hora).ConfigureAwait(true)
                : await _resultadoLoto.ObtenerPaisAsync(pais, codigoApi, DateTime.Today, hora).ConfigureAwait(true);
            // A newer selection has started its own load; this older answer is dropped.
            if (seleccionado != SorteoSeleccionado) return;
            if (resultado is null)
            {
                // A null answer means no published result; the hour "18:00" gets its own message,
                // any other hour the generic one.
                Mensaje = hora == "18:00"
                    ? "LOTO no publica actualmente un sorteo de Diaria a las 18:00."
                    : "El resultado oficial de este sorteo todavía no está publicado.";
                return;
            }

            // Only the first number box is filled; Numero2 and Numero3 keep whatever they held.
            Numero1 = resultado.Resultado;
            // For example NumeroSorteo "1234" gives " · sorteo #1234"; blank gives no suffix.
            var sufijo = string.IsNullOrWhiteSpace(resultado.NumeroSorteo)
                ? string.Empty
                : $" · sorteo #{resultado.NumeroSorteo}";
            Mensaje = $"Resultado oficial cargado: {resultado.Resultado} · {resultado.Hora}{sufijo}.";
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

    /// <summary>
    /// Case-insensitive, unlike the other route checks; true for any route without "tica" or
    /// "honduras", so a Salvador route also returns true.
    /// </summary>
    private bool EsPantallaNicaragua()
    {
        var ruta = string.IsNullOrEmpty(RutaActual)
            ? Shell.Current?.CurrentState?.Location?.ToString() ?? string.Empty
            : RutaActual;
        return !ruta.Contains("tica", StringComparison.OrdinalIgnoreCase)
            && !ruta.Contains("honduras", StringComparison.OrdinalIgnoreCase);
    }

    [RelayCommand]
    private async Task CalcularAsync()
    {
        // SorteoActual holds the draw's name and is the key used for the repository lookups and
        // the prize service below.
        if (string.IsNullOrEmpty(SorteoActual))
        {
            Mensaje = "Debe seleccionar un sorteo.";
            return;
        }

        // Bloquear el cálculo manual para sorteos especiales (JUEGA 3, Juega Fecha): sus
        // ganadores los determina su propia pantalla de cálculo.
        var sorteoSel = await _sorteoRepository.ObtenerPorNombreAsync(SorteoActual).ConfigureAwait(true);
        // If no draw matches the name, the lookup returns null and the calculation continues.
        if (sorteoSel != null && sorteoSel.EsJuega3)
        {
            Mensaje = "Este sorteo es de Juega3; use la pantalla de Ganadores Juega3.";
            return;
        }
        if (sorteoSel != null && sorteoSel.EsJuegaFecha)
        {
            Mensaje = "Este sorteo es de Juega Fecha; use la pantalla de Ganadores Juega Fecha.";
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
            // Accepts text such as " 07 " as 7; unparsable text becomes -1, which the range check
            // rejects with the values above 99, for example "150". The return still runs the
            // finally block, so EstaOcupado is reset.
            var premio = ParsearNumero(Numero1);
            if (premio is < 0 or > 99)
            {
                Mensaje = "Digite un número de 00 a 99.";
                return;
            }
            // Zero is passed for both the consecutive and reventado arguments; only the typed
            // number drives the calculation.
            var consecutivo = 0;
            var reventado = 0;
            var resultado = await _premioService.CalcularPremiosAsync(
                SorteoActual, premio, consecutivo, reventado, IncluirReventados).ConfigureAwait(true);

            Ganadores.Clear();
            foreach (var g in resultado.Ganadores)
                Ganadores.Add(g);

            // Invariant culture keeps '.' as the decimal separator whatever the device language.
            PremioTotal  = resultado.PremioTotal.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // For example TotalLista 5000 with TotalReventado 200 shows "5000 + 200"; with 0 it
            // shows "5000".
            TotalLista   = resultado.TotalLista.ToString(System.Globalization.CultureInfo.InvariantCulture)
                         + (resultado.TotalReventado > 0 ? $" + {resultado.TotalReventado}" : string.Empty);
            Comision     = resultado.Comision.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Mensaje      = $"Cálculo completado: {Ganadores.Count} ganador(es).";
            
            // Cerrar el sorteo para este día para evitar cálculos duplicados
            var sorteo = await _sorteoRepository.ObtenerPorNombreAsync(SorteoActual).ConfigureAwait(true);
            if (sorteo != null)
            {
                sorteo.CerradoHasta = DateTime.Today.AddDays(1);
                await _sorteoRepository.ActualizarAsync(sorteo).ConfigureAwait(true);
                var ruta = string.IsNullOrEmpty(RutaActual)
                    ? Shell.Current?.CurrentState?.Location?.ToString() ?? ""
                    : RutaActual;
                var pais = ruta.Contains("tica")
                    ? "tica"
                    : ruta.Contains("honduras")
                        ? "honduras"
                        : ruta.Contains("salvador") ? "salvador" : "normal";
                
                // Clearing the slot makes the next visit fall back to the first available draw
                // instead of restoring this one.
                if (pais == "tica") _sesion.SorteoActualTica = null;
                else if (pais == "honduras") _sesion.SorteoActualHonduras = null;
                else if (pais == "salvador") _sesion.SorteoActualSalvador = null;
                else _sesion.SorteoActual = null;
            }
        }
        catch (Exception ex)
        {
            // If this runs after Ganadores was refilled, the new winners and totals stay on screen
            // next to the error.
            Mensaje = $"Error al calcular premios: {ex.Message}";
        }
        finally
        {
            EstaOcupado = false;
        }
    }

    // Devuelve -1 si el texto no es un entero válido
    private static int ParsearNumero(string texto) =>
        int.TryParse(texto, System.Globalization.NumberStyles.Any,
                     System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : -1;
}
