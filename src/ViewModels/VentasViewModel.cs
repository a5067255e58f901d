/*
 * Builds a ticket of 00-99 numbers for the route's country and registers it. AparecerAsync fills
 * the picker with today's sellable draws, restores the session's current draw and may preload
 * lines from a pending repeat. Agregar and Quitar edit the lines and keep Total in step.
 * VenderAsync checks the online guard, registers through IVentaService, asks the user when
 * confirmation is required, then empties the ticket and prints. The selected draw is mirrored into
 * the session slot for the country.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Mappers;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Sale of numbers 00-99 for the country of the route (tica, honduras, salvador; else Nicaragua):
/// lines of number, amount and reventado, then Vender through IVentaService.
/// </summary>
public partial class VentasViewModel : ViewModelBase
{
    private readonly IVentaService _ventaService;
    private readonly ISorteoRepository _sorteoRepository;
    private readonly IConfiguracionService _configuracion;
    private readonly ISessionState _sesion;
    private readonly IOnlineGuardService _onlineGuard;
    private readonly IImpresoraService _impresora;
    private readonly IRepeticionFacturaService _repeticion;
    /// <summary>
    /// True while AparecerAsync rebuilds Sorteos, so selection changes caused by clearing and
    /// refilling the list do not overwrite the session's saved draw.
    /// </summary>
    private bool _estaCargando;

    public ObservableCollection<Sorteo> Sorteos { get; } = new();
    public ObservableCollection<Venta> Lineas { get; } = new();

    [ObservableProperty] private Sorteo? _sorteoSeleccionado;
    [ObservableProperty] private string _numero = string.Empty;
    [ObservableProperty] private string _monto = string.Empty;
    [ObservableProperty] private bool _esReventado;
    [ObservableProperty] private string _montoReventado = string.Empty;
    [ObservableProperty] private string _cliente = string.Empty;
    /// <summary>
    /// Holds the invariant-culture text of the sum of all amounts and reventado amounts;
    /// ActualizarTotal keeps it current.
    /// </summary>
    [ObservableProperty] private string _total = "0";
    [ObservableProperty] private string _textoTicket = string.Empty;
    [ObservableProperty] private string _mensaje = string.Empty;

    public VentasViewModel(IVentaService ventaService, ISorteoRepository sorteoRepository, IConfiguracionService configuracion,
        ISessionState sesion, IOnlineGuardService onlineGuard, IImpresoraService impresora, IRepeticionFacturaService repeticion)
    {
        _ventaService = ventaService;
        _sorteoRepository = sorteoRepository;
        _configuracion = configuracion;
        _sesion = sesion;
        _onlineGuard = onlineGuard;
        _impresora = impresora;
        _repeticion = repeticion;
        Titulo = "Ventas";
    }

    private string Pais => PaisTiempos.DesdeRuta(RutaActual);
    private bool EsTica => Pais == "tica";
    private bool EsHonduras => Pais == "honduras";
    private bool EsSalvador => Pais == "salvador";

    /// <summary>The session keeps one current draw per country.</summary>
    private Sorteo? SorteoDeSesion
    {
        get => PaisTiempos.SorteoActual(_sesion, Pais);
        set
        {
            // The setter writes one of four session slots chosen by the route; any route other
            // than tica, honduras or salvador writes SorteoActual.
            if (EsTica) _sesion.SorteoActualTica = value;
            else if (EsHonduras) _sesion.SorteoActualHonduras = value;
            else if (EsSalvador) _sesion.SorteoActualSalvador = value;
            else _sesion.SorteoActual = value;
        }
    }

    partial void OnSorteoSeleccionadoChanged(Sorteo? value)
    {
        // A null selection is ignored, so an empty picker never erases the session's choice.
        if (!_estaCargando && value != null) SorteoDeSesion = value;
    }

    /// <summary>
    /// Lists today's open draws of the country, keeps the session's choice when it is still open,
    /// and fills the lines from a repeat prepared by Compradores.
    /// </summary>
    [RelayCommand]
    private async Task AparecerAsync()
    {
        Titulo = EsTica ? "Ventas Tica 🇨🇷" : EsHonduras ? "Ventas Honduras 🇭🇳" : EsSalvador ? "Ventas Salvador 🇸🇻" : "Ventas";
        // The repeat is taken before loading and applied after the try block, so it is used on
        // this appearance even if the draw list fails to load.
        var repetida = _repeticion.Consumir();
        _estaCargando = true;
        try
        {
            await SorteosOficialesService.AsegurarAsync(_sorteoRepository);
            // The saved draw is read before the list is cleared; _estaCargando keeps it unchanged
            // while the list is rebuilt.
            var guardado = SorteoDeSesion;
            Sorteos.Clear();
            foreach (var s in await _sorteoRepository.ObtenerTodosAsync())
            {
                // The country rule matches the draws screen, with two more gates: the draw must be
                // available today according to SorteosOficialesService and still open for sale
                // according to SorteoCierreService.
                if (!s.EsJuega3 && !s.EsJuegaFecha && s.EsTica == EsTica && s.EsHonduras == EsHonduras && s.EsSalvador == EsSalvador
                    && SorteosOficialesService.EstaDisponibleEnFecha(s, DateTime.Today) && SorteoCierreService.PuedeVender(s))
                    Sorteos.Add(s.ToDominio());
            }

            // A repeat's draw wins over the session's. If neither name is in the list the first
            // open draw is picked, and with no open draws the selection is null.
            var preferido = repetida?.Sorteo ?? guardado?.Nombre;
            SorteoSeleccionado = Sorteos.FirstOrDefault(s => s.Nombre == preferido) ?? Sorteos.FirstOrDefault();
            // This write is explicit because _estaCargando suppresses the change handler during
            // the load.
            if (SorteoSeleccionado != null) SorteoDeSesion = SorteoSeleccionado;
            Mensaje = Sorteos.Count == 0 ? "No hay sorteos abiertos para vender." : string.Empty;
        }
        catch (Exception ex)
        {
            Mensaje = $"Error al cargar sorteos: {ex.Message}";
        }
        finally
        {
            // The flag is reset in finally so that a failed load does not leave the selection
            // handler disabled.
            _estaCargando = false;
        }

        if (repetida != null) Repetir(repetida);
    }

    private void Repetir(Compra compra)
    {
        // Amount lines come from the raw ventas text; entries whose number does not parse as an
        // integer are dropped.
        var lineas = new List<Venta>();
        foreach (var (numero, monto) in VentaService.ParsearVentasRaw(compra.Ventas))
        {
            if (int.TryParse(numero, out var n)) lineas.Add(new Venta { Numero = n, Monto = monto });
        }

        // The reventado text lists only the numbers that had one; each goes to the first line of
        // that number still without it.
        var reventados = compra.VentaReventada.Replace("--------REV-------- \n      ", string.Empty).Trim();
        // With the header removed, the text parses like the ventas text. An entry whose number
        // matches no line still lacking a reventado is dropped; for example, two lines for 7 and
        // one entry for 7 mark only the first line.
        foreach (var (numero, monto) in VentaService.ParsearVentasRaw(reventados))
        {
            var linea = int.TryParse(numero, out var n) ? lineas.FirstOrDefault(l => l.Numero == n && l.Reventado == 0) : null;
            if (linea != null) linea.Reventado = monto;
        }

        // Current lines are replaced, not merged; Cliente is taken from the repeated purchase.
        Lineas.Clear();
        foreach (var linea in lineas) Lineas.Add(linea);
        Cliente = compra.Cliente;
        ActualizarTotal();
        Mensaje = $"Repitiendo factura {compra.NumFactura}.";
    }

    [RelayCommand]
    private void Agregar()
    {
        var texto = Numero.Trim();
        // Only one or two digits are accepted, with NumberStyles.None, so signs, spaces and "100"
        // are rejected; "7" and "07" both give 7.
        if (texto.Length is < 1 or > 2 || !int.TryParse(texto, NumberStyles.None, CultureInfo.InvariantCulture, out var numero))
        {
            Mensaje = "Digite un número de 00 a 99.";
            return;
        }

        if (!VentaComun.TryMonto(Monto, out var monto))
        {
            Mensaje = "Digite un monto válido.";
            return;
        }

        decimal reventado = 0;
        // The reventado amount is read only when the box is checked; otherwise the line carries 0.
        if (EsReventado && !VentaComun.TryMonto(MontoReventado, out reventado))
        {
            Mensaje = "Digite el monto reventado.";
            return;
        }

        Lineas.Add(new Venta { Numero = numero, Monto = monto, Reventado = reventado });
        // The number and amounts are cleared for the next entry, while EsReventado stays as the
        // user left it.
        Numero = Monto = MontoReventado = string.Empty;
        Mensaje = string.Empty;
        ActualizarTotal();
    }

    [RelayCommand]
    private void Quitar(Venta? linea)
    {
        // The total is updated only if the line was actually removed from the list.
        if (linea != null && Lineas.Remove(linea)) ActualizarTotal();
    }

    /// <summary>
    /// Online guard first; then the sale. A sale over a limit is registered only after the user
    /// agrees; a refused one leaves the lines for correction.
    /// </summary>
    [RelayCommand]
    private async Task VenderAsync()
    {
        // EstaOcupado blocks a second tap while a sale is running; it is set only after the quick
        // checks pass.
        if (EstaOcupado) return;
        if (SorteoSeleccionado == null)
        {
            Mensaje = "Debe seleccionar un sorteo.";
            return;
        }
        if (Lineas.Count == 0)
        {
            Mensaje = "Agregue al menos un número.";
            return;
        }

        EstaOcupado = true;
        try
        {
            // A non-null string from the guard is the reason to block: it is shown as is and
            // nothing is sent.
            var bloqueo = await VentaComun.VerificarEnLineaAsync(_onlineGuard);
            if (bloqueo != null)
            {
                Mensaje = bloqueo;
                return;
            }

            // The service receives a copy of the lines, so later edits to Lineas do not affect the
            // call.
            var ventas = Lineas.ToList();
            // The ticket counts as reventado if any line has a positive reventado amount.
            var esReventado = ventas.Any(v => v.Reventado > 0);
            // The first call passes false for the confirmation flag; RequiereConfirmacion then
            // hands the service's message to the user to decide.
            var resultado = await _ventaService.RegistrarVentaAsync(SorteoSeleccionado.Nombre, ventas, Cliente, esReventado, false, EsTica, EsHonduras, EsSalvador);
            if (resultado.Estado == EstadoVenta.RequiereConfirmacion)
            {
                if (!await VentaComun.ConfirmarAsync("Restricción", resultado.Mensaje))
                {
                    Mensaje = "Venta no realizada.";
                    return;
                }
                // After the user agrees, the same draw and lines are sent again with the flag set
                // to true, and the new result goes through the checks below.
                resultado = await _ventaService.RegistrarVentaAsync(SorteoSeleccionado.Nombre, ventas, Cliente, esReventado, true, EsTica, EsHonduras, EsSalvador);
            }

            // On failure or a missing Compra, the lines stay on screen with the service's message.
            if (!resultado.EsExitosa || resultado.Compra == null)
            {
                Mensaje = resultado.Mensaje;
                return;
            }

            var compra = resultado.Compra;
            // On success the ticket text is kept for display and the form is emptied, but the
            // selected draw stays.
            TextoTicket = compra.Text;
            Lineas.Clear();
            Cliente = string.Empty;
            ActualizarTotal();
            // The text returned by the printing helper is appended to the success message.
            Mensaje = $"Venta registrada. Factura {compra.NumFactura}, total {compra.Monto}."
                + await VentaComun.ImprimirAsync(_configuracion, _impresora, compra.Text);
        }
        catch (Exception ex)
        {
            Mensaje = $"Error al registrar la venta: {ex.Message}";
        }
        finally
        {
            // Released in finally, so both errors and early returns inside the try re-enable
            // selling.
            EstaOcupado = false;
        }
    }

    /// <summary>
    /// Total is the amount plus the reventado amount over all lines; for example, 500 with 100
    /// reventado plus 250 gives "850".
    /// </summary>
    private void ActualizarTotal() =>
        Total = Lineas.Sum(l => l.Monto + l.Reventado).ToString(CultureInfo.InvariantCulture);
}
