/*
 * Runs the Juega Fecha sale screen. AparecerAsync decides whether the game is enabled, lists
 * today's open Juega Fecha draws and restores the session's chosen draw. Agregar and Quitar edit
 * the pending bets and their total. VenderAsync checks the closing time and the online state,
 * stores one purchase for all bets, then shows and prints its ticket. The chosen draw is shared
 * through the session state, and _estaCargando stops the loading step from writing it back while
 * the list is rebuilt.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Mappers;
using TiemposMaui.Services;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Juega Fecha sale: bets on a day and month ("07/Julio", as the prize calculation compares them)
/// on today's Juega Fecha draws, when Juega Fecha is on for the session and in the settings.
/// </summary>
public sealed partial class JuegaFechaViewModel : ViewModelBase
{
    private readonly ISorteoRepository _sorteoRepository;
    private readonly ICompraRepository _compras;
    private readonly IConfiguracionService _configuracion;
    private readonly ISessionState _sesion;
    private readonly IOnlineGuardService _onlineGuard;
    private readonly IImpresoraService _impresora;
    /// <summary>
    /// This flag is true only while AparecerAsync rebuilds Sorteos, so selection changes caused by
    /// loading do not overwrite the session's draw.
    /// </summary>
    private bool _estaCargando;
    /// <summary>
    /// Set by AparecerAsync; VenderAsync refuses to sell until it has run with the game enabled in
    /// both the session and the settings.
    /// </summary>
    private bool _habilitado;

    public ObservableCollection<Sorteo> Sorteos { get; } = new();
    public ObservableCollection<VentaFecha> Apuestas { get; } = new();

    /// <summary>Month names as Juega Fecha · Ganadores writes them.</summary>
    internal static readonly string[] NombresMeses =
    {
        "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio",
        "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre"
    };

    /// <summary>
    /// This is a copy of NombresMeses for the picker. Agregar takes the month number from its index
    /// here, so both lists must keep the same order.
    /// </summary>
    public List<string> Meses { get; } = new(NombresMeses);

    [ObservableProperty] private Sorteo? _sorteoSeleccionado;
    [ObservableProperty] private string _dia = string.Empty;
    [ObservableProperty] private string _mes;
    [ObservableProperty] private string _monto = string.Empty;
    [ObservableProperty] private string _cliente = string.Empty;
    [ObservableProperty] private string _totalMostrado = "0";
    [ObservableProperty] private string _textoTicket = string.Empty;
    [ObservableProperty] private string _mensaje = string.Empty;

    public JuegaFechaViewModel(ISorteoRepository sorteoRepository, ICompraRepository compras, IConfiguracionService configuracion,
        ISessionState sesion, IOnlineGuardService onlineGuard, IImpresoraService impresora)
    {
        _sorteoRepository = sorteoRepository;
        _compras = compras;
        _configuracion = configuracion;
        _sesion = sesion;
        _onlineGuard = onlineGuard;
        _impresora = impresora;
        // The picker defaults to the current month.
        _mes = Meses[DateTime.Today.Month - 1];
        Titulo = "Juega Fecha";
    }

    partial void OnSorteoSeleccionadoChanged(Sorteo? value)
    {
        // Only selections made after loading are stored in the session, and null selections are
        // ignored.
        if (!_estaCargando && value != null) _sesion.SorteoActualJuegaFecha = value;
    }

    [RelayCommand]
    private async Task AparecerAsync()
    {
        _estaCargando = true;
        try
        {
            // The settings are read only when the session already allows Juega Fecha.
            _habilitado = _sesion.JuegaFechaActivo && await _configuracion.ObtenerJuegaFechaHabilitadoAsync();
            Sorteos.Clear();
            if (!_habilitado)
            {
                Mensaje = "Juega Fecha no está habilitado.";
                return;
            }

            // Makes sure the official draws exist in the repository before they are listed.
            await SorteosOficialesService.AsegurarAsync(_sorteoRepository);
            var guardado = _sesion.SorteoActualJuegaFecha;
            foreach (var s in await _sorteoRepository.ObtenerTodosAsync())
            {
                // A draw is offered only if it is Juega Fecha, available today and still open for
                // sale.
                if (s.EsJuegaFecha && SorteosOficialesService.EstaDisponibleEnFecha(s, DateTime.Today) && SorteoCierreService.PuedeVender(s))
                    Sorteos.Add(s.ToDominio());
            }

            // The previously chosen draw is kept by name when it is still offered; otherwise the
            // first draw is taken. Assigning here leaves the session untouched because
            // _estaCargando is set, so the next line writes it explicitly.
            SorteoSeleccionado = Sorteos.FirstOrDefault(s => s.Nombre == guardado?.Nombre) ?? Sorteos.FirstOrDefault();
            if (SorteoSeleccionado != null) _sesion.SorteoActualJuegaFecha = SorteoSeleccionado;
            Mensaje = Sorteos.Count == 0 ? "No hay sorteos Juega Fecha abiertos." : string.Empty;
        }
        catch (Exception ex)
        {
            Mensaje = $"Error al cargar sorteos Juega Fecha: {ex.Message}";
        }
        finally
        {
            _estaCargando = false;
        }
    }

    [RelayCommand]
    private void Agregar()
    {
        // IndexOf gives -1 for an unknown month, so mes becomes 0 and fails the check.
        // NumberStyles.None accepts plain digits only, with no sign or decimals. For example, 31
        // with Abril fails against its 30 days.
        var mes = Meses.IndexOf(Mes) + 1;
        // A leap year, so 29 Febrero is accepted.
        if (mes == 0 || !int.TryParse(Dia.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var dia)
            || dia < 1 || dia > DateTime.DaysInMonth(2024, mes))
        {
            Mensaje = "Digite un día válido para el mes.";
            return;
        }

        // The amount check is delegated to VentaComun.TryMonto; a rejected amount leaves the typed
        // day in place.
        if (!VentaComun.TryMonto(Monto, out var monto))
        {
            Mensaje = "Digite un monto válido.";
            return;
        }

        // The day is padded to two digits, so the stored bet reads like 07/Julio, the form the
        // list groups and the prize calculation compares.
        var diaTexto = dia.ToString("00", CultureInfo.InvariantCulture);
        Apuestas.Add(new VentaFecha { Dia = diaTexto, Mes = Mes, Monto = monto, Impresion = $"{diaTexto}/{Mes}" });
        Dia = Monto = Mensaje = string.Empty;
        ActualizarTotal();
    }

    [RelayCommand]
    private void Quitar(VentaFecha? apuesta)
    {
        // The total is recomputed only when an item was actually removed.
        if (apuesta != null && Apuestas.Remove(apuesta)) ActualizarTotal();
    }

    [RelayCommand]
    private async Task VenderAsync()
    {
        // Further taps are ignored while a sale is in progress.
        if (EstaOcupado) return;
        if (!_habilitado)
        {
            Mensaje = "Juega Fecha no está habilitado.";
            return;
        }
        if (SorteoSeleccionado == null)
        {
            Mensaje = "Debe seleccionar un sorteo Juega Fecha.";
            return;
        }
        if (Apuestas.Count == 0)
        {
            Mensaje = "Agregue al menos una apuesta.";
            return;
        }

        EstaOcupado = true;
        try
        {
            var sorteo = SorteoSeleccionado.Nombre;
            var cierre = await SorteoCierreService.EvaluarAsync(_sorteoRepository, sorteo, esJuegaFecha: true);
            // A closed draw's message takes precedence, and only an open draw goes on to the
            // online check. Any non-null text cancels the sale.
            var rechazo = cierre.Cerrado ? cierre.Mensaje : await VentaComun.VerificarEnLineaAsync(_onlineGuard);
            if (rechazo != null)
            {
                Mensaje = rechazo;
                return;
            }

            // Each bet becomes amount x day/month followed by a semicolon, with invariant
            // formatting. Two bets give 500 x 07/Julio;1000 x 15/Agosto;, the text later parsed
            // back into plays.
            var ventas = string.Concat(Apuestas.Select(a => $"{a.Monto.ToString(CultureInfo.InvariantCulture)} x {a.Impresion};"));
            // The stored purchase total is the sum of the bet amounts.
            var compra = await VentaComun.GuardarCompraAsync(_compras, _sorteoRepository, _configuracion, _sesion,
                "Juega Fecha", sorteo, Cliente, ventas, Apuestas.Sum(a => a.Monto), false, true, false, false);
            TextoTicket = compra.Text;
            // Bets and client are cleared only after the purchase is stored, so an exception keeps
            // them for a retry.
            Apuestas.Clear();
            Cliente = string.Empty;
            ActualizarTotal();
            // The text returned by the print helper is appended to the confirmation.
            Mensaje = $"Venta Juega Fecha registrada. Factura {compra.NumFactura}, total {compra.Monto}."
                + await VentaComun.ImprimirAsync(_configuracion, _impresora, compra.Text);
        }
        catch (Exception ex)
        {
            Mensaje = $"Error al registrar la venta Juega Fecha: {ex.Message}";
        }
        finally
        {
            EstaOcupado = false;
        }
    }

    [RelayCommand]
    private void Limpiar()
    {
        Apuestas.Clear();
        Dia = Monto = Cliente = Mensaje = TextoTicket = string.Empty;
        ActualizarTotal();
    }

    /// <summary>
    /// The total uses the invariant culture with no fixed decimals.
    /// </summary>
    private void ActualizarTotal() =>
        TotalMostrado = Apuestas.Sum(a => a.Monto).ToString(CultureInfo.InvariantCulture);
}
