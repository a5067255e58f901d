/*
 * Builds the daily report for one date. CargarAsync reads every local ticket and draw and keeps
 * the tickets whose draw date equals the chosen day. ConstruirResumen then groups them into rows
 * by country, game and draw, and records each row's tickets and matching draw. AplicarPremiosAsync
 * uses those two dictionaries to fetch each draw's official result and work out prizes, and
 * ActualizarTotales recomputes the totals. CargarResumenOnlineAsync then builds a separate
 * grouping from the server's summary. Every load takes a new _carga number and checks it after
 * each await, so a load that a newer one has replaced stops without touching the screen.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Resumen del día de los tickets locales por país y juego (válidos, anulados, venta bruta, neta y
/// premios según los resultados oficiales), más el resumen en línea cuando el servidor responde.
/// </summary>
public partial class ResumenDiarioViewModel : ViewModelBase
{
    private readonly ICompraRepository _compras;
    private readonly ISorteoRepository _sorteos;
    private readonly IConfiguracionService _configuracion;
    private readonly IResultadoLotoService _resultados;
    private readonly IResumenOnlineService _resumenOnline;
    /// <summary>Número de la carga en curso: una carga más nueva deja sin efecto a las anteriores.</summary>
    private int _carga;

    public ResumenDiarioViewModel(ICompraRepository compras, ISorteoRepository sorteos, IConfiguracionService configuracion,
        IResultadoLotoService resultados, IResumenOnlineService resumenOnline)
    {
        _compras = compras;
        _sorteos = sorteos;
        _configuracion = configuracion;
        _resultados = resultados;
        _resumenOnline = resumenOnline;
        Titulo = "Resumen diario";
        TituloReporte = "RESUMEN DIARIO";
    }

    [ObservableProperty] private string _tituloReporte = string.Empty;
    [ObservableProperty] private bool _agruparPorSorteo;
    [ObservableProperty] private DateTime _fechaSeleccionada = DateTime.Today;
    [ObservableProperty] private int _ticketsValidos;
    [ObservableProperty] private int _ticketsAnulados;
    [ObservableProperty] private string _totalVentaBruta = string.Empty;
    [ObservableProperty] private string _totalVendido = string.Empty;
    [ObservableProperty] private string _totalAnulado = string.Empty;
    [ObservableProperty] private string _totalPremios = string.Empty;
    [ObservableProperty] private string _totalGanancia = string.Empty;
    [ObservableProperty] private bool _gananciaPositiva;
    [ObservableProperty] private string _textoOnline = string.Empty;
    [ObservableProperty] private string _mensaje = string.Empty;

    public ObservableCollection<ResumenDiarioGrupo> Grupos { get; } = [];
    public ObservableCollection<ResumenDiarioGrupo> GruposOnline { get; } = [];
    /// <summary>
    /// Both dictionaries are keyed by the row objects that ConstruirResumen creates.
    /// AplicarPremiosAsync reads them, so they only make sense after ConstruirResumen has run.
    /// </summary>
    protected Dictionary<ResumenDiarioFila, List<CompraEntity>> ComprasPorFila { get; } = new();
    protected Dictionary<ResumenDiarioFila, SorteoEntity> SorteosPorFila { get; } = new();

    /// <summary>Filtros del resumen en línea; null pide el día completo.</summary>
    protected virtual string? GrupoResumenOnline => null;
    protected virtual string? HorarioResumenOnline => null;

    /// <summary>
    /// Online rows are grouped under this title; by default one group per country.
    /// </summary>
    protected virtual string CrearTituloGrupoOnline(ResumenDiarioFila fila) => fila.Pais;

    protected virtual string CrearBanderaGrupoOnline(ResumenDiarioFila fila) => Bandera(fila.Pais);

    /// <summary>
    /// Changing the date starts a new load at once. The _carga counter handles any load still
    /// running.
    /// </summary>
    partial void OnFechaSeleccionadaChanged(DateTime value) => CargarCommand.Execute(null);

    [RelayCommand]
    private async Task CargarAsync()
    {
        // Example: a load numbered 3 that is still waiting on the server stops at its next check
        // once the user starts load 4.
        var carga = ++_carga;
        var fecha = FechaSeleccionada.Date;
        EstaOcupado = true;
        Mensaje = string.Empty;
        try
        {
            var compras = await _compras.ObtenerTodasAsync().ConfigureAwait(true);
            var sorteos = await _sorteos.ObtenerTodosAsync().ConfigureAwait(true);
            // A stale load returns before building anything, so it never overwrites the newer
            // load's rows.
            if (carga != _carga) return;

            // Tickets whose FechaSorteo does not parse give null and never match the date.
            ConstruirResumen(compras.Where(c => FechaCompra(c) == fecha).ToList(), sorteos);
            // Prizes must follow ConstruirResumen because they read the dictionaries it fills. The
            // online summary comes last.
            await AplicarPremiosAsync(fecha, carga).ConfigureAwait(true);
            await CargarResumenOnlineAsync(fecha, carga).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            Mensaje = $"No se pudo cargar el resumen: {ex.Message}";
        }
        finally
        {
            // Only the newest load clears EstaOcupado; older loads leave it to the load that
            // replaced them.
            if (carga == _carga) EstaOcupado = false;
        }
    }

    /// <summary>
    /// Una fila por país, juego y sorteo, agrupadas por país.
    /// </summary>
    protected virtual void ConstruirResumen(IReadOnlyList<CompraEntity> compras, IReadOnlyList<SorteoEntity> sorteos)
    {
        Grupos.Clear();
        ComprasPorFila.Clear();
        SorteosPorFila.Clear();

        // Rows are keyed by country name, game name and draw name.
        var filas = compras
            .GroupBy(c => (Pais: PaisCompra(c), Juego: NombreJuego(c), c.Sorteo))
            .Select(g =>
            {
                var lista = g.ToList();
                // The draw must match by name and by every country and game flag. Without a match
                // the row has no time, no API code and no prizes.
                var sorteo = sorteos.FirstOrDefault(s => s.Nombre == g.Key.Sorteo
                    && s.EsTica == lista[0].EsTica && s.EsHonduras == lista[0].EsHonduras && s.EsSalvador == lista[0].EsSalvador
                    && s.EsJuega3 == lista[0].EsParley && s.EsJuegaFecha == lista[0].EsJuegaFecha);
                // Example: tickets of 100 and 50 plus an annulled 30 give a net sale of 150, 30
                // annulled and a gross sale of 180.
                var venta = lista.Where(c => !c.EsAnulada).Sum(c => ParsearMonto(c.Monto));
                var anulado = lista.Where(c => c.EsAnulada).Sum(c => ParsearMonto(c.Monto));
                var fila = new ResumenDiarioFila
                {
                    Pais = g.Key.Pais,
                    Juego = g.Key.Juego,
                    Sorteo = g.Key.Sorteo,
                    Horario = sorteo?.HoraResultado ?? string.Empty,
                    CodigoApi = sorteo?.CodigoApi ?? string.Empty,
                    Tickets = lista.Count(c => !c.EsAnulada),
                    Anulados = lista.Count(c => c.EsAnulada),
                    VentaBruta = venta + anulado,
                    Venta = venta,
                    MontoAnulado = anulado,
                    VentaBrutaTexto = FormatearMonto(venta + anulado),
                    VentaTexto = FormatearMonto(venta),
                };
                ComprasPorFila[fila] = lista;
                // Only rows with a known draw are recorded here, so only those can receive prizes.
                if (sorteo is not null) SorteosPorFila[fila] = sorteo;
                return fila;
            })
            .ToList();

        // Countries follow OrdenPais; rows inside a country are sorted by game, then by draw.
        foreach (var porPais in filas.GroupBy(f => f.Pais).OrderBy(g => OrdenPais(g.Key)))
        {
            var grupo = new ResumenDiarioGrupo
            {
                Pais = porPais.Key,
                Bandera = Bandera(porPais.Key),
                VentaBruta = porPais.Sum(f => f.VentaBruta),
                VentaNeta = porPais.Sum(f => f.Venta),
                Tickets = porPais.Sum(f => f.Tickets),
                TotalTexto = FormatearMonto(porPais.Sum(f => f.Venta)),
                VentaBrutaTexto = FormatearMonto(porPais.Sum(f => f.VentaBruta)),
                IsExpanded = true
            };
            foreach (var fila in porPais.OrderBy(f => f.Juego).ThenBy(f => f.Sorteo))
                grupo.Filas.Add(fila);
            Grupos.Add(grupo);
        }
    }

    /// <summary>
    /// Premios de cada fila con sorteo conocido según el resultado oficial publicado; la ganancia
    /// pasa a ser la venta neta menos los premios.
    /// </summary>
    private async Task AplicarPremiosAsync(DateTime fecha, int carga)
    {
        // If the stored multiplier does not parse, multiplicador stays 0.
        decimal.TryParse(await _configuracion.ObtenerMultiplicadorReventadosAsync().ConfigureAwait(true),
            NumberStyles.Any, CultureInfo.InvariantCulture, out var multiplicador);
        if (carga != _carga) return;

        // Iterates over a copy of the entries, since loop bodies await.
        foreach (var (fila, sorteo) in SorteosPorFila.ToList())
        {
            // Rows with only annulled tickets are skipped, so no result is fetched for them.
            if (fila.Tickets == 0) continue;
            ResultadoLoto? resultado;
            try
            {
                resultado = await ObtenerResultadoAsync(sorteo, fecha).ConfigureAwait(true);
            }
            catch (Exception)
            {
                // Sin resultado publicado o sin servidor: la fila queda sin premios.
                resultado = null;
            }
            // Checked after each fetch so a replaced load stops mid-loop. Totals are not
            // recomputed in that case.
            if (carga != _carga) return;
            // A missing or blank result leaves the row's prizes at their current value.
            if (resultado is null || string.IsNullOrWhiteSpace(resultado.Resultado)) continue;

            var premios = ResumenPremiosCalculator.Calcular(ComprasPorFila[fila], sorteo, resultado, multiplicador);
            fila.NumeroGanador = resultado.Resultado;
            fila.Premios = premios.MontoPagar;
        }

        // Totals are recomputed after the loop, so rows without prizes count as 0 prize.
        ActualizarTotales();
        // The rows are plain objects: re-adding the groups redraws them with the prizes.
        var grupos = Grupos.ToList();
        Grupos.Clear();
        foreach (var grupo in grupos) Grupos.Add(grupo);
    }

    private Task<ResultadoLoto?> ObtenerResultadoAsync(SorteoEntity sorteo, DateTime fecha)
    {
        // A draw without an API code is looked up as "diaria".
        var codigo = string.IsNullOrWhiteSpace(sorteo.CodigoApi) ? "diaria" : sorteo.CodigoApi;
        // As on Número premiado: without a catalog time, the service works it out from the draw's name.
        var hora = !string.IsNullOrWhiteSpace(sorteo.HoraResultado) ? sorteo.HoraResultado
            : !(sorteo.EsTica || sorteo.EsHonduras || sorteo.EsSalvador) ? ResultadoLotoService.ResolverHora(sorteo.Nombre)
            : ResultadoLotoService.ResolverHoraJuega3Pais(sorteo.Nombre, sorteo.EsTica ? "tica" : sorteo.EsHonduras ? "honduras" : "salvador");
        // Tica, Honduras and Salvador draws go to the per-country call; any other draw goes to the
        // default call.
        return sorteo.EsTica ? _resultados.ObtenerPaisAsync("tica", codigo, fecha, hora)
            : sorteo.EsHonduras ? _resultados.ObtenerPaisAsync("honduras", codigo, fecha, hora)
            : sorteo.EsSalvador ? _resultados.ObtenerPaisAsync("salvador", codigo, fecha, hora)
            : _resultados.ObtenerAsync(codigo, fecha, hora);
    }

    private async Task CargarResumenOnlineAsync(DateTime fecha, int carga)
    {
        // The group and time filters come from the overridable properties; null asks for the whole
        // day.
        var resumen = await _resumenOnline.ObtenerResumenDiarioAsync(fecha, GrupoResumenOnline, HorarioResumenOnline).ConfigureAwait(true);
        if (carga != _carga) return;

        GruposOnline.Clear();
        // The online groups are already cleared here, so the unavailable notice replaces old
        // online data.
        if (resumen is null)
        {
            TextoOnline = "Resumen en línea no disponible.";
            return;
        }

        TextoOnline = $"En línea: {resumen.Tickets} tickets, {resumen.TicketsAnulados} anulados, " +
            $"venta {FormatearMonto(resumen.VentaNeta)}, premios {FormatearMonto(resumen.Premios)}";

        // Online rows arrive with their prizes, so their profit is computed right away as net sale
        // minus prizes.
        var filas = resumen.Filas.Select(f => new ResumenDiarioFila
        {
            Pais = f.Pais,
            Juego = f.Juego,
            Sorteo = f.Sorteo,
            Horario = f.Horario,
            Tickets = f.Tickets,
            Anulados = f.TicketsAnulados,
            VentaBruta = f.VentaBruta,
            Venta = f.VentaNeta,
            MontoAnulado = f.MontoAnulado,
            Premios = f.Premios,
            NumeroGanador = f.NumeroGanador ?? string.Empty,
            VentaBrutaTexto = FormatearMonto(f.VentaBruta),
            VentaTexto = FormatearMonto(f.VentaNeta),
            PremiosTexto = FormatearMonto(f.Premios),
            GananciaTexto = FormatearMonto(f.VentaNeta - f.Premios),
        });

        // Grouping uses the overridable title, so a subclass can group by something other than
        // country.
        foreach (var porTitulo in filas.GroupBy(CrearTituloGrupoOnline))
        {
            var grupo = new ResumenDiarioGrupo
            {
                Pais = porTitulo.Key,
                Bandera = CrearBanderaGrupoOnline(porTitulo.First()),
                VentaBruta = porTitulo.Sum(f => f.VentaBruta),
                VentaNeta = porTitulo.Sum(f => f.Venta),
                Tickets = porTitulo.Sum(f => f.Tickets),
                TotalTexto = FormatearMonto(porTitulo.Sum(f => f.Venta)),
                VentaBrutaTexto = FormatearMonto(porTitulo.Sum(f => f.VentaBruta)),
                GananciaTexto = FormatearMonto(porTitulo.Sum(f => f.Venta - f.Premios)),
                IsExpanded = true
            };
            foreach (var fila in porTitulo) grupo.Filas.Add(fila);
            GruposOnline.Add(grupo);
        }
    }

    /// <summary>
    /// Writes each row's prize and profit texts, then each group's profit, then the day totals, all
    /// from the local groups.
    /// </summary>
    private void ActualizarTotales()
    {
        foreach (var grupo in Grupos)
        {
            foreach (var fila in grupo.Filas)
            {
                fila.PremiosTexto = FormatearMonto(fila.Premios);
                fila.GananciaTexto = FormatearMonto(fila.Venta - fila.Premios);
            }
            grupo.GananciaTexto = FormatearMonto(grupo.Filas.Sum(f => f.Venta - f.Premios));
        }

        var filas = Grupos.SelectMany(g => g.Filas).ToList();
        var venta = filas.Sum(f => f.Venta);
        var anulado = filas.Sum(f => f.MontoAnulado);
        var premios = filas.Sum(f => f.Premios);
        TicketsValidos = filas.Sum(f => f.Tickets);
        TicketsAnulados = filas.Sum(f => f.Anulados);
        TotalVentaBruta = FormatearMonto(venta + anulado);
        TotalVendido = FormatearMonto(venta);
        TotalAnulado = FormatearMonto(anulado);
        TotalPremios = FormatearMonto(premios);
        TotalGanancia = FormatearMonto(venta - premios);
        // A profit of exactly zero counts as positive.
        GananciaPositiva = venta - premios >= 0;
    }

    /// <summary>FechaSorteo se guarda como "dd/MM/yyyy".</summary>
    private static DateTime? FechaCompra(CompraEntity compra) =>
        DateTime.TryParseExact(compra.FechaSorteo.Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var fecha)
            ? fecha.Date
            : null;

    /// <summary>
    /// Flags are checked in order, so a ticket with EsTica set is Costa Rica even if other flags
    /// are also set; with none it is Nicaragua.
    /// </summary>
    private static string PaisCompra(CompraEntity compra) =>
        compra.EsTica ? "Costa Rica"
        : compra.EsHonduras ? "Honduras"
        : compra.EsSalvador ? "El Salvador"
        : "Nicaragua";

    /// <summary>
    /// Accepts a full name or a two-letter code. Example: "Costa Rica" or "cr" gives "CR"; any
    /// unknown name gives "NI".
    /// </summary>
    private static string Bandera(string pais)
    {
        var p = pais.ToLowerInvariant();
        return p.Contains("rica") || p == "cr" ? "CR"
            : p.Contains("hond") || p == "hn" ? "HN"
            : p.Contains("salv") || p == "sv" ? "SV"
            : "NI";
    }

    /// <summary>
    /// Unknown country names are placed after the four listed ones.
    /// </summary>
    protected static int OrdenPais(string pais) => pais switch
    {
        "Nicaragua" => 0,
        "Honduras" => 1,
        "El Salvador" => 2,
        "Costa Rica" => 3,
        _ => 4,
    };

    /// <summary>
    /// Juega 3 and Juega Fecha are checked before the country, so each of them has a single name in
    /// every country.
    /// </summary>
    protected static string NombreJuego(CompraEntity compra)
    {
        if (compra.EsParley) return "Juega 3";
        if (compra.EsJuegaFecha) return "Juega Fecha";

        return compra.EsTica ? "Nuevos Tiempos"
            : compra.EsHonduras || compra.EsSalvador ? "La Diaria"
            : "Diaria";
    }

    /// <summary>
    /// Monto del ticket, p. ej. "C$100+20" (tiempos más reventado) da 120.
    /// </summary>
    protected static decimal ParsearMonto(string monto)
    {
        var total = 0m;
        // Each "+" part is parsed on its own, and unparsable parts add nothing. Example:
        // "C$100+20" splits into "C$100" and "20", giving 100 + 20 = 120.
        foreach (var parte in (monto ?? string.Empty).Split('+'))
        {
            // The currency sign before the first digit may hold a dot ("L.100").
            var limpio = new string(parte.SkipWhile(c => !char.IsDigit(c) && c != '-').Where(c => char.IsDigit(c) || c is '.' or ',' or '-').ToArray());
            // The invariant culture is tried first, then the current culture.
            if (decimal.TryParse(limpio, NumberStyles.Number, CultureInfo.InvariantCulture, out var valor)
                || decimal.TryParse(limpio, NumberStyles.Number, CultureInfo.CurrentCulture, out valor))
                total += valor;
        }
        return total;
    }

    /// <summary>
    /// Two decimals with invariant separators. Example: 1234.5 becomes "1,234.50".
    /// </summary>
    protected static string FormatearMonto(decimal monto) => monto.ToString("N2", CultureInfo.InvariantCulture);
}
