/*
 * Runs the Juega 3 sale screen for the country taken from the route. AparecerAsync checks that
 * Juega 3 is on and makes sure the official Juega 3 draws exist. It lists today's open draws for
 * the country and restores the session's selection. Agregar and Quitar edit the pending bets and
 * keep TotalMostrado in step. VenderAsync checks the draw's closing, the online guard and the
 * restrictions, in that order. It then stores the ticket through VentaComun, clears the bets and
 * prints. The last ticket text is kept so ImprimirAsync can reprint it. The _habilitado flag set
 * by AparecerAsync is what VenderAsync checks, so AparecerAsync must run before a sale.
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
/// Juega 3 sale (numbers 000-999) for the country of the route, when Juega 3 is on for the
/// session and in the settings.
/// </summary>
public sealed partial class ParleyViewModel : ViewModelBase
{
    private readonly ISorteoRepository _sorteoRepository;
    private readonly ICompraRepository _compras;
    private readonly IRestriccionRepository _restricciones;
    private readonly IConfiguracionService _configuracion;
    private readonly ISessionState _sesion;
    private readonly IOnlineGuardService _onlineGuard;
    private readonly IImpresoraService _impresora;
    /// <summary>
    /// Suppresses the selection handler while AparecerAsync fills the list. The selection is
    /// instead written once, explicitly, after loading.
    /// </summary>
    private bool _estaCargando;
    /// <summary>
    /// Cached by AparecerAsync and not read again at sale time; it stays false until AparecerAsync
    /// has run.
    /// </summary>
    private bool _habilitado;
    /// <summary>
    /// Holds only the ticket sold on this screen instance; it stays empty until the first sale.
    /// </summary>
    private string _ultimoTicket = string.Empty;

    private PaisJuega3 Pais => Juega3Contexto.DesdeRuta(RutaActual);

    public ObservableCollection<Sorteo> Sorteos { get; } = new();
    public ObservableCollection<VentaParley> Apuestas { get; } = new();

    [ObservableProperty] private Sorteo? _sorteoSeleccionado;
    [ObservableProperty] private string _totalMostrado = "0";
    [ObservableProperty] private string _numero = string.Empty;
    [ObservableProperty] private string _monto = string.Empty;
    [ObservableProperty] private string _cliente = string.Empty;
    [ObservableProperty] private string _mensaje = string.Empty;

    public ParleyViewModel(ISorteoRepository sorteoRepository, ICompraRepository compras, IRestriccionRepository restricciones,
        IConfiguracionService configuracion, ISessionState sesion, IOnlineGuardService onlineGuard, IImpresoraService impresora)
    {
        _sorteoRepository = sorteoRepository;
        _compras = compras;
        _restricciones = restricciones;
        _configuracion = configuracion;
        _sesion = sesion;
        _onlineGuard = onlineGuard;
        _impresora = impresora;
        Titulo = "Juega 3";
    }

    partial void OnSorteoSeleccionadoChanged(Sorteo? value)
    {
        // A draw the user picks becomes the session's Juega 3 selection for this country.
        if (!_estaCargando && value != null) Juega3Contexto.EstablecerSeleccion(_sesion, Pais, value);
    }

    [RelayCommand]
    private async Task AparecerAsync()
    {
        Titulo = Juega3Contexto.Nombre(Pais);
        _estaCargando = true;
        try
        {
            // Both the session flag and the stored setting must be on; otherwise the list stays
            // empty and the screen only shows the notice.
            _habilitado = _sesion.ParleyActivo && await _configuracion.ObtenerParleyHabilitadoAsync();
            Sorteos.Clear();
            if (!_habilitado)
            {
                Mensaje = "Juega 3 no está habilitado.";
                return;
            }

            await SorteosJuega3Oficiales.AsegurarAsync(_sorteoRepository);
            var guardado = Juega3Contexto.ObtenerSeleccion(_sesion, Pais);
            // A draw is offered only if it matches the country, is available today, and is still
            // before its sale closing.
            foreach (var s in await _sorteoRepository.ObtenerTodosAsync())
            {
                if (Juega3Contexto.Coincide(s, Pais)
                    && SorteosOficialesService.EstaDisponibleEnFecha(s, DateTime.Today) && SorteoCierreService.PuedeVender(s))
                    Sorteos.Add(s.ToDominio());
            }

            // The remembered draw is kept if it is still open; otherwise the first open draw is
            // chosen.
            SorteoSeleccionado = Sorteos.FirstOrDefault(s => s.Nombre == guardado?.Nombre) ?? Sorteos.FirstOrDefault();
            // The selection is saved here because the handler was muted during loading. This way a
            // fallback choice also reaches the session.
            if (SorteoSeleccionado != null) Juega3Contexto.EstablecerSeleccion(_sesion, Pais, SorteoSeleccionado);
            Mensaje = Sorteos.Count == 0 ? "No hay sorteos Juega 3 abiertos." : string.Empty;
        }
        catch (Exception ex)
        {
            Mensaje = $"Error al cargar sorteos Juega 3: {ex.Message}";
        }
        finally
        {
            _estaCargando = false;
        }
    }

    [RelayCommand]
    private void Agregar()
    {
        var texto = Numero.Trim();
        // Exactly three characters and NumberStyles.None, so only digits pass: "007" gives 7,
        // while "7", "-07" or " 07" are rejected.
        if (texto.Length != 3 || !int.TryParse(texto, NumberStyles.None, CultureInfo.InvariantCulture, out var numero))
        {
            Mensaje = "Digite un número de 3 dígitos (000-999).";
            return;
        }

        if (!VentaComun.TryMonto(Monto, out var monto))
        {
            Mensaje = "Digite un monto válido.";
            return;
        }

        // Impresion keeps the zero-padded text, for example 7 becomes "007".
        Apuestas.Add(new VentaParley { Numero = numero, Monto = monto, Impresion = $"{numero:000}" });
        // The inputs and the message are cleared only after a bet is accepted; on rejection the
        // typed text stays for correction.
        Numero = Monto = Mensaje = string.Empty;
        ActualizarTotal();
    }

    [RelayCommand]
    private void Quitar(VentaParley? apuesta)
    {
        // Remove returns false for a bet not in the list, so the total is recomputed only when
        // something changed.
        if (apuesta != null && Apuestas.Remove(apuesta)) ActualizarTotal();
    }

    /// <summary>
    /// Checks the draw's closing, the online guard and the restrictions (against the bets already
    /// sold on the draw), then saves the ticket and prints it when printing is on.
    /// </summary>
    [RelayCommand]
    private async Task VenderAsync()
    {
        // The preconditions are checked before EstaOcupado is set, so a rejected tap never leaves
        // the screen busy.
        if (EstaOcupado) return;
        if (!_habilitado)
        {
            Mensaje = "Juega 3 no está habilitado.";
            return;
        }
        if (SorteoSeleccionado == null)
        {
            Mensaje = "Debe seleccionar un sorteo Juega 3.";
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
            bool esTica = Juega3Contexto.EsTica(Pais), esHonduras = Juega3Contexto.EsHonduras(Pais);
            var cierre = await SorteoCierreService.EvaluarAsync(_sorteoRepository, sorteo, esJuega3: true, esTica: esTica, esHonduras: esHonduras);
            // A closed draw gives its own message, and the online guard is consulted only for an
            // open draw. A null rejection means the sale may go on.
            var rechazo = cierre.Cerrado ? cierre.Mensaje : await VentaComun.VerificarEnLineaAsync(_onlineGuard);
            if (rechazo == null)
            {
                var pais = esTica ? "Costa Rica" : esHonduras ? "Honduras" : "Nicaragua";
                // Restrictions are looked up by country name, game, draw and the draw's result
                // time.
                var aplicables = await _restricciones.ObtenerAplicablesAsync(pais, "Juega 3", sorteo, SorteoSeleccionado.HoraResultado);
                // Bets already sold on this draw are included, so a limit counts past sales
                // together with the new ones.
                var anteriores = (await _compras.ObtenerParleyAsync(sorteo, esTica, esHonduras, false))
                    .SelectMany(c => RestriccionVentaHelper.ParseMontoPorNumero(c.Ventas));
                // New numbers are padded to three digits, for example 7 becomes "007", to match
                // the format of the bets already sold.
                rechazo = RestriccionVentaHelper.Validar(aplicables,
                    Apuestas.Select(a => new RestriccionVentaHelper.Apuesta(a.Numero.ToString("000"), a.Monto)), anteriores);
            }
            if (rechazo != null)
            {
                Mensaje = rechazo;
                return;
            }

            // Each bet becomes "amount x number;" with an invariant amount. Example: 500 on 7 and
            // 250 on 123 give "500 x 007;250 x 123;".
            var ventas = string.Concat(Apuestas.Select(a => $"{a.Monto.ToString(CultureInfo.InvariantCulture)} x {a.Numero:000};"));
            var compra = await VentaComun.GuardarCompraAsync(_compras, _sorteoRepository, _configuracion, _sesion,
                Juega3Contexto.Nombre(Pais), sorteo, Cliente, ventas, Apuestas.Sum(a => a.Monto), true, false, esTica, esHonduras);
            // The stored ticket text is kept before the bets are cleared, so it can be reprinted
            // later.
            _ultimoTicket = compra.Text;
            Apuestas.Clear();
            Cliente = string.Empty;
            ActualizarTotal();
            // The text returned by printing is appended directly to the sale message.
            Mensaje = $"Venta Juega 3 registrada. Factura {compra.NumFactura}, total {compra.Monto}."
                + await VentaComun.ImprimirAsync(_configuracion, _impresora, compra.Text);
        }
        catch (Exception ex)
        {
            Mensaje = $"Error al registrar la venta Juega 3: {ex.Message}";
        }
        finally
        {
            EstaOcupado = false;
        }
    }

    /// <summary>Reprints the last ticket sold on this screen.</summary>
    [RelayCommand]
    private async Task ImprimirAsync()
    {
        // Passes forzar: true, unlike the sale. The returned text is trimmed because nothing is
        // put in front of it here.
        Mensaje = string.IsNullOrEmpty(_ultimoTicket)
            ? "No hay ticket para imprimir."
            : (await VentaComun.ImprimirAsync(_configuracion, _impresora, _ultimoTicket, forzar: true)).Trim();
    }

    [RelayCommand]
    private void Cerrar()
    {
        Apuestas.Clear();
        // Only the pending bets and inputs are cleared; the selected draw and the last ticket
        // stay.
        Numero = Monto = Cliente = Mensaje = string.Empty;
        ActualizarTotal();
    }

    /// <summary>
    /// Example: bets of 500 and 250.5 show "750.5".
    /// </summary>
    private void ActualizarTotal() =>
        TotalMostrado = Apuestas.Sum(a => a.Monto).ToString(CultureInfo.InvariantCulture);
}
