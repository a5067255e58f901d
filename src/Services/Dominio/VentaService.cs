/*
 * Records sales of numbers 00–99 for a named draw and a set of country flags. Each request is
 * checked against the draw's closure state, per-number blocks and per-number limits. The running
 * totals for every number are then rewritten, a purchase record is stored and the invoice counter
 * advances. RegistrarVentaAsync does all of this in one call, while ValidarVentaAsync,
 * PrepararCompraAsync and GuardarCompraConfirmadaAsync split the same work into check, build and
 * save steps. Purchases carry their lines as grouped text such as "100 x 05-06;", written by
 * ConcatenarVentas and read back by ParsearVentasRaw, and that text also drives the 32-column
 * ticket. When a database is supplied, the save steps run between an explicit BEGIN and COMMIT on
 * its connection and are rolled back when any of them throws.
 */
using TiemposMaui.Data;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Mappers;

namespace TiemposMaui.Services.Dominio;

/// <summary>
/// Keeps no state between calls beyond the injected services; the invoice counter lives in
/// configuration and is copied into the session after each save.
/// </summary>
public sealed class VentaService : IVentaService
{
    /// <summary>
    /// Numbers run from 0 to CantidadNumeros - 1. The constant also sizes each rewritten totals
    /// list and is the divisor that turns a percentage limit into an amount.
    /// </summary>
    private const int CantidadNumeros = 100; // 00 a 99

    /// <summary>
    /// Per-number running totals, kept as separate lists for plain and reventado amounts for each
    /// draw name and combination of country flags.
    /// </summary>
    private readonly IAcumuladoRepository _acumulados;
    private readonly IRestriccionRepository _restricciones;
    private readonly ICompraRepository _compras;
    private readonly IConfiguracionService _configuracion;
    private readonly ISessionState _sesion;
    private readonly ISorteoRepository _sorteos;
    /// <summary>
    /// When null, totals are saved through the repository with no transaction; when set, its
    /// connection carries BEGIN, the delete and insert of totals, and COMMIT or ROLLBACK.
    /// </summary>
    private readonly ITiemposDatabase? _database;

    /// <summary>
    /// Builds the service without a database, so both save paths write totals through
    /// IAcumuladoRepository.GuardarListaAsync and open no transaction.
    /// </summary>
    public VentaService(
        IAcumuladoRepository acumulados,
        IRestriccionRepository restricciones,
        ICompraRepository compras,
        IConfiguracionService configuracion,
        ISessionState sesion,
        ISorteoRepository sorteos)
        : this(acumulados, restricciones, compras, configuracion, sesion, sorteos, database: null)
    {
    }

    public VentaService(
        IAcumuladoRepository acumulados,
        IRestriccionRepository restricciones,
        ICompraRepository compras,
        IConfiguracionService configuracion,
        ISessionState sesion,
        ISorteoRepository sorteos,
        ITiemposDatabase? database)
    {
        _acumulados = acumulados;
        _restricciones = restricciones;
        _compras = compras;
        _configuracion = configuracion;
        _sesion = sesion;
        _sorteos = sorteos;
        _database = database;
    }

