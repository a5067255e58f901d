/*
 * Builds a sales summary for one draw time within one country group (Costa Rica, or Nicaragua with
 * Honduras and El Salvador) on the selected date, as a single group of rows. ConstruirResumen
 * first refreshes the list of available times. It then makes one row per matching draw with the
 * purchases that match it. Leftover purchases of the group whose time equals the active one are
 * grouped into extra rows. Changing the group or the time updates the subtitle and executes
 * CargarCommand to load again.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Services;

namespace TiemposMaui.ViewModels;

public sealed partial class ResumenPorSorteoViewModel : ResumenDiarioViewModel
{
    /// <summary>
    /// Fallback times used only when no draw of the group available on the selected date has a
    /// time.
    /// </summary>
    private static readonly string[] HorariosNiHnBase = ["11:00", "15:00", "18:00", "21:00"];
    private static readonly string[] HorariosCrBase = ["13:00", "16:30", "19:30"];
    private const string GrupoNiHn = "Nicaragua + Honduras + El Salvador";
    private const string GrupoCr = "Costa Rica";

    public ResumenPorSorteoViewModel(
        ICompraRepository compras,
        ISorteoRepository sorteos,
        IConfiguracionService configuracion,
        IResultadoLotoService resultados,
        IResumenOnlineService resumenOnline)
        : base(compras, sorteos, configuracion, resultados, resumenOnline)
    {
        Titulo = "Resumen por sorteo";
        TituloReporte = "RESUMEN POR SORTEO";
        AgruparPorSorteo = true;
        // Passing no draws fills the base times for the default group; "11:00" is among them, so
        // the initial selection is kept.
        ActualizarHorariosDisponibles([]);
    }

    public ObservableCollection<string> GruposDisponibles { get; } = [GrupoNiHn, GrupoCr];
    public ObservableCollection<string> HorariosDisponibles { get; } = [];

    [ObservableProperty]
    private string _grupoSeleccionado = GrupoNiHn;

    [ObservableProperty]
    private string _horarioSeleccionado = "11:00";

    [ObservableProperty]
    private string _subtituloFiltro = "Nicaragua + Honduras + El Salvador · 11:00 AM";

    /// <summary>
    /// Every group other than Costa Rica maps to "ni-hn-sv".
    /// </summary>
    protected override string GrupoResumenOnline =>
        GrupoSeleccionado == GrupoCr ? "cr" : "ni-hn-sv";

    protected override string HorarioResumenOnline => HorarioSeleccionado;

    protected override string CrearTituloGrupoOnline(ResumenDiarioFila fila) =>
        $"{GrupoSeleccionado} · {HorarioLegible(HorarioSeleccionado)}";

    protected override string CrearBanderaGrupoOnline(ResumenDiarioFila fila) =>
        GrupoSeleccionado == GrupoCr ? "CR" : "NI/HN/SV";

    protected override void ConstruirResumen(
        IReadOnlyList<CompraEntity> compras,
        IReadOnlyList<SorteoEntity> sorteos)
    {
        // Runs before the time is read below, so rows use the selection that fits the loaded
        // draws. If the selection changes here, OnHorarioSeleccionadoChanged runs and executes
        // CargarCommand.
        ActualizarHorariosDisponibles(sorteos);

        Grupos.Clear();
        ComprasPorFila.Clear();
        SorteosPorFila.Clear();

        var horario = HorarioSeleccionado;
        // A draw is listed only if it is in the group, is available on the date, and its trimmed
        // time equals the selection ignoring case; draws with no time never match.
        var sorteosGrupo = sorteos
            .Where(PerteneceAlGrupo)
            .Where(s => SorteosOficialesService.EstaDisponibleEnFecha(s, FechaSeleccionada.Date))
            .Where(s => string.Equals(NormalizarHorario(s.HoraResultado), horario, StringComparison.OrdinalIgnoreCase))
            .OrderBy(OrdenPaisSorteo)
            .ThenBy(OrdenJuego)
            .ThenBy(s => s.Nombre)
            .ToList();

        var filas = new List<ResumenDiarioFila>();
        // Ids of purchases already placed in a draw row, so the pass below does not count them
        // twice.
        var comprasUsadas = new HashSet<int>();

        foreach (var sorteo in sorteosGrupo)
        {
            var comprasSorteo = compras.Where(c => CoincideConSorteo(c, sorteo)).ToList();
            foreach (var compra in comprasSorteo)
            {
                comprasUsadas.Add(compra.Id);
            }

            filas.Add(CrearFila(sorteo, comprasSorteo));
        }

        // Compras sin un sorteo ya listado: se agrupan por país, juego y sorteo,
        // y se filtran por el horario activo (del sorteo o deducido del nombre).
        var porDeduccion = compras
            .Where(c => !comprasUsadas.Contains(c.Id))
            .Where(CompraPerteneceAlGrupo)
            .Where(c =>
            {
                // Searches the full draw list, not only the filtered draws, so a purchase whose
                // draw is unavailable today still uses that draw's time; the time is inferred from
                // the name only when none is found.
                var h = BuscarSorteoCompra(c, sorteos)?.HoraResultado;
                if (string.IsNullOrWhiteSpace(h)) h = InferirHorarioDesdeNombre(c.Sorteo);
                return string.Equals(NormalizarHorario(h), horario, StringComparison.OrdinalIgnoreCase);
            })
            .GroupBy(c => new
            {
                Pais = PaisCompra(c),
                Juego = NombreJuego(c),
                c.Sorteo,
                c.EsTica,
                c.EsHonduras,
                c.EsSalvador,
                c.EsParley,
                c.EsJuegaFecha,
            })
            .ToList();

        foreach (var grupo in porDeduccion)
        {
            // May be null, in which case the row has no entry in SorteosPorFila and its API code
            // is derived from the game name.
            var sorteoEncontrado = BuscarSorteoGrupo(
                grupo.Key.Sorteo, grupo.Key.EsTica, grupo.Key.EsHonduras,
                grupo.Key.EsSalvador, grupo.Key.EsParley, grupo.Key.EsJuegaFecha,
                sorteos);

            filas.Add(CrearFilaDesdeCompras(
                grupo.ToList(),
                sorteoEncontrado,
                grupo.Key.Pais,
                grupo.Key.Juego,
                grupo.Key.Sorteo,
                horario));
        }

        // Draw rows and deduced rows are merged and then sorted together by country, then game
        // rank, then draw name.
        filas = filas
            .OrderBy(f => OrdenPais(f.Pais))
            .ThenBy(f => OrdenJuegoNombre(f.Juego))
            .ThenBy(f => f.Sorteo)
            .ToList();

        // Net sale, total and profit texts all come from non-annulled sales; only VentaBruta
        // includes annulled amounts.
        var grupoResumen = new ResumenDiarioGrupo
        {
            Pais = $"{GrupoSeleccionado} · {HorarioLegible(horario)}",
            Bandera = GrupoSeleccionado == GrupoCr ? "CR" : "NI/HN/SV",
            VentaBruta = filas.Sum(f => f.VentaBruta),
            VentaNeta = filas.Sum(f => f.Venta),
            Tickets = filas.Sum(f => f.Tickets),
            TotalTexto = FormatearMonto(filas.Sum(f => f.Venta)),
            VentaBrutaTexto = FormatearMonto(filas.Sum(f => f.VentaBruta)),
            GananciaTexto = FormatearMonto(filas.Sum(f => f.Venta)),
            IsExpanded = true
        };

        foreach (var fila in filas)
        {
            grupoResumen.Filas.Add(fila);
        }

        Grupos.Add(grupoResumen);

        TicketsValidos  = filas.Sum(f => f.Tickets);
        TicketsAnulados = filas.Sum(f => f.Anulados);

        var montoValido   = filas.Sum(f => f.Venta);
        var montoAnulado  = filas.Sum(f => f.MontoAnulado);

        // Gross is rebuilt as valid plus annulled, e.g. 500 valid and 200 annulled give 700.
        TotalVentaBruta = FormatearMonto(montoValido + montoAnulado);
        TotalVendido    = FormatearMonto(montoValido);
        TotalAnulado    = FormatearMonto(montoAnulado);
        TotalGanancia   = FormatearMonto(montoValido);
        // A zero total counts as positive.
        GananciaPositiva = montoValido >= 0;
    }

    private ResumenDiarioFila CrearFila(SorteoEntity sorteo, List<CompraEntity> compras)
    {
        var pais    = PaisSorteo(sorteo);
        var juego   = NombreJuegoSorteo(sorteo);
        // The row's time comes from the draw itself, whereas deduced rows get the active time.
        var horario = NormalizarHorario(sorteo.HoraResultado);
        return CrearFilaDesdeCompras(compras, sorteo, pais, juego, sorteo.Nombre, horario);
    }

    private ResumenDiarioFila CrearFilaDesdeCompras(
        List<CompraEntity> compras,
        SorteoEntity? sorteo,
        string pais,
        string juego,
        string nombreSorteo,
        string horario)
    {
        // Each purchase counts once, by its annulled flag. Example: valid 500 and annulled 200
        // give Venta 500, MontoAnulado 200, VentaBruta 700, Tickets 1, Anulados 1.
        var venta        = compras.Where(c => !c.EsAnulada).Sum(c => ParsearMonto(c.Monto));
        var montoAnulado = compras.Where(c =>  c.EsAnulada).Sum(c => ParsearMonto(c.Monto));
        var ventaBruta   = venta + montoAnulado;

        var fila = new ResumenDiarioFila
        {
            Juego = juego,
            Sorteo = nombreSorteo,
            Horario = horario,
            Tickets = compras.Count(c => !c.EsAnulada),
            Anulados = compras.Count(c => c.EsAnulada),
            VentaBruta = ventaBruta,
            Venta = venta,
            MontoAnulado = montoAnulado,
            VentaBrutaTexto = FormatearMonto(ventaBruta),
            VentaTexto      = FormatearMonto(venta),
            GananciaTexto   = FormatearMonto(venta),
            Pais = pais,
            CodigoApi = sorteo?.CodigoApi ?? CodigoJuegoDesdeNombre(juego, pais),
        };

        // Keyed by the row object, so later lookups need the same instance that is added to the
        // group.
        ComprasPorFila[fila] = compras;
        if (sorteo is not null)
        {
            SorteosPorFila[fila] = sorteo;
        }

        return fila;
    }

    private void ActualizarHorariosDisponibles(IReadOnlyList<SorteoEntity> sorteos)
    {
        var horariosBase = GrupoSeleccionado == GrupoCr ? HorariosCrBase : HorariosNiHnBase;
        var horariosSorteos = sorteos
            .Where(PerteneceAlGrupo)
            .Where(s => SorteosOficialesService.EstaDisponibleEnFecha(s, FechaSeleccionada.Date))
            .Select(s => NormalizarHorario(s.HoraResultado))
            .Where(h => !string.IsNullOrWhiteSpace(h))
            .Distinct()
            .OrderBy(h => h)
            .ToList();

        // The base list is used only when no draw yields a time, so the result is never empty.
        var horarios = horariosSorteos.Count > 0 ? horariosSorteos : horariosBase.ToList();

        // Order matters here: the same times in a different order still go through the update.
        if (HorariosDisponibles.SequenceEqual(horarios))
            return;

        var horarioAnterior = HorarioSeleccionado;

        // Runs backwards so RemoveAt does not shift the indices still to be visited; times in both
        // lists are left in place.
        for (var i = HorariosDisponibles.Count - 1; i >= 0; i--)
        {
            if (!horarios.Contains(HorariosDisponibles[i]))
                HorariosDisponibles.RemoveAt(i);
        }

        foreach (var horario in horarios)
        {
            if (HorariosDisponibles.Contains(horario))
                continue;

            // Inserts before the first entry that is not ordinally smaller, so zero-padded "HH:mm"
            // values stay in time order, e.g. "13:00" lands between "11:00" and "15:00".
            var indice = 0;
            while (indice < HorariosDisponibles.Count
                   && string.CompareOrdinal(HorariosDisponibles[indice], horario) < 0)
            {
                indice++;
            }

            HorariosDisponibles.Insert(indice, horario);
        }

        // The earlier time is kept if it is still offered; otherwise the first time is chosen.
        HorarioSeleccionado = HorariosDisponibles.Contains(horarioAnterior)
            ? horarioAnterior
            : HorariosDisponibles.FirstOrDefault() ?? string.Empty;

        SubtituloFiltro = $"{GrupoSeleccionado} · {HorarioLegible(HorarioSeleccionado)}";
    }

    /// <summary>
    /// Draws with EsTica belong to Costa Rica and all others belong to the combined group, whatever
    /// their Honduras or Salvador flags.
    /// </summary>
    private bool PerteneceAlGrupo(SorteoEntity sorteo) =>
        GrupoSeleccionado == GrupoCr ? sorteo.EsTica : !sorteo.EsTica;

    private bool CompraPerteneceAlGrupo(CompraEntity compra) =>
        GrupoSeleccionado == GrupoCr ? compra.EsTica : !compra.EsTica;

    /// <summary>
    /// Matches on name and the flags listed here. EsParley on the purchase is compared with
    /// EsJuega3 on the draw.
    /// </summary>
    private static bool CoincideConSorteo(CompraEntity compra, SorteoEntity sorteo) =>
        compra.Sorteo == sorteo.Nombre
        && compra.EsTica == sorteo.EsTica
        && compra.EsHonduras == sorteo.EsHonduras
        && compra.EsSalvador == sorteo.EsSalvador
        && compra.EsParley == sorteo.EsJuega3
        && compra.EsJuegaFecha == sorteo.EsJuegaFecha;

    /// <summary>
    /// Used only to find a time for purchases that no listed draw took.
    /// </summary>
    private static SorteoEntity? BuscarSorteoCompra(CompraEntity compra, IReadOnlyList<SorteoEntity> sorteos) =>
        BuscarSorteoGrupo(
            compra.Sorteo, compra.EsTica, compra.EsHonduras,
            compra.EsSalvador, compra.EsParley, compra.EsJuegaFecha,
            sorteos);

    /// <summary>
    /// Compares the same flags as CoincideConSorteo. When several draws match, the first one in
    /// list order is returned.
    /// </summary>
    private static SorteoEntity? BuscarSorteoGrupo(
        string nombre, bool esTica, bool esHonduras, bool esSalvador,
        bool esParley, bool esJuegaFecha,
        IReadOnlyList<SorteoEntity> sorteos) =>
        sorteos.FirstOrDefault(s =>
            s.Nombre == nombre
            && s.EsTica == esTica
            && s.EsHonduras == esHonduras
            && s.EsSalvador == esSalvador
            && s.EsJuega3 == esParley
            && s.EsJuegaFecha == esJuegaFecha);

    /// <summary>
    /// EsTica is checked first, so it wins over the other flags; a draw with no flag counts as
    /// Nicaragua.
    /// </summary>
    private static string PaisSorteo(SorteoEntity sorteo) =>
        sorteo.EsTica ? GrupoCr
        : sorteo.EsHonduras ? "Honduras"
        : sorteo.EsSalvador ? "El Salvador"
        : "Nicaragua";

    private static string PaisCompra(CompraEntity compra) =>
        compra.EsTica ? GrupoCr
        : compra.EsHonduras ? "Honduras"
        : compra.EsSalvador ? "El Salvador"
        : "Nicaragua";

    private static string NombreJuegoSorteo(SorteoEntity sorteo)
    {
        // Juega 3 takes priority over Juega Fecha when a draw has both flags.
        if (sorteo.EsJuega3) return "Juega 3";
        if (sorteo.EsJuegaFecha) return "Juega Fecha";

        return sorteo.EsTica ? "Nuevos Tiempos"
            : sorteo.EsHonduras ? "La Diaria"
            : sorteo.EsSalvador ? "La Diaria"
            : "Diaria";
    }

    private static int OrdenPaisSorteo(SorteoEntity sorteo) =>
        OrdenPais(PaisSorteo(sorteo));

    private static int OrdenJuego(SorteoEntity sorteo) =>
        OrdenJuegoNombre(NombreJuegoSorteo(sorteo));

    /// <summary>
    /// The daily games of every country share rank 0; unknown names sort last with 3.
    /// </summary>
    private static int OrdenJuegoNombre(string juego) => juego switch
    {
        "Diaria" or "La Diaria" or "Nuevos Tiempos" => 0,
        "Juega Fecha" => 1,
        "Juega 3"     => 2,
        _             => 3,
    };

    private static string CodigoJuegoDesdeNombre(string juego, string pais) => juego switch
    {
        "Juega 3"     => pais == GrupoCr ? "monazos3" : "juega3",
        "Juega Fecha" => "fechas",
        _             => pais == GrupoCr ? "juegatica" : "diaria",
    };

    private static string NormalizarHorario(string? horario) =>
        string.IsNullOrWhiteSpace(horario) ? string.Empty : horario.Trim();

    private static string HorarioLegible(string horario)
    {
        // Text that does not parse, such as an empty string, is returned unchanged.
        if (!TimeSpan.TryParse(horario, out var valor))
            return horario;

        // Example: "19:30" has 19 hours, which gives PM, and 19 % 12 = 7, so the result is "7:30
        // PM"; "12:00" gives 0, shown as 12, so "12:00 PM".
        var sufijo = valor.Hours < 12 ? "AM" : "PM";
        var hora12 = valor.Hours % 12;
        if (hora12 == 0) hora12 = 12;
        return $"{hora12}:{valor.Minutes:00} {sufijo}";
    }

    private static string InferirHorarioDesdeNombre(string nombre)
    {
        // The first check that matches wins, so the order decides. For example, "diaria 3pm" fails
        // the "4:30", "7:30" and "11" checks and gives "15:00". A name with no match gives an
        // empty string, and that purchase is left out.
        var texto = nombre.ToLowerInvariant();
        if (texto.Contains("4:30"))  return "16:30";
        if (texto.Contains("7:30"))  return "19:30";
        if (texto.Contains("11"))    return "11:00";
        if (texto.Contains("3pm") || texto.Contains("15")) return "15:00";
        if (texto.Contains("6pm") || texto.Contains("18")) return "18:00";
        if (texto.Contains("9pm") || texto.Contains("21")) return "21:00";
        if (texto.Contains("1pm") || texto.Contains("13")) return "13:00";
        return string.Empty;
    }

    partial void OnGrupoSeleccionadoChanged(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return;

        // With no draws this switches to the new group's base times, and the load that follows
        // recomputes them from the draws.
        ActualizarHorariosDisponibles([]);
        CargarCommand.Execute(null);
    }

    partial void OnHorarioSeleccionadoChanged(string value)
    {
        // An empty selection does not reload.
        if (string.IsNullOrWhiteSpace(value))
            return;

        SubtituloFiltro = $"{GrupoSeleccionado} · {HorarioLegible(value)}";
        CargarCommand.Execute(null);
    }
}
