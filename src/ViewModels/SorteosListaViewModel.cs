/*
 * Shared loader for draw screens. A subclass supplies the title and a filter for each draw. The
 * Cargar command refreshes the official catalogue, reads every stored draw, and rebuilds Sorteos
 * from the draws the filter keeps, mapped to domain objects. Any failure ends up as text in
 * Mensaje.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Mappers;
using TiemposMaui.Services;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Base de las pantallas de sorteos: lista los sorteos del catálogo que la pantalla incluye.
/// </summary>
public abstract partial class SorteosListaViewModel : ViewModelBase
{
    protected readonly ISorteoRepository SorteoRepository;

    [ObservableProperty]
    private string _mensaje = string.Empty;

    public ObservableCollection<Sorteo> Sorteos { get; } = new();

    protected SorteosListaViewModel(ISorteoRepository sorteoRepository)
    {
        SorteoRepository = sorteoRepository;
        Titulo = "Sorteos";
    }

    protected abstract string TituloPantalla();

    protected abstract bool Incluye(SorteoEntity sorteo);

    [RelayCommand]
    private async Task CargarAsync()
    {
        // The title is computed at load time, not in the constructor, because subclasses read
        // RutaActual in it and pages set that property after construction.
        Titulo = TituloPantalla();
        try
        {
            // The catalogue is ensured before the read so its official draws are present; if this
            // or the read throws, the list is left as it was.
            await SorteosOficialesService.AsegurarAsync(SorteoRepository).ConfigureAwait(true);
            var todos = await SorteoRepository.ObtenerTodosAsync().ConfigureAwait(true);
            // The list is cleared only after a successful read, so repeated loads replace the
            // entries instead of appending to them.
            Sorteos.Clear();
            foreach (var sorteo in todos.Where(Incluye))
                Sorteos.Add(sorteo.ToDominio());
        }
        catch (Exception ex)
        {
            Mensaje = $"Error al cargar sorteos: {ex.Message}";
        }
    }
}