    /// <summary>
    /// Validates and saves in one pass. A first call with confirmadaPorUsuario false returns
    /// RequiereConfirmacion and writes nothing when some line would push its number over a limit;
    /// calling again with true skips only the limit check. Blocked numbers, a closed draw, a blank
    /// draw name or an empty list are rejected either way. The country flags go to every lookup, so
    /// the same draw name is handled separately for each country.
    /// </summary>
    public async Task<ResultadoVenta> RegistrarVentaAsync(string sorteo, IReadOnlyList<Venta> ventas,
        string cliente, bool esReventado, bool confirmadaPorUsuario, bool esTica = false, bool esHonduras = false, bool esSalvador = false)
    {
        if (string.IsNullOrWhiteSpace(sorteo))
        {
            return ResultadoVenta.Rechazada("Debe seleccionar un sorteo.");
        }

        if (ventas == null || ventas.Count == 0)
        {
            return ResultadoVenta.Rechazada("No hay ventas para registrar.");
        }

        // 1) Verificar que el sorteo no esté cerrado
        var cierre = await SorteoCierreService.EvaluarAsync(_sorteos, sorteo, false, false, esTica, esHonduras, esSalvador).ConfigureAwait(false);
        // Closure is checked before any totals are read, so a closed draw returns its message
        // without touching storage.
        if (cierre.Cerrado)
        {
            return ResultadoVenta.Rechazada(cierre.Mensaje);
        }

        // 2) Obtener acumulados actuales (con toda la lista de 100)
        var acumulado = await _acumulados.ObtenerListaAsync(sorteo, false, esTica, esHonduras, esSalvador).ConfigureAwait(false);
        // Reventado totals are loaded only when the sale carries reventado amounts; otherwise the
        // empty list leaves nuevosMontosRev empty and no reventado list is saved.
        var acumuladoReventado = esReventado
            ? await _acumulados.ObtenerListaAsync(sorteo, true, esTica, esHonduras, esSalvador).ConfigureAwait(false)
            : new List<AcumuladoNumeroEntity>();

        // 3) Obtener restricciones aplicables
        var sorteoObj = await ObtenerSorteoAsync(sorteo, esTica, esHonduras, esSalvador).ConfigureAwait(false);
        // Restrictions are filtered by country name, game name, draw name and the draw's result
        // hour; when no matching draw is found an empty hour is passed.
        var restricciones = await _restricciones.ObtenerAplicablesAsync(
            PaisVenta(esTica, esHonduras, esSalvador), 
            JuegoVenta(esTica, esHonduras, esSalvador),
            sorteo, 
            sorteoObj?.HoraResultado ?? string.Empty).ConfigureAwait(false);
        
        // Total de la lista: acumulado actual más las ventas nuevas.
        var totalLista = acumulado.Sum(a => a.Monto) + ventas.Sum(v => v.Monto);

        // 4) Validar límites + ventas rechazadas por tener el número bloqueado ('0')
        var fueraDeLimite = new System.Text.StringBuilder();
        var fueraRechazados = new System.Text.StringBuilder();

        // Starting totals keyed by number. ToDictionary throws if the stored list holds the same
        // number twice, and numbers missing from it count as 0 below.
        var nuevosMontos = acumulado.ToDictionary(a => a.Numero, a => a.Monto);
        var nuevosMontosRev = acumuladoReventado.ToDictionary(a => a.Numero, a => a.Monto);

        foreach (var venta in ventas)
        {
            // An out-of-range number ends the whole request at once, even when earlier lines were
            // already collected as blocked or over limit.
            if (venta.Numero < 0 || venta.Numero > 99)
            {
                return ResultadoVenta.Rechazada($"Número inválido: {venta.Numero}.");
            }

            // Número bloqueado ('0', 'B', 'b' o "bloqueado"): no se acepta la venta.
            var restriccion = restricciones.FirstOrDefault(r => r.Numero == venta.Numero);
            // A block takes precedence over any limit. The line is collected and skipped, so its
            // amount never reaches the totals, and any blocked line rejects the whole sale
            // afterwards.
            if (restriccion != null && (restriccion.MontoTexto == "0" || restriccion.MontoTexto == "B" || restriccion.MontoTexto == "b" || restriccion.MontoTexto == "bloqueado"))
            {
                fueraRechazados.Append(venta.Numero).Append('-');
                continue;
            }

            // Lines are added onto the running dictionary, so lines for the same number add up.
            // With a stored 300 and two lines of 200 and 100 on number 7, the second line is
            // checked against 600.
            var actual = nuevosMontos.TryGetValue(venta.Numero, out var m) ? m : 0m;
            var proyectado = actual + venta.Monto;
            var limite = ObtenerRestriccion(restricciones, venta.Numero, totalLista);
            // A limit of 0 means unrestricted, which is also what ObtenerRestriccion returns for a
            // number with no restriction row. Once the user has confirmed, every line that is not
            // blocked is accepted.
            if (!confirmadaPorUsuario && limite > 0 && proyectado > limite)
            {
                fueraDeLimite.Append(venta.Numero).Append('-');
            }
            else
            {
                // Only accepted lines update the totals; a line over the limit leaves its number's
                // total unchanged, so later lines for that number are compared with the last
                // accepted value.
                nuevosMontos[venta.Numero] = proyectado;

                // Reventado amounts have no limit of their own and are added only when the plain
                // line is accepted.
                if (esReventado)
                {
                    var actualRev = nuevosMontosRev.TryGetValue(venta.Numero, out var r) ? r : 0m;
                    var proyectadoRev = actualRev + venta.Reventado;
                    nuevosMontosRev[venta.Numero] = proyectadoRev;
                }
            }
        }

        // Blocks are reported before limits, so a request with both is rejected outright instead
        // of offering confirmation. Numbers are joined with '-' and the trailing dash is trimmed.
        if (fueraRechazados.Length > 0)
        {
            return ResultadoVenta.Rechazada("Esta venta no se puede realizar: " + fueraRechazados.ToString().TrimEnd('-'));
        }

        if (fueraDeLimite.Length > 0)
        {
            return ResultadoVenta.RequiereConfirmacion(
                "Esta venta sobrepasa el monto de " + fueraDeLimite.ToString().TrimEnd('-') + " ¿Desea realizarla?");
        }

        // 6) Persistir la compra y los acumulados
        SQLite.SQLiteAsyncConnection? conexion = null;
        // The transaction is an explicit BEGIN on the shared connection. The total rewrites below
        // receive the same connection, so their delete and insert fall inside it.
        if (_database != null)
        {
            conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
            await conexion.ExecuteAsync("BEGIN TRANSACTION").ConfigureAwait(false);
        }

        try
        {
            // Each list is rewritten whole from nuevosMontos rather than updated number by number.
            await GuardarAcumuladoAsync(
                sorteo, acumulado, nuevosMontos, esReventado: false, esTica, esHonduras, esSalvador, conexion).ConfigureAwait(false);
            if (esReventado)
            {
                await GuardarAcumuladoAsync(
                    sorteo, acumuladoReventado, nuevosMontosRev, esReventado: true, esTica, esHonduras, esSalvador, conexion).ConfigureAwait(false);
            }

            // The purchase is built before the counter is incremented, so it carries the invoice
            // number currently stored in configuration.
            var compra = await ConstruirCompraAsync(sorteo, ventas, cliente, esReventado, esTica, esHonduras, esSalvador).ConfigureAwait(false);
            // Uuid is assigned after construction, in the hyphenated 36-character form.
            compra.Uuid = Guid.NewGuid().ToString("D");
            await _compras.AgregarAsync(compra.ToEntity(esAnulada: false, esParley: false, esJuegaFecha: false, esTica, esHonduras, esSalvador)).ConfigureAwait(false);

            // Se persiste el próximo consecutivo de factura.
            var facturaActual = await _configuracion.ObtenerNumeroFacturaAsync().ConfigureAwait(false);
            // Read, increment, write. With a stored 41, the sale just built keeps 41, and 42 is
            // stored and copied into the session for the next sale.
            var siguienteFactura = facturaActual + 1;
            await _configuracion.EstablecerNumeroFacturaAsync(siguienteFactura).ConfigureAwait(false);
            _sesion.NumeroFactura = siguienteFactura;

            if (conexion != null)
            {
                // COMMIT is reached only when every step above finished without throwing.
                await conexion.ExecuteAsync("COMMIT").ConfigureAwait(false);
            }

            return ResultadoVenta.Exitosa(compra);
        }
        catch (Exception)
        {
            // A failed ROLLBACK is swallowed so that the bare throw rethrows the original
            // exception with its stack trace.
            if (conexion != null)
            {
                try
                {
                    await conexion.ExecuteAsync("ROLLBACK").ConfigureAwait(false);
                }
                catch
                {
                    // Ignorar
                }
            }
            throw;
        }
    }

