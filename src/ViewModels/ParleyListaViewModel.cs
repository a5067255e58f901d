/*
 * Shows the Juega 3 list for the country named by the current route. CargarAsync reads the draw
 * selected in the session for that country and loads its tickets. It expands each ticket's sale
 * text into single bets and adds the amounts up per number. Rows are sorted by number, and the
 * total is computed from them.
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
/// Juega 3 list: the valid bets of the country's current Juega 3 draw, added up per number.
/// </summary>
public sealed partial class ParleyListaViewModel : ViewModelBase
{
    private readonly ICompraRepository _compras;
    private readonly ISessionState _sesion;

    /// <summary>
    /// Worked out from RutaActual on every read, so one view model type serves each country's
    /// route.
    /// </summary>
    private PaisJuega3 Pais => Juega3Contexto.DesdeRuta(RutaActual);

    [ObservableProperty]
    private string _sorteoActual = string.Empty;

    [ObservableProperty]
    private string _total = string.Empty;

    public ObservableCollection<VentaParley> Jugadas { get; } = new();

    public ParleyListaViewModel(ICompraRepository compras, ISessionState sesion)
    {
        _compras = compras;
        _sesion = sesion;
        Titulo = "Juega 3 · Lista";
    }

    [RelayCommand]
    private async Task CargarAsync()
    {
        Titulo = Juega3Contexto.Nombre(Pais) + " · Lista";
        var sorteo = Juega3Contexto.ObtenerSeleccion(_sesion, Pais)?.Nombre;
        SorteoActual = sorteo ?? string.Empty;
        Jugadas.Clear();
        Total = "0";
        // With no draw selected for the country, the list stays empty and the total shows "0".
        if (sorteo is null) return;

        var compras = await _compras.ObtenerParleyAsync(sorteo, Juega3Contexto.EsTica(Pais), Juega3Contexto.EsHonduras(Pais), false)
            .ConfigureAwait(true);
        // Ticket numbers may be stored as "7" or "007"; both are the same bet.
        var porNumero = compras
            .SelectMany(c => VentaService.ParsearVentasRaw(c.Ventas))
            .Where(j => int.TryParse(j.Numero, out _))
            .GroupBy(j => int.Parse(j.Numero, CultureInfo.InvariantCulture))
            .OrderBy(g => g.Key);
        // Bets whose number is not an integer were dropped above. Example: "7" for 100 and "007"
        // for 50 become one row with number 7 and amount 150.
        foreach (var grupo in porNumero)
        {
            Jugadas.Add(new VentaParley { Numero = grupo.Key, Monto = grupo.Sum(j => j.Monto) });
        }
        // Example: a total of 1500.5 shows as "1500.5" and 1500 as "1500".
        Total = Jugadas.Sum(j => j.Monto).ToString("0.##", CultureInfo.InvariantCulture);
    }
}
