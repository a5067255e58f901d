/*
 * Lists the annulled tiempos tickets of one country's open draw. CargarAsync reads the country
 * from the current route and looks up that country's current draw in the session state. It then
 * filters every stored purchase down to the annulled, non-parley, non-Juega-Fecha ones of that
 * draw and country, and maps each one to a domain object.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Mappers;
using TiemposMaui.Services;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Annulled tiempos tickets of the country's current draw.
/// </summary>
public sealed partial class AnuladosViewModel : ViewModelBase
{
    private readonly ICompraRepository _compras;
    private readonly ISessionState _sesion;

    [ObservableProperty]
    private string _sorteoActual = string.Empty;

    public ObservableCollection<Compra> Anulados { get; } = new();

    public AnuladosViewModel(ICompraRepository compras, ISessionState sesion)
    {
        _compras = compras;
        _sesion = sesion;
        Titulo = "Tickets anulados";
    }

    [RelayCommand]
    private async Task CargarAsync()
    {
        var pais = PaisTiempos.DesdeRuta(RutaActual);
        var sorteo = PaisTiempos.SorteoActual(_sesion, pais)?.Nombre;
        SorteoActual = sorteo ?? string.Empty;
        Anulados.Clear();
        // With no current draw, the list stays empty and the draw label is blank.
        if (sorteo is null) return;

        var todas = await _compras.ObtenerTodasAsync().ConfigureAwait(true);
        // Each of the three country flags must equal the route's country test. For a country other
        // than tica, honduras or salvador, only tickets with all three flags false remain.
        foreach (var compra in todas.Where(c => c.EsAnulada && c.Sorteo == sorteo && !c.EsParley && !c.EsJuegaFecha
            && c.EsTica == (pais == "tica") && c.EsHonduras == (pais == "honduras") && c.EsSalvador == (pais == "salvador")))
        {
            Anulados.Add(compra.ToDominio());
        }
    }
}