    /// <summary>
    /// Turns a restriction's text into a per-number ceiling. A missing row defaults to "0", which
    /// parses to 0 and so means no limit; blank or unparseable text also gives 0. Text with '%' is
    /// a share of totalLista, the stored total plus every line in the request, including lines
    /// later blocked. With totalLista 5000 and "10%", the ceiling is 5000 * 10 / 100 = 500. Any
    /// other text is read as a plain invariant-culture amount.
    /// </summary>
    private static decimal ObtenerRestriccion(IReadOnlyList<RestriccionEntity> restricciones, int numero, decimal totalLista)
    {
        var textoMonto = restricciones.FirstOrDefault(r => r.Numero == numero)?.MontoTexto ?? "0";
        if (string.IsNullOrWhiteSpace(textoMonto))
        {
            return 0m;
        }

        if (textoMonto.Contains('%'))
        {
            // Porcentaje sobre el total de la lista.
            var porcentajeStr = textoMonto.TrimEnd('%');
            // Only trailing '%' signs are removed, and the remainder must parse as an invariant
            // number, so "12.5%" reads as 12.5.
            if (!decimal.TryParse(porcentajeStr, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var porcentaje))
            {
                return 0m;
            }
            // Total * porcentaje / 100.
            return totalLista * porcentaje / CantidadNumeros;
        }

        return decimal.TryParse(textoMonto, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var monto)
            ? monto
            : 0m;
    }

    /// <summary>
    /// Loads every draw and picks the first whose name and all three country flags match exactly,
    /// leaving out Juega3 and Juega Fecha draws; returns null when none match.
    /// </summary>
    private async Task<SorteoEntity?> ObtenerSorteoAsync(string sorteo, bool esTica, bool esHonduras, bool esSalvador)
    {
        var sorteos = await _sorteos.ObtenerTodosAsync().ConfigureAwait(false);
        return sorteos.FirstOrDefault(s =>
            s.Nombre == sorteo &&
            s.EsTica == esTica &&
            s.EsHonduras == esHonduras &&
            s.EsSalvador == esSalvador &&
            !s.EsJuega3 && !s.EsJuegaFecha);
    }

    // País usado para filtrar restricciones.
    private static string PaisVenta(bool esTica, bool esHonduras, bool esSalvador) => esTica
        ? "Costa Rica"
        : (esHonduras ? "Honduras" : (esSalvador ? "El Salvador" : "Nicaragua"));

    /// <summary>
    /// Game name sent with the country when filtering restrictions. The flags are tested with Tica
    /// first and then Honduras or Salvador, so the first true flag decides, and all false gives
    /// "Diaria".
    /// </summary>
    private static string JuegoVenta(bool esTica, bool esHonduras, bool esSalvador) => esTica
        ? "Nuevos Tiempos"
        : (esHonduras || esSalvador ? "La Diaria" : "Diaria");

