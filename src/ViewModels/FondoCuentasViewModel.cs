/*
 * Keeps the seller's fund balance and a ledger of cash movements. CargarAsync shows the balance
 * with the currency sign and lists the movements newest first. Deposits and withdrawals share
 * AgregarMovimientoAsync, which validates the amount, appends a ledger text entry, writes the new
 * balance to settings and reloads.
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
/// Fondo de cuentas: el acumulado del vendedor y sus movimientos de caja. Un depósito suma al
/// acumulado y un retiro resta.
/// </summary>
public sealed partial class FondoCuentasViewModel : ViewModelBase
{
    private readonly IConfiguracionService _configuracion;
    private readonly IMovimientoFondoRepository _movimientos;

    [ObservableProperty] private string _acumulado = string.Empty;
    [ObservableProperty] private string _monto = string.Empty;
    [ObservableProperty] private string _concepto = string.Empty;
    [ObservableProperty] private string _mensaje = string.Empty;

    /// <summary>Los más recientes primero.</summary>
    public ObservableCollection<MovimientoFondo> Movimientos { get; } = [];

    public FondoCuentasViewModel(IConfiguracionService configuracion, IMovimientoFondoRepository movimientos)
    {
        _configuracion = configuracion;
        _movimientos = movimientos;
        Titulo = "Fondo de cuentas";
    }

    [RelayCommand]
    private async Task CargarAsync()
    {
        var signo = await _configuracion.ObtenerSignoMonedaAsync().ConfigureAwait(true);
        var acumulado = await _configuracion.ObtenerAcumuladoFondoAsync().ConfigureAwait(true);
        var movimientos = await _movimientos.ObtenerTodosAsync().ConfigureAwait(true);
        // The balance is formatted with thousands separators and two decimals, e.g. 1234.5 shows
        // as 1,234.50 after the sign.
        Acumulado = $"{signo}{acumulado.ToString("N2", CultureInfo.InvariantCulture)}";
        Movimientos.Clear();
        // The repository's order is reversed for display.
        foreach (var m in Enumerable.Reverse(movimientos)) Movimientos.Add(m.ToDominio());
    }

    [RelayCommand]
    private Task DepositarAsync() => AgregarMovimientoAsync("Depósito", 1);

    [RelayCommand]
    private Task RetirarAsync() => AgregarMovimientoAsync("Retiro", -1);

    private async Task AgregarMovimientoAsync(string tipo, int signoMovimiento)
    {
        // Amounts are parsed with the invariant culture, so the decimal separator is a dot and
        // thousands commas are accepted. Zero, negative and unparsable text are rejected before
        // anything is written.
        if (!decimal.TryParse(Monto, NumberStyles.Number, CultureInfo.InvariantCulture, out var monto) || monto <= 0)
        {
            Mensaje = "Digite un monto mayor que cero.";
            return;
        }

        var signo = await _configuracion.ObtenerSignoMonedaAsync().ConfigureAwait(true);
        var acumulado = await _configuracion.ObtenerAcumuladoFondoAsync().ConfigureAwait(true);
        // The ledger keeps only a text line and a timestamp. Trimming drops the trailing space
        // when no concept was typed.
        await _movimientos.AgregarAsync(new MovimientoFondo
        {
            Texto = $"{tipo} {signo}{monto.ToString(CultureInfo.InvariantCulture)} {Concepto}".Trim(),
            Fecha = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
        }.ToEntity()).ConfigureAwait(true);
        // signoMovimiento is 1 or -1. A balance of 100 with a withdrawal of 30 becomes 70; a
        // withdrawal of 150 leaves -50, since nothing here bounds the balance.
        await _configuracion.EstablecerAcumuladoFondoAsync(acumulado + signoMovimiento * monto).ConfigureAwait(true);

        Monto = string.Empty;
        Concepto = string.Empty;
        Mensaje = $"{tipo} registrado.";
        // Reloading refreshes both the displayed balance and the list from storage.
        await CargarAsync().ConfigureAwait(true);
    }
}
