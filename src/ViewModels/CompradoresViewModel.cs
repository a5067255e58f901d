/*
 * Manages the valid receipts of one country's current draw. CargarAsync chooses the repository
 * query by the country taken from the route and fills Compras. Each command acts on one bound
 * receipt: share or print the ticket text that TextoTicketAsync rebuilds, prepare it for
 * repetition on its country's sale screen, or annul it. Annulling needs the online guard to pass
 * and the user to confirm. It then re-reads the stored entity, subtracts its plays from the draw's
 * accumulated lists through DescontarAsync, and marks it annulled with a timestamp.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Mappers;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Receipts (valid tickets) of the country's current draw: send, print, repeat or annul each one.
/// </summary>
public sealed partial class CompradoresViewModel : ViewModelBase
{
    /// <summary>
    /// VentaReventada may start with this header. It is stripped before the reventado plays are
    /// parsed or printed, so only the plays themselves remain.
    /// </summary>
    private const string PrefijoReventado = "--------REV-------- \n      ";

    private readonly ICompraRepository _compras;
    private readonly IAcumuladoRepository _acumulados;
    private readonly ISorteoRepository _sorteos;
    private readonly ISessionState _sesion;
    private readonly IConfiguracionService _configuracion;
    private readonly IImpresoraService _impresora;
    private readonly IRepeticionFacturaService _repeticion;
    private readonly IOnlineGuardService _onlineGuard;

    [ObservableProperty]
    private string _sorteoActual = string.Empty;

    [ObservableProperty]
    private string _mensaje = string.Empty;

    public ObservableCollection<Compra> Compras { get; } = new();

    public CompradoresViewModel(
        ICompraRepository compras,
        IAcumuladoRepository acumulados,
        ISorteoRepository sorteos,
        ISessionState sesion,
        IConfiguracionService configuracion,
        IImpresoraService impresora,
        IRepeticionFacturaService repeticion,
        IOnlineGuardService onlineGuard)
    {
        _compras = compras;
        _acumulados = acumulados;
        _sorteos = sorteos;
        _sesion = sesion;
        _configuracion = configuracion;
        _impresora = impresora;
        _repeticion = repeticion;
        _onlineGuard = onlineGuard;
        Titulo = "Compradores";
    }

    [RelayCommand]
    private async Task CargarAsync()
    {
        var pais = PaisTiempos.DesdeRuta(RutaActual);
        Titulo = "Compradores " + PaisTiempos.Nombre(pais);
        var sorteo = PaisTiempos.SorteoActual(_sesion, pais)?.Nombre;
        SorteoActual = sorteo ?? string.Empty;
        Compras.Clear();
        if (sorteo is null) return;

        // An unrecognised country falls back to every purchase of the draw.
        var compras = await (pais switch
        {
            "tica" => _compras.ObtenerTicaAsync(sorteo),
            "honduras" => _compras.ObtenerHondurasAsync(sorteo),
            "salvador" => _compras.ObtenerSalvadorAsync(sorteo),
            _ => _compras.ObtenerPorSorteoAsync(sorteo)
        }).ConfigureAwait(true);
        foreach (var compra in compras)
            Compras.Add(compra.ToDominio());
    }

    [RelayCommand]
    private async Task EnviarDigitalAsync(Compra? compra)
    {
        if (compra is null) return;
        await Share.Default.RequestAsync(new ShareTextRequest
        {
            Title = $"Factura {compra.NumFactura}",
            Text = await TextoTicketAsync(compra).ConfigureAwait(true)
        }).ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task ImprimirAsync(Compra? compra)
    {
        if (compra is null) return;
        var texto = await TextoTicketAsync(compra).ConfigureAwait(true);
        var mac = await _configuracion.ObtenerMacImpresoraAsync().ConfigureAwait(true);
        // The printer MAC is read from settings on each print, so a change of printer applies
        // without reloading. The service's boolean result chooses the message.
        Mensaje = await _impresora.ImprimirAsync(texto, mac).ConfigureAwait(true)
            ? $"Factura {compra.NumFactura} impresa."
            : "No se pudo imprimir. Revise la impresora configurada.";
    }

    [RelayCommand]
    private async Task RepetirFacturaAsync(Compra? compra)
    {
        if (compra is null) return;
        _repeticion.Preparar(compra);
        // The sale screen of the ticket's country takes the prepared receipt when it appears.
        var ruta = compra.EsTica ? "ventastica" : compra.EsHonduras ? "ventashonduras" : compra.EsSalvador ? "ventassalvador" : "ventas";
        await Shell.Current.GoToAsync("//" + ruta).ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task AnularAsync(Compra? compra)
    {
        if (compra is null) return;

        var guardia = await _onlineGuard.EnsureAuthenticatedOnlineAsync().ConfigureAwait(true);
        // A server that is ready but still reports an error message also blocks the annulment; the
        // guard's message is shown as given.
        if (!guardia.IsServerReady || !string.IsNullOrEmpty(guardia.ErrorMessage))
        {
            Mensaje = guardia.ErrorMessage;
            return;
        }

        if (!await PaisTiempos.AlertarAsync("Anular", $"¿Desea anular la factura {compra.NumFactura} por {compra.Monto}?", "Sí", "No").ConfigureAwait(true))
            return;

        // The bound receipt is a mapped copy, so the stored entity is found again by uuid, invoice
        // number, draw and country flags. Requiring it to be not yet annulled keeps a second
        // annulment from subtracting the amounts twice.
        var entidad = (await _compras.ObtenerTodasAsync().ConfigureAwait(true)).FirstOrDefault(c =>
            !c.EsAnulada && c.Uuid == compra.Uuid && c.NumFactura == compra.NumFactura && c.Sorteo == compra.Sorteo
            && c.EsTica == compra.EsTica && c.EsHonduras == compra.EsHonduras && c.EsSalvador == compra.EsSalvador);
        if (entidad is null)
        {
            Mensaje = $"La factura {compra.NumFactura} ya no está vigente.";
            return;
        }

        // The ticket's amounts leave the draw's lists, so lists and prizes no longer count it.
        await DescontarAsync(entidad, entidad.Ventas, false).ConfigureAwait(true);
        // Reventado plays are subtracted from the separate reventado list, after the header is
        // removed.
        await DescontarAsync(entidad, entidad.VentaReventada.Replace(PrefijoReventado, string.Empty), true).ConfigureAwait(true);

        entidad.EsAnulada = true;
        // The day/month/year, 24-hour format uses the invariant culture, so the stored text does
        // not depend on the device locale.
        entidad.FechaAnula = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        await _compras.ActualizarAsync(entidad).ConfigureAwait(true);

        // Removing the bound instance drops the row without reloading the list.
        Compras.Remove(compra);
        Mensaje = $"Factura {compra.NumFactura} anulada.";
    }

    /// <summary>
    /// Subtracts each parsed play of one ventas text from the accumulated list for the purchase's
    /// draw, reventado flag and country flags, then saves the whole list back.
    /// </summary>
    private async Task DescontarAsync(CompraEntity compra, string ventas, bool reventados)
    {
        var jugadas = VentaService.ParsearVentasRaw(ventas);
        // With no plays, nothing is read or written.
        if (jugadas.Count == 0) return;

        var lista = await _acumulados.ObtenerListaAsync(compra.Sorteo, reventados, compra.EsTica, compra.EsHonduras, compra.EsSalvador).ConfigureAwait(true);
        foreach (var (numero, monto) in jugadas)
        {
            // Only numbers 0 to 99 index the list; anything else is skipped. Each amount is
            // clamped at zero: with 300 accumulated on 07 and a play of 500, the entry becomes 0,
            // not -200.
            if (int.TryParse(numero, out var n) && n is >= 0 and < 100)
                lista[n].Monto = Math.Max(0m, lista[n].Monto - monto);
        }
        await _acumulados.GuardarListaAsync(compra.Sorteo, reventados, lista, compra.EsTica, compra.EsHonduras, compra.EsSalvador).ConfigureAwait(true);
    }

    private Task<string> TextoTicketAsync(Compra compra)
    {
        var reventados = compra.VentaReventada.Replace(PrefijoReventado, string.Empty).Trim();
        // A receipt with no country flag is labelled Diaria.
        var juego = compra.EsTica ? "Juega Tica" : compra.EsHonduras ? "Juega Honduras" : compra.EsSalvador ? "Juega SV" : "Diaria";
        // The reventado section is requested only when some reventado text remains after stripping
        // the header and trimming; the last argument is false for every receipt.
        return VentaService.GenerarTextoTicketGenericoAsync(_configuracion, _sorteos, compra.NumFactura, juego, compra.Sorteo,
            compra.Vendedor, compra.Cliente, compra.FechaReal, compra.Ventas, reventados, reventados.Length > 0, false);
    }
}
