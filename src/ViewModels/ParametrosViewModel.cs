/*
 * Edits the ticket, sale and printer settings through the configuration service. CargarAsync reads
 * every stored value into text or switch properties. It also lists the paired Bluetooth printers
 * and preselects the one whose MAC matches the stored one. GuardarAsync first checks the three
 * numeric fields. It writes anything only when all three pass, storing each value under its key
 * and the printer's MAC only if one is selected. Both commands report their outcome through
 * Mensaje.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Services;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Parámetros del ticket y de la venta, y la impresora Bluetooth elegida entre las emparejadas.
/// </summary>
public sealed partial class ParametrosViewModel : ViewModelBase
{
    private readonly IConfiguracionService _configuracion;
    private readonly IImpresoraService _impresora;

    [ObservableProperty] private string _encabezado = string.Empty;
    [ObservableProperty] private string _mensaje1 = string.Empty;
    [ObservableProperty] private string _mensaje2 = string.Empty;
    [ObservableProperty] private bool _imprime;
    [ObservableProperty] private string _signoMoneda = string.Empty;
    [ObservableProperty] private string _reventados = string.Empty;
    [ObservableProperty] private string _numerosPorFila = string.Empty;
    [ObservableProperty] private string _zona = string.Empty;
    [ObservableProperty] private bool _juega3Habilitado;
    [ObservableProperty] private bool _juegaFechaHabilitado;
    [ObservableProperty] private PrinterInfo? _impresoraSeleccionada;
    [ObservableProperty] private string _mensaje = string.Empty;

    public ObservableCollection<PrinterInfo> Impresoras { get; } = [];

    public ParametrosViewModel(IConfiguracionService configuracion, IImpresoraService impresora)
    {
        _configuracion = configuracion;
        _impresora = impresora;
        Titulo = "Parámetros";
    }

    [RelayCommand]
    private async Task CargarAsync()
    {
        // ConfigureAwait(true) keeps each continuation on the UI context, since every assignment
        // updates a bound property.
        Encabezado = await _configuracion.ObtenerTiemposAsync().ConfigureAwait(true);
        Mensaje1 = await _configuracion.ObtenerMensaje1Async().ConfigureAwait(true);
        Mensaje2 = await _configuracion.ObtenerMensaje2Async().ConfigureAwait(true);
        Imprime = await _configuracion.ObtenerImprimeAsync().ConfigureAwait(true);
        SignoMoneda = await _configuracion.ObtenerSignoMonedaAsync().ConfigureAwait(true);
        Reventados = await _configuracion.ObtenerMultiplicadorReventadosAsync().ConfigureAwait(true);
        // Numbers are shown as invariant text so they can be edited in a text field and checked
        // again on save.
        NumerosPorFila = (await _configuracion.ObtenerNumerosPorFilaAsync().ConfigureAwait(true)).ToString(CultureInfo.InvariantCulture);
        Zona = (await _configuracion.ObtenerZonaHorariaAsync().ConfigureAwait(true)).ToString(CultureInfo.InvariantCulture);
        Juega3Habilitado = await _configuracion.ObtenerParleyHabilitadoAsync().ConfigureAwait(true);
        JuegaFechaHabilitado = await _configuracion.ObtenerJuegaFechaHabilitadoAsync().ConfigureAwait(true);
        Mensaje = string.Empty;

        // The stored MAC is read before the device list is rebuilt, so it is ready for the match
        // below.
        var mac = await _configuracion.ObtenerMacImpresoraAsync().ConfigureAwait(true);
        Impresoras.Clear();
        // If reading the paired devices throws, the list stays empty and the error is shown.
        // Loading still finishes, and the selection becomes null.
        try
        {
            foreach (var d in await _impresora.ObtenerDispositivosVinculadosAsync().ConfigureAwait(true))
                Impresoras.Add(new PrinterInfo { Nombre = d.Nombre, Mac = d.Direccion });
        }
        catch (Exception ex)
        {
            Mensaje = $"No se pudieron leer las impresoras emparejadas: {ex.Message}";
        }
        // MACs are compared ignoring case. If the stored printer is no longer paired, nothing is
        // selected.
        ImpresoraSeleccionada = Impresoras.FirstOrDefault(i => string.Equals(i.Mac, mac, StringComparison.OrdinalIgnoreCase));
    }

    [RelayCommand]
    private async Task GuardarAsync()
    {
        // Validation stops at the first bad field and saves nothing. The parsed values are
        // discarded here, and the trimmed text is what gets stored.
        if (!decimal.TryParse(Reventados, NumberStyles.Number, CultureInfo.InvariantCulture, out _))
        {
            Mensaje = "El multiplicador de reventados debe ser un número.";
            return;
        }
        // porFila is kept and saved in invariant form; 0 or a negative number is rejected.
        if (!int.TryParse(NumerosPorFila, out var porFila) || porFila <= 0)
        {
            Mensaje = "Números por fila debe ser un entero mayor que cero.";
            return;
        }
        // The time zone must be a whole number of hours, for example "-6". The trimmed text is
        // saved.
        if (!int.TryParse(Zona, out _))
        {
            Mensaje = "La zona horaria debe ser un entero (horas).";
            return;
        }

        // Texts are trimmed before saving. The first argument is the key the value is stored
        // under.
        await _configuracion.GuardarValorAsync("Tiempos", Encabezado.Trim()).ConfigureAwait(true);
        await _configuracion.GuardarValorAsync("Mensaje1", Mensaje1.Trim()).ConfigureAwait(true);
        await _configuracion.GuardarValorAsync("Mensaje2", Mensaje2.Trim()).ConfigureAwait(true);
        // Switches are stored as bool.ToString(), that is "True" or "False".
        await _configuracion.GuardarValorAsync("swImprime", Imprime.ToString()).ConfigureAwait(true);
        await _configuracion.GuardarValorAsync("SignoMoneda", SignoMoneda.Trim()).ConfigureAwait(true);
        await _configuracion.GuardarValorAsync("Reventados", Reventados.Trim()).ConfigureAwait(true);
        await _configuracion.GuardarValorAsync("NumerosPorFila", porFila.ToString(CultureInfo.InvariantCulture)).ConfigureAwait(true);
        await _configuracion.GuardarValorAsync("Zona", Zona.Trim()).ConfigureAwait(true);
        await _configuracion.GuardarValorAsync("swParley", Juega3Habilitado.ToString()).ConfigureAwait(true);
        await _configuracion.GuardarValorAsync("swJuegaFecha", JuegaFechaHabilitado.ToString()).ConfigureAwait(true);
        // With no printer selected, the stored MAC is left as it was instead of being cleared.
        if (ImpresoraSeleccionada is not null)
            await _configuracion.EstablecerMacImpresoraAsync(ImpresoraSeleccionada.Mac).ConfigureAwait(true);
        Mensaje = "Parámetros guardados.";
    }
}
