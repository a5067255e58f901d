/*
 * Builds the menu of draws and screens. AparecerAsync loads today's draws into two parallel lists:
 * _entidades keeps the entities with their country and game flags, and Sorteos holds the domain
 * copies bound to the view. When the user picks a draw, OnSorteoSeleccionadoChanged finds its
 * entity by Id and stores the draw in the session slot for that country and game. While
 * AparecerAsync is filling the lists, _estaCargando stays true so that its own selection does not
 * write to the session. The screen options come from the Shell's visible flyout items, filtered by
 * the Juega 3 and Juega Fecha switches.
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

/// <summary>An entry of the menu: the screen's title and its Shell route.</summary>
public sealed record OpcionMenu(string Titulo, string Ruta);

/// <summary>
/// The menu: choose the draw to work with (it becomes the session's current draw of its country
/// and game), open each screen, log out.
/// </summary>
public sealed partial class MenuViewModel : ViewModelBase
{
    private readonly ISorteoRepository _sorteoRepository;
    private readonly ISessionState _sesion;
    private readonly IConfiguracionService _configuracion;
    private readonly IAuthService _authService;
    private readonly IDailySessionService _dailySessionService;
    /// <summary>
    /// Same order and content as Sorteos; it is needed because only the entity carries the
    /// EsJuega3, EsTica and similar flags.
    /// </summary>
    private readonly List<SorteoEntity> _entidades = new();
    /// <summary>
    /// True only inside AparecerAsync, so selecting the remembered draw there does not overwrite
    /// session state.
    /// </summary>
    private bool _estaCargando;

    public ObservableCollection<Sorteo> Sorteos { get; } = new();
    public ObservableCollection<OpcionMenu> Opciones { get; } = new();

    [ObservableProperty] private Sorteo? _sorteoSeleccionado;
    [ObservableProperty] private string _sorteoActual = string.Empty;
    [ObservableProperty] private string _vendedor = string.Empty;

    public MenuViewModel(ISorteoRepository sorteoRepository, ISessionState sesion, IConfiguracionService configuracion,
        IAuthService authService, IDailySessionService dailySessionService)
    {
        _sorteoRepository = sorteoRepository;
        _sesion = sesion;
        _configuracion = configuracion;
        _authService = authService;
        _dailySessionService = dailySessionService;
        Titulo = "Menú";
    }

    partial void OnSorteoSeleccionadoChanged(Sorteo? value)
    {
        if (_estaCargando || value == null) return;
        // Entity Ids are compared with the domain Id as text; a draw that no longer appears in
        // _entidades is ignored.
        var entidad = _entidades.FirstOrDefault(s => s.Id.ToString() == value.Id);
        if (entidad == null) return;

        // Juega 3 is tested first, so a Juega 3 entity with EsTica set goes to the Tica Juega 3
        // selection and not to SorteoActualTica. A Juega 3 entity with neither EsTica nor
        // EsHonduras is treated as Nicaragua. Any entity with no flag falls through to the plain
        // SorteoActual.
        if (entidad.EsJuega3) Juega3Contexto.EstablecerSeleccion(_sesion, entidad.EsTica ? PaisJuega3.Tica : entidad.EsHonduras ? PaisJuega3.Honduras : PaisJuega3.Nicaragua, value);
        else if (entidad.EsJuegaFecha) _sesion.SorteoActualJuegaFecha = value;
        else if (entidad.EsTica) _sesion.SorteoActualTica = value;
        else if (entidad.EsHonduras) _sesion.SorteoActualHonduras = value;
        else if (entidad.EsSalvador) _sesion.SorteoActualSalvador = value;
        else _sesion.SorteoActual = value;
        // The label is updated only after the session write, and only for draws found in
        // _entidades.
        SorteoActual = value.Nombre;
    }

    /// <summary>
    /// Lists today's draws of every country and game, and the screens; Juega 3 and Juega Fecha
    /// screens only when they are on for the session and in the settings.
    /// </summary>
    [RelayCommand]
    private async Task AparecerAsync()
    {
        Vendedor = _sesion.Vendedor;
        _estaCargando = true;
        try
        {
            await SorteosOficialesService.AsegurarAsync(_sorteoRepository);
            _entidades.Clear();
            _entidades.AddRange((await _sorteoRepository.ObtenerTodosAsync())
                .Where(s => SorteosOficialesService.EstaDisponibleEnFecha(s, DateTime.Today)));
            Sorteos.Clear();
            foreach (var s in _entidades) Sorteos.Add(s.ToDominio());
            // A draw already shown on the menu wins; on the first visit the session's SorteoActual
            // name is used instead.
            var elegido = string.IsNullOrEmpty(SorteoActual) ? _sesion.SorteoActual?.Nombre : SorteoActual;
            SorteoSeleccionado = Sorteos.FirstOrDefault(s => s.Nombre == elegido);
            // If the remembered name is not among today's draws, the label is cleared rather than
            // left stale.
            SorteoActual = SorteoSeleccionado?.Nombre ?? string.Empty;

            // Each switch needs both the session flag and the stored setting. Because of the &&,
            // the setting is not even read when the session flag is off.
            var juega3Habilitado = _sesion.ParleyActivo && await _configuracion.ObtenerParleyHabilitadoAsync();
            var juegaFechaHabilitado = _sesion.JuegaFechaActivo && await _configuracion.ObtenerJuegaFechaHabilitadoAsync();
            Opciones.Clear();
            foreach (var (titulo, ruta, esJuega3) in Pantallas())
            {
                // Juega 3 screens are recognised by the flag Pantallas computes, and Juega Fecha
                // screens by the "juegafecha" route prefix.
                if ((esJuega3 && !juega3Habilitado) || (ruta.StartsWith("juegafecha") && !juegaFechaHabilitado)) continue;
                Opciones.Add(new OpcionMenu(titulo, ruta));
            }
        }
        finally
        {
            _estaCargando = false;
        }
    }

    /// <summary>The screens of the Shell's flyout, but the menu itself and Vender (Ventas Nicaragua).</summary>
    private static IEnumerable<(string Titulo, string Ruta, bool Juega3)> Pantallas() =>
        from item in Shell.Current.Items.OfType<FlyoutItem>()
        where item.FlyoutItemIsVisible
        let ruta = item.Items[0].Items[0].Route
        where ruta is not ("menu" or "vender")
        select (item.Title, ruta, ruta.StartsWith("parley") || ruta.StartsWith("sorteosjuega3"));

    /// <summary>
    /// A null option does nothing. The "//" prefix makes the route absolute, so the Shell switches
    /// to that flyout item.
    /// </summary>
    [RelayCommand]
    private Task AbrirAsync(OpcionMenu? opcion) =>
        opcion == null ? Task.CompletedTask : Shell.Current.GoToAsync("//" + opcion.Ruta);

    /// <summary>
    /// The midnight timer is stopped after logout, and the draw label is cleared so the next login
    /// starts from the session's draw.
    /// </summary>
    [RelayCommand]
    private async Task CerrarSesionAsync()
    {
        await _authService.LogoutAsync();
        _dailySessionService.StopMidnightTimer();
        SorteoActual = string.Empty;
        await Shell.Current.GoToAsync("//login");
    }
}
