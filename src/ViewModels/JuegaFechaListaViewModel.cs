/*
 * Summarises the bets of the current Juega Fecha draw by date. CargarAsync parses every stored
 * purchase's ventas text into plays and sums the amounts per date text. It sorts the dates by
 * month position in NombresMeses and then by day, and shows each date with its total and the grand
 * total.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Juega Fecha list: the valid bets of the current Juega Fecha draw, added up per day and month.
/// </summary>
public sealed partial class JuegaFechaListaViewModel : ViewModelBase
{
    private readonly ICompraRepository _compras;
    private readonly ISessionState _sesion;

    [ObservableProperty]
    private string _sorteoActual = string.Empty;

    [ObservableProperty]
    private string _total = string.Empty;

    public ObservableCollection<VentaFecha> Jugadas { get; } = new();

    public JuegaFechaListaViewModel(ICompraRepository compras, ISessionState sesion)
    {
        _compras = compras;
        _sesion = sesion;
        Titulo = "Juega Fecha · Lista";
    }

    [RelayCommand]
    private async Task CargarAsync()
    {
        var sorteo = _sesion.SorteoActualJuegaFecha?.Nombre;
        SorteoActual = sorteo ?? string.Empty;
        Jugadas.Clear();
        // The total is reset before the draw check, so a missing draw shows 0 rather than the
        // previous figure.
        Total = "0";
        if (sorteo is null) return;

        // Plays with the same date text are merged across purchases: 2 x 07/Enero and 3 x 07/Enero
        // become one row of 5. An unrecognised month has index -1 and sorts first, and a
        // non-numeric day sorts as 0.
        var compras = await _compras.ObtenerJuegaFechaAsync(sorteo).ConfigureAwait(true);
        // Bets are stored as "day/month" (e.g. "07/Enero"), the text the prize calculation compares.
        var porFecha = compras
            .SelectMany(c => VentaService.ParsearVentasRaw(c.Ventas))
            .GroupBy(j => j.Numero)
            .Select(g => (Partes: g.Key.Split('/'), Monto: g.Sum(j => j.Monto)))
            .OrderBy(f => Array.FindIndex(JuegaFechaViewModel.NombresMeses, m => m.Equals(f.Partes.Length > 1 ? f.Partes[1] : string.Empty, StringComparison.OrdinalIgnoreCase)))
            .ThenBy(f => int.TryParse(f.Partes[0], out var dia) ? dia : 0);
        foreach (var (partes, monto) in porFecha)
            Jugadas.Add(new VentaFecha { Dia = partes[0], Mes = partes.Length > 1 ? partes[1] : string.Empty, Monto = monto });
        // The grand total is summed from the rows and printed with up to two decimals and no
        // trailing zeros.
        Total = Jugadas.Sum(j => j.Monto).ToString("0.##", CultureInfo.InvariantCulture);
    }
}