    /// <summary>
    /// Replaces a whole totals list with exactly CantidadNumeros rows, one per number from 0 to 99.
    /// Each amount comes from nuevosMontos, with 0 for absent numbers, so keys outside 0–99 are not
    /// written. Without a connection the repository saves the list; with one, the matching rows are
    /// deleted and the new rows inserted on that connection, inside the caller's transaction.
    /// </summary>
    private async Task GuardarAcumuladoAsync(string sorteo, IReadOnlyList<AcumuladoNumeroEntity> lista,
        IReadOnlyDictionary<int, decimal> nuevosMontos, bool esReventado, bool esTica, bool esHonduras, bool esSalvador, SQLite.SQLiteAsyncConnection? conexion)
    {
        var actualizada = new List<AcumuladoNumeroEntity>(CantidadNumeros);
        for (var i = 0; i < CantidadNumeros; i++)
        {
            var monto = nuevosMontos.TryGetValue(i, out var m) ? m : 0m;
            actualizada.Add(new AcumuladoNumeroEntity
            {
                Sorteo = sorteo,
                Numero = i,
                Monto = monto,
                EsReventado = esReventado,
                EsTica = esTica,
                EsHonduras = esHonduras,
                EsSalvador = esSalvador
            });
        }

        if (conexion == null)
        {
            await _acumulados.GuardarListaAsync(sorteo, esReventado, actualizada, esTica, esHonduras, esSalvador).ConfigureAwait(false);
        }
        else
        {
            // Booleans are passed as 1 or 0, the integer form SQLite keeps them in. The filter
            // covers draw, reventado kind and all three country flags, so other lists stay
            // untouched.
            await conexion.ExecuteAsync("DELETE FROM AcumuladosNumero WHERE Sorteo = ? AND EsReventado = ? AND EsTica = ? AND EsHonduras = ? AND EsSalvador = ?", sorteo, esReventado ? 1 : 0, esTica ? 1 : 0, esHonduras ? 1 : 0, esSalvador ? 1 : 0).ConfigureAwait(false);
            await conexion.InsertAllAsync(actualizada).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Assembles the purchase and its ticket text from configuration and the request without saving
    /// anything. The invoice number, currency sign, numbers per group and seller are read from
    /// configuration on each call, and both date fields come from the local clock at build time.
    /// </summary>
    private async Task<Compra> ConstruirCompraAsync(string sorteo, IReadOnlyList<Venta> ventas,
    string cliente, bool esReventado, bool esTica = false, bool esHonduras = false, bool esSalvador = false)
    {
        var signo = await _configuracion.ObtenerSignoMonedaAsync().ConfigureAwait(false);
        var numerosPorFila = await _configuracion.ObtenerNumerosPorFilaAsync().ConfigureAwait(false);
        var numFactura = (await _configuracion.ObtenerNumeroFacturaAsync().ConfigureAwait(false)).ToString();

        string vendedor = await _configuracion.ObtenerVendedorAsync().ConfigureAwait(false);
        DateTime ahora = DateTime.Now;

        // Agrupar números seguidos con el mismo monto en una sola jugada
        string ventasConcat = ConcatenarVentas(ventas, v => v.Monto, filasMaximas: numerosPorFila);
        // Reventado text is built only when the flag is set, and since the selector reads
        // Reventado, only lines with a positive reventado amount appear in it.
        string reventadosConcat = esReventado ? ConcatenarVentas(ventas, v => v.Reventado, filasMaximas: numerosPorFila) : string.Empty;

        decimal montoTotal = ventas.Sum(v => v.Monto);
        decimal montoReventado = ventas.Sum(v => v.Reventado);
        // With sign "$", lines summing to 300 and reventado summing to 50, the text is "$300+50";
        // with no reventado the suffix is left off.
        string montoTexto = $"{signo}{montoTotal}" + (montoReventado > 0 ? $"+{montoReventado}" : string.Empty);
        
        string fechaSorteo = ahora.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
        string fechaReal = ahora.ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

        // The configured seller wins; the session's seller is used only when configuration returns
        // an empty value.
        string vendedorFinal = string.IsNullOrEmpty(vendedor) ? _sesion.Vendedor : vendedor;

        // Mapeo estándar para texto de ticket
        var juegoTicket = esTica ? "Juega Tica" : (esHonduras ? "Juega Honduras" : (esSalvador ? "Juega SV" : "Diaria"));
        // The ticket is rendered from the same grouped strings stored on the purchase, with
        // esParley false, so the payout multiplier comes from the draw or the non-parley default.
        var textoTicketMaquina = await GenerarTextoTicketGenericoAsync(
            _configuracion, _sorteos, numFactura, juegoTicket, sorteo, vendedorFinal, cliente, fechaReal, ventasConcat, reventadosConcat, esReventado, false).ConfigureAwait(false);

        // VentaReventada gets a fixed header prefix that GuardarCompraConfirmadaAsync strips by
        // exact match before parsing again, so the two strings must stay identical. MontoReventado
        // is "0" when no reventado was sold.
        return new Compra
        {
            NumFactura = numFactura,
            Ventas = ventasConcat,
            Monto = montoTexto,
            Sorteo = sorteo,
            Vendedor = vendedorFinal,
            Fecha = fechaSorteo,
            FechaReal = fechaReal,
            Cliente = cliente ?? string.Empty,
            VentaReventada = string.IsNullOrEmpty(reventadosConcat) ? string.Empty : "--------REV-------- \n      " + reventadosConcat,
            MontoReventado = montoReventado > 0 ? montoReventado.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0",
            Text = textoTicketMaquina,
            EsTica = esTica,
            EsHonduras = esHonduras,
            EsSalvador = esSalvador
        };
    }

    private static string ConcatenarVentas(IReadOnlyList<Venta> ventas, Func<Venta, decimal> selector, int filasMaximas)
    {
        var sb = new System.Text.StringBuilder();

        decimal? montoActual = null;
        var contadorFila = 0;

        foreach (var venta in ventas)
        {
            var monto = selector(venta);
            // Lines whose selected amount is zero or less are left out. A skipped line does not
            // reset the open group, so its neighbours can still merge.
            if (monto <= 0)
            {
                continue;
            }

            // Numbers are written with two digits, so 5 becomes "05".
            var chapa = venta.Numero.ToString("00", System.Globalization.CultureInfo.InvariantCulture);

            if (montoActual.HasValue && monto == montoActual.Value && contadorFila < filasMaximas)
            {
                // Drops the group's trailing ';' so the number joins the open group, then the ';'
                // is appended again.
                sb.Length--;
                sb.Append('-').Append(chapa).Append(';');
                contadorFila++;
            }
            else
            {
                // Amounts use the invariant culture, so ParsearVentasRaw can read them back with
                // '.' as the decimal point.
                sb.Append(monto.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(" x ").Append(chapa).Append(';');
                montoActual = monto;
                contadorFila = 1;
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Swaps each group into "numbers x amount" form: "100 x 05-06;50 x 07;" becomes "05-06 x
    /// 100;07 x 50;". Groups without exactly one " x " are kept as they are, and non-empty output
    /// always ends with ';'.
    /// </summary>
    public static string InvertirFormatoVentas(string ventasConcat)
    {
        if (string.IsNullOrWhiteSpace(ventasConcat)) return string.Empty;
        var jugadas = ventasConcat.Split(';', StringSplitOptions.RemoveEmptyEntries);
        var invertidas = new List<string>();
        foreach (var j in jugadas)
        {
            var pts = j.Split(new[] { " x " }, StringSplitOptions.None);
            if (pts.Length == 2)
            {
                invertidas.Add(pts[1] + " x " + pts[0]);
            }
            else
            {
                invertidas.Add(j);
            }
        }
        return string.Join(";", invertidas) + ";";
    }

    /// <summary>
    /// Keeps only digits, '.', ',' and '-' and parses the rest in the invariant culture, where ','
    /// groups thousands and '.' marks decimals, so "$1,250.50" gives 1250.50. Empty or unparseable
    /// text gives 0.
    /// </summary>
    public static decimal ParsearMontoMoneda(string texto)
    {
        if (string.IsNullOrEmpty(texto)) return 0m;
        var sb = new System.Text.StringBuilder();
        foreach (var c in texto)
        {
            if (char.IsDigit(c) || c == '.' || c == ',' || c == '-')
            {
                sb.Append(c);
            }
        }
        return decimal.TryParse(sb.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var m) ? m : 0m;
    }

    /// <summary>
    /// Centers by left padding only, after trimming. A 10-character text in 32 columns gets (32 -
    /// 10) / 2 = 11 spaces, and odd differences round down. Text as wide as ancho or wider is
    /// returned trimmed but not cut.
    /// </summary>
    public static string Centrar(string texto, int ancho = 32)
    {
        if (string.IsNullOrEmpty(texto)) return string.Empty;
        texto = texto.Trim();
        if (texto.Length >= ancho) return texto;
        var espacios = (ancho - texto.Length) / 2;
        return new string(' ', espacios) + texto;
    }

    /// <summary>
    /// Reverses ConcatenarVentas: "100 x 05-06;50 x 07;" yields ("05", 100), ("06", 100) and ("07",
    /// 50). Numbers stay as text, keeping leading zeros and any "day/month" form. A token without
    /// exactly one " x ", or whose amount does not parse, is dropped without error.
    /// </summary>
    public static List<(string Numero, decimal Monto)> ParsearVentasRaw(string crudo)
    {
        var list = new List<(string, decimal)>();
        if (string.IsNullOrWhiteSpace(crudo)) return list;
        var tokens = crudo.Trim().TrimEnd(';').Split(';', StringSplitOptions.RemoveEmptyEntries);
        foreach (var t in tokens)
        {
            var pts = t.Split(new[] { " x " }, StringSplitOptions.None);
            if (pts.Length == 2)
            {
                // Currency signs are stripped. If both ',' and '.' appear, ',' is taken as a
                // thousands separator and removed, so "1,250.50" becomes 1250.50; a lone ',' is
                // taken as the decimal point, so "2,5" becomes 2.5.
                var mStr = pts[0].Replace("C$", "").Replace("¢", "").Replace("$", "").Replace("₡", "").Trim();
                if (mStr.Contains(",") && mStr.Contains(".")) mStr = mStr.Replace(",", "");
                else if (mStr.Contains(",")) mStr = mStr.Replace(",", ".");
                if (decimal.TryParse(mStr, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var m))
                {
                    var nums = pts[1].Split('-', StringSplitOptions.RemoveEmptyEntries);
                    foreach (var n in nums)
                    {
                        list.Add((n, m));
                    }
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Normalizes a stored timestamp to "dd-MM-yyyy hh:mm:ss tt", a 12-hour form with an AM/PM
    /// marker. It tries the listed exact patterns, then an invariant parse, then a parse in the
    /// current culture. Text that none of them accept is returned unchanged, and blank input gives
    /// an empty string.
    /// </summary>
    public static string FormatearFecha(string fechaRealRaw)
    {
        if (string.IsNullOrWhiteSpace(fechaRealRaw)) return string.Empty;
        string[] formatos = { "dd/MM/yyyy HH:mm:ss", "dd-MM-yyyy hh:mm:ss tt", "dd/MM/yyyy hh:mm:ss tt", "dd-MM-yyyy HH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy/MM/dd HH:mm:ss" };
        if (DateTime.TryParseExact(fechaRealRaw, formatos, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var fReal) ||
            DateTime.TryParse(fechaRealRaw, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out fReal) ||
            DateTime.TryParse(fechaRealRaw, out fReal))
        {
            return fReal.ToString("dd-MM-yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
        }
        return fechaRealRaw;
    }

    /// <summary>
    /// Renders a 32-column ticket: centered header lines, a column heading, one row per number with
    /// amount and payout, an optional reventado block, the total and optional footer messages. It
    /// is static and takes its services as arguments, so callers need no VentaService instance.
    /// </summary>
    public static async Task<string> GenerarTextoTicketGenericoAsync(
        IConfiguracionService configuracion,
        ISorteoRepository sorteos,
        string numFactura,
        string juego,
        string sorteoNombre,
        string vendedor,
        string cliente,
        string fechaReal,
        string ventasRaw,
        string ventaReventadaRaw,
        bool esReventado,
        bool esParley)
    {
        var encabezado = await configuracion.ObtenerTiemposAsync().ConfigureAwait(false);
        // An empty configured header falls back to a fixed name, and an empty Puesto value falls
        // back to "Central".
        if (string.IsNullOrWhiteSpace(encabezado)) encabezado = "Sorteos La Palma";

        var puesto = await configuracion.ObtenerValorAsync("Puesto", "").ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(puesto)) puesto = "Central";

        var sb = new System.Text.StringBuilder();
        sb.AppendLine(Centrar(encabezado, 32));
        sb.AppendLine(Centrar("Juego: " + juego, 32));
        sb.AppendLine(Centrar("No Venta: " + numFactura, 32));
        sb.AppendLine(Centrar("Fecha: " + FormatearFecha(fechaReal), 32));
        sb.AppendLine(Centrar("Sorteo: " + sorteoNombre, 32));
        sb.AppendLine(Centrar("Cliente: " + cliente, 32));
        sb.AppendLine(Centrar("Vendedor: " + vendedor, 32));
        sb.AppendLine(Centrar("Puesto: " + puesto, 32));
        sb.AppendLine();

        // Only the exact juego "Juega Fecha" uses the day/month layout; every other value uses the
        // number layout.
        bool esJuegaFecha = juego == "Juega Fecha";
        if (esJuegaFecha)
        {
            sb.AppendLine("Apuesta  Mes     Monto  Ganancia");
        }
        else
        {
            sb.AppendLine("Apuesta        Monto    Ganancia");
        }
        var signo = await configuracion.ObtenerSignoMonedaAsync().ConfigureAwait(false);
        decimal multiplicador;
        // Payout per unit is the draw's Primero value. Parley looks up the draw by name and then a
        // draw named "Parley"; the fixed fallbacks are 500 for parley and 80 otherwise. A line of
        // 100 with Primero 80 shows a payout of 8000.
        if (esParley)
        {
            var s = await sorteos.ObtenerPorNombreAsync(sorteoNombre).ConfigureAwait(false);
            if (s == null) s = await sorteos.ObtenerPorNombreAsync("Parley").ConfigureAwait(false);
            multiplicador = s?.Primero ?? 500;
        }
        else
        {
            var s = await sorteos.ObtenerPorNombreAsync(sorteoNombre).ConfigureAwait(false);
            multiplicador = s?.Primero ?? 80;
        }

        var ventasList = ParsearVentasRaw(ventasRaw);
        decimal totalInversion = 0m;
        foreach (var (numStr, monto) in ventasList)
        {
            // Whole amounts print with no decimals and others with two, each prefixed by the
            // currency sign.
            var mStr = (monto % 1 == 0) ? $"{signo}{monto:0}" : $"{signo}{monto:N2}";
            var gan = monto * multiplicador;
            var gStr = (gan % 1 == 0) ? $"{signo}{gan:0}" : $"{signo}{gan:N2}";

            if (esJuegaFecha)
            {
                // A Juega Fecha entry is "day/month". A missing month leaves that column empty,
                // and longer month text is cut to six characters. Columns of 9, 8, 7 and 8
                // characters fill the 32 columns.
                var partes = numStr.Split('/');
                var dia = partes[0];
                var mesComp = partes.Length > 1 ? partes[1] : string.Empty;
                var mesTrunc = mesComp.Length > 6 ? mesComp.Substring(0, 6) : mesComp;

                var diaPad = ("  " + dia).PadRight(9);
                var mesPad = (" " + mesTrunc).PadRight(8);
                var nPad = mStr.PadLeft(7);
                var gPad = gStr.PadLeft(8);
                sb.Append(diaPad).Append(mesPad).Append(nPad).Append(gPad).AppendLine();
            }
            else
            {
                // Three-digit numbers get one leading space fewer, so both forms take 9 columns;
                // with the amount padded to 11 and the payout to 12, each row is 32 wide.
                var numPad = numStr.Length == 3 ? $"  {numStr}    " : $"   {numStr}    ";
                var mPad = mStr.PadLeft(11);
                var gPad = gStr.PadLeft(12);
                sb.Append(numPad).Append(mPad).Append(gPad).AppendLine();
            }
            totalInversion += monto;
        }

        // The reventado block is printed only when the flag is set and reventado text exists, and
        // its payouts use the configured reventado multiplier instead of Primero.
        if (esReventado && !string.IsNullOrWhiteSpace(ventaReventadaRaw))
        {
            sb.AppendLine(Centrar("--------REV--------", 32));
            var strVal = await configuracion.ObtenerMultiplicadorReventadosAsync().ConfigureAwait(false);
            // If the multiplier text does not parse, factorRev stays 0 and every reventado payout
            // prints as 0.
            decimal.TryParse(strVal, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var factorRev);

            var revList = ParsearVentasRaw(ventaReventadaRaw);
            foreach (var (numStr, monto) in revList)
            {
                var numPad = numStr.Length == 3 ? $"  {numStr}    " : $"   {numStr}    ";
                var mPad = ((monto % 1 == 0) ? $"{signo}{monto:0}" : $"{signo}{monto:N2}").PadLeft(11);
                var gRev = monto * factorRev;
                var gPad = ((gRev % 1 == 0) ? $"{signo}{gRev:0}" : $"{signo}{gRev:N2}").PadLeft(12);
                sb.Append(numPad).Append(mPad).Append(gPad).AppendLine();
                // Reventado amounts are added to the same running total, so the printed Total
                // covers both blocks.
                totalInversion += monto;
            }
        }

        sb.AppendLine();
        var totalStr = (totalInversion % 1 == 0) ? $"{signo}{totalInversion:0}" : $"{signo}{totalInversion:N2}";
        sb.AppendLine(Centrar("Total: " + totalStr, 32));
        sb.AppendLine(Centrar("Valido para 1 sorteo", 32));
        sb.AppendLine(Centrar("Por favor revise su ticket", 32));

        // Mensajes adicionales
        var msg1 = await configuracion.ObtenerMensaje1Async().ConfigureAwait(false);
        var msg2 = await configuracion.ObtenerMensaje2Async().ConfigureAwait(false);

        // The dashed line is printed only when at least one message is non-blank, and blank
        // messages are skipped.
        if (!string.IsNullOrWhiteSpace(msg1) || !string.IsNullOrWhiteSpace(msg2))
        {
            sb.AppendLine("--------------------------------");
            if (!string.IsNullOrWhiteSpace(msg1))
            {
                sb.AppendLine(Centrar(msg1, 32));
            }
            if (!string.IsNullOrWhiteSpace(msg2))
            {
                sb.AppendLine(Centrar(msg2, 32));
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Runs the checks of RegistrarVentaAsync on plain amounts, in the same order and with the same
    /// messages, but writes nothing and does not check or add reventado amounts. A pass returns
    /// Exitosa with a null Compra, so the result carries no purchase.
    /// </summary>
    public async Task<ResultadoVenta> ValidarVentaAsync(string sorteo, IReadOnlyList<Venta> ventas,
        string cliente, bool esReventado, bool confirmadaPorUsuario, bool esTica = false, bool esHonduras = false, bool esSalvador = false)
    {
        if (string.IsNullOrWhiteSpace(sorteo)) return ResultadoVenta.Rechazada("Debe seleccionar un sorteo.");
        if (ventas == null || ventas.Count == 0) return ResultadoVenta.Rechazada("No hay ventas para registrar.");

        var cierre = await SorteoCierreService.EvaluarAsync(_sorteos, sorteo, false, false, esTica, esHonduras, esSalvador).ConfigureAwait(false);
        if (cierre.Cerrado)
        {
            return ResultadoVenta.Rechazada(cierre.Mensaje);
        }

        var acumulado = await _acumulados.ObtenerListaAsync(sorteo, false, esTica, esHonduras, esSalvador).ConfigureAwait(false);
        var sorteoObj = await ObtenerSorteoAsync(sorteo, esTica, esHonduras, esSalvador).ConfigureAwait(false);
        var restricciones = await _restricciones.ObtenerAplicablesAsync(
            PaisVenta(esTica, esHonduras, esSalvador),
            JuegoVenta(esTica, esHonduras, esSalvador),
            sorteo,
            sorteoObj?.HoraResultado ?? string.Empty).ConfigureAwait(false);

        decimal totalLista = acumulado.Sum(a => a.Monto) + ventas.Sum(v => v.Monto);

        var fueraDeLimite = new System.Text.StringBuilder();
        var fueraRechazados = new System.Text.StringBuilder();
        var nuevosMontos = acumulado.ToDictionary(a => a.Numero, a => a.Monto);

        foreach (var venta in ventas)
        {
            if (venta.Numero < 0 || venta.Numero > 99) return ResultadoVenta.Rechazada($"Número inválido: {venta.Numero}.");

            var restriccion = restricciones.FirstOrDefault(r => r.Numero == venta.Numero);
            if (restriccion != null && (restriccion.MontoTexto == "0" || restriccion.MontoTexto == "B" || restriccion.MontoTexto == "b" || restriccion.MontoTexto == "bloqueado"))
            {
                fueraRechazados.Append(venta.Numero).Append('-');
                continue;
            }

            // As in RegistrarVentaAsync, a number repeated within one request adds up, so its
            // second line is checked against the first line's projected total.
            var actual = nuevosMontos.TryGetValue(venta.Numero, out var m) ? m : 0m;
            var proyectado = actual + venta.Monto;
            var limite = ObtenerRestriccion(restricciones, venta.Numero, totalLista);
            if (!confirmadaPorUsuario && limite > 0 && proyectado > limite)
            {
                fueraDeLimite.Append(venta.Numero).Append('-');
            }
            else
            {
                nuevosMontos[venta.Numero] = proyectado;
            }
        }

        if (fueraRechazados.Length > 0)
        {
            return ResultadoVenta.Rechazada("Esta venta no se puede realizar: " + fueraRechazados.ToString().TrimEnd('-'));
        }

        if (fueraDeLimite.Length > 0)
        {
            return ResultadoVenta.RequiereConfirmacion(
                "Esta venta sobrepasa el monto de " + fueraDeLimite.ToString().TrimEnd('-') + " ¿Desea realizarla?");
        }

        return ResultadoVenta.Exitosa(null!);
    }

    /// <summary>
    /// Builds the purchase and ticket without saving or advancing the counter, so it carries the
    /// invoice number currently stored in configuration.
    /// </summary>
    public async Task<Compra> PrepararCompraAsync(string sorteo, IReadOnlyList<Venta> ventas,
        string cliente, bool esReventado, bool esTica = false, bool esHonduras = false, bool esSalvador = false)
    {
        return await ConstruirCompraAsync(sorteo, ventas, cliente, esReventado, esTica, esHonduras, esSalvador).ConfigureAwait(false);
    }

    /// <summary>
    /// Saves a purchase built by PrepararCompraAsync. Totals are rebuilt from the purchase's own
    /// grouped text rather than from the original lines, and closure, blocks and limits are not
    /// checked here. After BEGIN it reads the stored totals again, adds each parsed amount,
    /// rewrites the lists, adds the purchase and advances the invoice counter.
    /// </summary>
    public async Task<ResultadoVenta> GuardarCompraConfirmadaAsync(Compra compra, bool esReventado, bool esTica = false, bool esHonduras = false, bool esSalvador = false)
    {
        // Parsear ventas de la cadena de texto para acumular
        var listVentas = ParsearVentasRaw(compra.Ventas);
        // Removes the exact header prefix ConstruirCompraAsync put on VentaReventada before
        // parsing; when esReventado is false an empty list is used instead.
        var listReventados = esReventado ? ParsearVentasRaw(compra.VentaReventada.Replace("--------REV-------- \n      ", "").Trim()) : new List<(string Numero, decimal Monto)>();

        SQLite.SQLiteAsyncConnection? conexion = null;
        if (_database != null)
        {
            conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
            await conexion.ExecuteAsync("BEGIN TRANSACTION").ConfigureAwait(false);
        }

        try
        {
            var acumulado = await _acumulados.ObtenerListaAsync(compra.Sorteo, false, esTica, esHonduras, esSalvador).ConfigureAwait(false);
            var nuevosMontos = acumulado.ToDictionary(a => a.Numero, a => a.Monto);
            foreach (var v in listVentas)
            {
                // Numbers such as "05" parse to 5, and an entry that is not an integer is skipped
                // without failing the save.
                if (int.TryParse(v.Numero, out var num))
                {
                    nuevosMontos[num] = (nuevosMontos.TryGetValue(num, out var curr) ? curr : 0m) + v.Monto;
                }
            }
            await GuardarAcumuladoAsync(compra.Sorteo, acumulado, nuevosMontos, false, esTica, esHonduras, esSalvador, conexion).ConfigureAwait(false);

            // The reventado list is read and rewritten only when at least one reventado entry was
            // parsed.
            if (esReventado && listReventados.Count > 0)
            {
                var acumuladoRev = await _acumulados.ObtenerListaAsync(compra.Sorteo, true, esTica, esHonduras, esSalvador).ConfigureAwait(false);
                var nuevosMontosRev = acumuladoRev.ToDictionary(a => a.Numero, a => a.Monto);
                foreach (var r in listReventados)
                {
                    if (int.TryParse(r.Numero, out var num))
                    {
                        nuevosMontosRev[num] = (nuevosMontosRev.TryGetValue(num, out var curr) ? curr : 0m) + r.Monto;
                    }
                }
                await GuardarAcumuladoAsync(compra.Sorteo, acumuladoRev, nuevosMontosRev, true, esTica, esHonduras, esSalvador, conexion).ConfigureAwait(false);
            }

            await _compras.AgregarAsync(compra.ToEntity(esAnulada: false, esParley: false, esJuegaFecha: false, esTica, esHonduras, esSalvador)).ConfigureAwait(false);

            // As in RegistrarVentaAsync, the purchase keeps the number it was prepared with, and
            // the stored counter moves one past the value read here.
            var facturaActual = await _configuracion.ObtenerNumeroFacturaAsync().ConfigureAwait(false);
            var siguienteFactura = facturaActual + 1;
            await _configuracion.EstablecerNumeroFacturaAsync(siguienteFactura).ConfigureAwait(false);
            _sesion.NumeroFactura = siguienteFactura;

            if (conexion != null)
            {
                await conexion.ExecuteAsync("COMMIT").ConfigureAwait(false);
            }

            return ResultadoVenta.Exitosa(compra);
        }
        catch (Exception)
        {
            if (conexion != null)
            {
                // As in RegistrarVentaAsync, a failed ROLLBACK is ignored so that the original
                // exception is rethrown.
                try { await conexion.ExecuteAsync("ROLLBACK").ConfigureAwait(false); } catch { }
            }
            throw;
        }
    }
}
