/*
 * Tests the domain rules through the real services. Sales are checked for totals, ticket text,
 * invoice numbering and accumulated lists. Refusals come from blocks, limits, percentage caps,
 * closing times and country rules, and prizes are checked for tiempos, Juega 3 and Juega Fecha
 * along with the winners stored. The file also covers the three-column list grid,
 * RestriccionVentaHelper called directly, and a legacy text-file migration followed by the
 * official catalog. The helpers create the "Dominio" draw paying 80/10/5 with commission 10 and a
 * reventado multiplier of 70. V builds a bet, R a restriction, and GanadoresAsync reads the stored
 * winners in insert order.
 */
using TiemposMaui.Data;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Migration;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;
using static TiemposMaui.Services.Dominio.RestriccionVentaHelper;

namespace TiemposMaui.Tests;

public sealed class DominioTests
{
    /// <summary>
    /// A draw with no result time, so its sales never close.
    /// </summary>
    private const string Sorteo = "Dominio";

    /// <summary>The app with the draw "Dominio" (never closes) and reventados paid at 70.</summary>
    private static async Task<AppPrueba> CrearAsync(params SorteoEntity[] otros)
    {
        var app = await AppPrueba.CrearAsync();
        await app.Get<ISorteoRepository>().AgregarRangoAsync(
            [new SorteoEntity { Nombre = Sorteo, Primero = 80, Segundo = 10, Tercero = 5, Comision = 10 }, .. otros]);
        await app.Get<IConfiguracionService>().GuardarValorAsync("Reventados", "70");
        return app;
    }

    private static Venta V(int numero, decimal monto, decimal reventado = 0) => new() { Numero = numero, Monto = monto, Reventado = reventado };

    /// <summary>
    /// The reventado flag is raised whenever any bet in the request carries a reventado amount.
    /// </summary>
    private static Task<ResultadoVenta> VenderAsync(AppPrueba app, bool confirmada, params Venta[] ventas) =>
        app.Get<IVentaService>().RegistrarVentaAsync(Sorteo, ventas, "Ana", ventas.Any(v => v.Reventado > 0), confirmada);

    /// <summary>
    /// NumberText is the two-digit form, as in "07".
    /// </summary>
    private static RestriccionEntity R(int numero, string monto, string? pais = null) =>
        new() { Numero = numero, NumberText = numero.ToString("00"), MontoTexto = monto, Country = pais };

    /// <summary>
    /// Ordering by Id returns winners in the order they were saved.
    /// </summary>
    private static async Task<List<GanadorEntity>> GanadoresAsync(AppPrueba app) =>
        await (await app.Get<ITiemposDatabase>().ObtenerConexionAsync()).Table<GanadorEntity>().OrderBy(g => g.Id).ToListAsync();

    [Fact]
    public async Task Tiempos_VentaGuardaTotalesTicketYAvanzaLaFactura()
    {
        var app = await CrearAsync();
        var acumulados = app.Get<IAcumuladoRepository>();

        // Bets of 100 on 05 (plus 20 reventado), 100 on 06 and 50 on 42; equal amounts are grouped
        // as "100 x 05-06;" and the first invoice is "0".
        var compra = (await VenderAsync(app, false, V(5, 100, 20), V(6, 100), V(42, 50))).Compra!;

        Assert.Equal(("0", "100 x 05-06;50 x 42;", "C$250+20", "--------REV-------- \n      20 x 05;", "20"),
            (compra.NumFactura, compra.Ventas, compra.Monto, compra.VentaReventada, compra.MontoReventado));
        var texto = compra.Text.ReplaceLineEndings("\n");
        // The payout column is amount × 80 (100 → 8000, 50 → 4000), the reventado line is 20 × 70
        // = 1400, and the total is 250 + 20 = 270.
        Assert.EndsWith(string.Join("\n",
            "Apuesta        Monto    Ganancia",
            "   05          C$100      C$8000",
            "   06          C$100      C$8000",
            "   42           C$50      C$4000",
            "      --------REV--------",
            "   05           C$20      C$1400",
            "",
            "          Total: C$270",
            "      Valido para 1 sorteo",
            "   Por favor revise su ticket",
            ""), texto);
        var guardada = Assert.Single(await app.Get<ICompraRepository>().ObtenerPorSorteoAsync(Sorteo));
        Assert.Equal((compra.Uuid, compra.Ventas, compra.Monto), (guardada.Uuid, guardada.Ventas, guardada.Monto));

        // The next sale takes invoice "1", leaving the counter at 2 in both configuration and
        // session.
        Assert.Equal("1", (await app.VenderAsync(Sorteo, 5, 10)).Compra!.NumFactura);
        Assert.Equal((2, 2), (await app.Get<IConfiguracionService>().ObtenerNumeroFacturaAsync(), app.Get<ISessionState>().NumeroFactura));
        var lista = await acumulados.ObtenerListaAsync(Sorteo, false);
        // 05 accumulates 100 + 10 = 110, and the list totals 110 + 100 + 50 = 260 without the
        // reventado 20.
        Assert.Equal([110m, 100m, 50m, 260m], [lista[5].Monto, lista[6].Monto, lista[42].Monto, lista.Sum(a => a.Monto)]);
        // The sale without reventado left that list as it was.
        Assert.Equal(20m, (await acumulados.ObtenerListaAsync(Sorteo, true))[5].Monto);
    }

    [Fact]
    public async Task Rechazos_CierreBloqueoYSobreLimitePideConfirmacion()
    {
        // Two draws share the name "Medianoche": one closes at 00:00, and the Tica one has no
        // result time.
        var app = await CrearAsync(
            new SorteoEntity { Nombre = "Medianoche", Primero = 80, HoraResultado = "00:00" },
            new SorteoEntity { Nombre = "Medianoche", Primero = 80, EsTica = true });
        // Rules: 13 blocked, 25 capped at 100, 30 capped at 10% of the list, and 40 at "0" only
        // for Costa Rica.
        await app.Get<IRestriccionRepository>().AgregarRangoAsync([R(13, "B"), R(25, "100"), R(30, "10%"), R(40, "0", "Costa Rica")]);

        // A blocked number refuses the whole sale, even when confirmed.
        var bloqueada = await VenderAsync(app, true, V(25, 150), V(13, 10));
        Assert.Equal((EstadoVenta.Rechazada, "Esta venta no se puede realizar: 13"), (bloqueada.Estado, bloqueada.Mensaje));
        // 100 falls outside the valid numbers 00 to 99.
        Assert.Equal("Número inválido: 100.", (await VenderAsync(app, false, V(100, 5))).Mensaje);

        Assert.True((await VenderAsync(app, false, V(25, 60))).EsExitosa);
        // What was sold counts against the limit: 60 + 50 > 100.
        var pide = await VenderAsync(app, false, V(25, 50));
        Assert.Equal((EstadoVenta.RequiereConfirmacion, "Esta venta sobrepasa el monto de 25 ¿Desea realizarla?", null), (pide.Estado, pide.Mensaje, pide.Compra));
        // The prompt saved nothing; only the earlier 60 sale exists.
        Assert.Single(await app.Get<ICompraRepository>().ObtenerPorSorteoAsync(Sorteo));

        // The check without saving sums a number repeated within the request, as the sale does: 60 + 30 + 30 > 100.
        Assert.Equal(EstadoVenta.RequiereConfirmacion,
            (await app.Get<IVentaService>().ValidarVentaAsync(Sorteo, [V(25, 30), V(25, 30)], "Ana", false, false)).Estado);

        // Confirming accepts the overage. It takes invoice "1" because the refused sales and the
        // prompt used no invoice number, and 25 now holds 60 + 50 = 110.
        Assert.Equal("1", (await VenderAsync(app, true, V(25, 50))).Compra!.NumFactura);
        Assert.Equal(110m, (await app.Get<IAcumuladoRepository>().ObtenerListaAsync(Sorteo, false))[25].Monto);

        // A percentage is a share of the list total with the new sale: 10% of 130 is 13, of 330 is 33.
        Assert.Equal(EstadoVenta.RequiereConfirmacion, (await VenderAsync(app, false, V(30, 20))).Estado);
        // Adding 200 on 50 in the same request raises the total, so 20 on 30 fits under the higher
        // cap.
        Assert.True((await VenderAsync(app, false, V(30, 20), V(50, 200))).EsExitosa);

        // A rule for Costa Rica blocks only Tica sales.
        Assert.True((await app.VenderAsync(Sorteo, 40, 5)).EsExitosa);
        Assert.Equal(EstadoVenta.Rechazada, (await app.VenderAsync(Sorteo, 40, 5, esTica: true)).Estado);

        // A draw past its closing refuses the sale; its namesake of another country stays open.
        Assert.StartsWith("Sorteo cerrado. Las ventas finalizaron a las ", (await app.VenderAsync("Medianoche", 5, 10)).Mensaje);
        // The closed draw saved no purchase.
        Assert.Empty(await app.Get<ICompraRepository>().ObtenerPorSorteoAsync("Medianoche"));
        Assert.True((await app.VenderAsync("Medianoche", 5, 10, esTica: true)).EsExitosa);
    }

    [Fact]
    public async Task PremiosTiempos_TresPosicionesReventadoComisionYGanadoresGuardados()
    {
        var app = await CrearAsync();
        // Sales: a is 100 on 05 with 20 reventado, b is 50 on 12 and 10 on 05, then 30 on 99, plus
        // a Tica 1000 on 05 that belongs to another country.
        var a = (await VenderAsync(app, true, V(5, 100, 20))).Compra!;
        var b = (await VenderAsync(app, true, V(12, 50), V(5, 10))).Compra!;
        await VenderAsync(app, true, V(99, 30));
        await app.VenderAsync(Sorteo, 5, 1000, esTica: true);
        var premios = app.Get<IPremioService>();

        // 05 wins first, 12 wins second and 00 wins third, with reventados paid.
        var r = await premios.CalcularPremiosAsync(Sorteo, 5, 12, 0, true);

        // First: (100 + 10) × 80 = 8800 plus 20 × 70 = 1400, giving 10200. Second: 50 × 10 = 500.
        // Nobody bought 00, so third pays 0, and the total is 10700.
        Assert.Equal((10200d, 500d, 0d, 10700d), (r.PremioPrimero, r.PremioSegundo, r.PremioTercero, r.PremioTotal));
        // The list total 100 + 50 + 10 + 30 = 190 leaves out the Tica 1000; commission 10% is 19.
        Assert.Equal((190d, 19d, 20d), (r.TotalLista, r.Comision, r.TotalReventado));
        // a gets 8000 + 1400 = 9400; b gets 10 × 80 + 50 × 10 = 1300.
        Assert.Equal([(a.NumFactura, 9400m), (b.NumFactura, 1300m)], r.Ganadores.Select(g => (g.NumFactura, g.Premio)));
        Assert.Equal([(5, 12, 0, 9400m), (5, 12, 0, 1300m)],
            (await GanadoresAsync(app)).Select(g => (g.NumeroPremiado1, g.NumeroPremiado2, g.NumeroPremiado3, g.Premio)));

        // Without reventados; a new calculation replaces the saved winners.
        r = await premios.CalcularPremiosAsync(Sorteo, 5, 0, 0, false);
        Assert.Equal(8800d, r.PremioTotal);
        // With 12 no longer second and no reventados, only the first-place pays remain: 100 × 80
        // and 10 × 80.
        Assert.Equal([8000m, 800m], (await GanadoresAsync(app)).Select(g => g.Premio));
    }

    [Fact]
    public async Task PremiosJuega3YJuegaFecha_SoloTicketsVigentesDelSorteoYSuPais()
    {
        // Two Juega 3 draws share the name "J3": the Tica one pays 600/60/30, and the Honduras one
        // pays 1.
        var app = await CrearAsync(
            new SorteoEntity { Nombre = "J3", Primero = 600, Segundo = 60, Tercero = 30, EsJuega3 = true, EsTica = true },
            new SorteoEntity { Nombre = "J3", Primero = 1, EsJuega3 = true, EsHonduras = true },
            new SorteoEntity { Nombre = "Fecha", Primero = 200, Segundo = 50, EsJuegaFecha = true });
        // The local factory marks J3 tickets as parley and Tica unless Honduras is set, and Fecha
        // tickets as Juega Fecha.
        CompraEntity C(string n, string sorteo, string ventas, bool honduras = false, bool anulada = false) => new() { NumFactura = n, Sorteo = sorteo,
            Ventas = ventas, EsParley = sorteo == "J3", EsJuegaFecha = sorteo == "Fecha", EsTica = sorteo == "J3" && !honduras, EsHonduras = honduras, EsAnulada = anulada };
        // Not paid: an annulled ticket, another country's ticket, a date not written as drawn.
        await app.Get<ICompraRepository>().AgregarRangoAsync([C("1", "J3", "10 x 123-7;"), C("2", "J3", "5 x 456;"),
            C("3", "J3", "10 x 123;", anulada: true), C("4", "J3", "10 x 123;", true),
            C("5", "Fecha", "20 x 07/Marzo-15/Abril;"), C("6", "Fecha", "10 x 7/Marzo;")]);
        var premios = app.Get<IPremioService>();

        // For 123/7/456 in the Tica draw: first 10 × 600 = 6000, second 10 × 60 = 600 (ticket 1
        // also bet 7), third 5 × 30 = 150. Ticket 1 gets 6600 and ticket 2 gets 150.
        var j3 = await premios.CalcularPremiosParleyAsync("J3", 123, 7, 456, esTica: true);
        Assert.Equal((6000d, 600d, 150d, 6750d), (j3.PremioPrimero, j3.PremioSegundo, j3.PremioTercero, j3.PremioTotal));
        Assert.Equal([("1", 6600m), ("2", 150m)], j3.Ganadores.Select(g => (g.NumFactura, g.Premio)));

        // Ticket 5 matches both dates: 20 × 200 = 4000 plus 20 × 50 = 1000. Ticket 6 wrote "7"
        // instead of "07" and is not paid.
        var fecha = await premios.CalcularPremiosJuegaFechaAsync("Fecha", "07", "Marzo", "15", "Abril", "", "");
        Assert.Equal((4000d, 1000d, 5000d), (fecha.PremioPrimero, fecha.PremioSegundo, fecha.PremioTotal));
        Assert.Equal("5", Assert.Single(fecha.Ganadores).NumFactura);

        // The Fecha winner stores the days as 7 and 15 and −1 for the missing third.
        Assert.Equal([("J3", 123, 7, 456, 6600m), ("J3", 123, 7, 456, 150m), ("Fecha", 7, 15, -1, 5000m)],
            (await GanadoresAsync(app)).Select(g => (g.Sorteo, g.NumeroPremiado1, g.NumeroPremiado2, g.NumeroPremiado3, g.Premio)));
    }

    [Fact]
    public async Task ListaGrilla_TresColumnasYMarcaLoQuePasaLaRestriccion()
    {
        var app = await CrearAsync();
        // 05 and 40 are capped at 100, and 70 at 10% of the list.
        await app.Get<IRestriccionRepository>().AgregarRangoAsync([R(5, "100"), R(40, "100"), R(70, "10%")]);
        await app.VenderAsync(Sorteo, 5, 150, reventado: 20);
        await app.VenderAsync(Sorteo, 40, 50);
        await app.VenderAsync(Sorteo, 70, 30);
        var servicio = app.Get<IListaGrillaService>();

        // Rows split 00–99 into three columns: row i holds i, i + 34 and i + 68, and that gives 34
        // rows.
        var grilla = await servicio.ConstruirGrillaAsync(Sorteo, false);

        Assert.Equal(34, grilla.Count);
        // 150 over the cap of 100 is marked with "*"; unmarked cells end in a space.
        Assert.Equal(("05 - 150*", "39 - 0 ", "73 - 0 ", 150m), (grilla[5].NumMont1, grilla[5].NumMont2, grilla[5].NumMont3, grilla[5].Monto));
        // 30 is over 10% of the list total (23); 50 is within its 100.
        Assert.Equal(("70 - 30*", 30m, "40 - 50 "), (grilla[2].NumMont3, grilla[2].Monto, grilla[6].NumMont2));
        // The last row has no third column, since 33 + 68 = 101 is past 99.
        Assert.Equal(("33 - 0 ", "67 - 0 ", null), (grilla[33].NumMont1, grilla[33].NumMont2, grilla[33].NumMont3));

        // With reventados the main columns keep the normal amounts; the R/ columns add the reventados.
        var reventados = await servicio.ConstruirGrillaAsync(Sorteo, true);
        // The R/ columns show reventado amounts per number: 20 for 05 and 0 for 40.
        Assert.Equal(("05 - 150*", 150m, "R/ 20", "R/ 0"), (reventados[5].NumMont1, reventados[5].Monto, reventados[5].NumMont4, reventados[6].NumMont5));
    }

    [Fact]
    public void RestriccionVentaHelper_BloqueoAntesQueLimiteYLimiteConLoYaVendido()
    {
        // 7 is blocked with a lowercase "b", 123 is capped at 1000, 45 at 10%, and 50 has an
        // inactive "0" rule.
        RestriccionEntity[] reglas = [R(7, "b"), R(123, "1000"), R(45, "10%"), new() { Numero = 50, NumberText = "50", MontoTexto = "0", IsActive = false }];
        // The sold text goes through ParseMontoPorNumero, which yields the amount already sold per
        // number.
        string? Validar(string vendido, params (string Numero, decimal Monto)[] nuevas) =>
            RestriccionVentaHelper.Validar(reglas, nuevas.Select(n => new Apuesta(n.Numero, n.Monto)), ParseMontoPorNumero(vendido));
        const string sobrepasa = "Esta venta sobrepasa la restricción del número: ";

        // The block on 7 is reported even though the 123 overage comes first in the request.
        Assert.Equal("Esta venta no se puede realizar. Número bloqueado: 07", Validar("", ("123", 2000), ("7", 1)));
        // 500 sold + 600 = 1100, over 1000.
        Assert.Equal(sobrepasa + "123", Validar("500 x 123;", ("123", 600)));
        // Without spaces, 400 each goes to 123 and 45; 400 + 600 = 1000 stays within the cap.
        Assert.Null(Validar("400x123-45", ("123", 600)));
        // Repeats in one request add up: 600 + 600 = 1200.
        Assert.Equal(sobrepasa + "123", Validar("", ("123", 600), ("123", 600)));
        // 10% of the list with the new bet: 100 in all gives a cap of 10.
        Assert.Null(Validar("90 x 10", ("45", 10)));
        // 89 + 11 = 100 caps 45 at 10, and 11 goes over it.
        Assert.Equal(sobrepasa + "45", Validar("89 x 10", ("45", 11)));
        // An inactive rule and a zero amount are not checked.
        Assert.Null(Validar("", ("50", 5), ("7", 0)));
    }

    [Fact]
    public async Task MigracionLegacy_ImportaUnaVezYElCatalogoOficialSeAgregaUnaVez()
    {
        var app = await AppPrueba.CrearAsync();
        // A folder of legacy text files, passed to the migrator through LEGACY_TXT_DIR.
        var carpeta = Directory.CreateDirectory(Path.Combine(app.Carpeta, "legacy")).FullName;
        void Escribir(string archivo, params string[] lineas) => File.WriteAllLines(Path.Combine(carpeta, archivo), lineas);
        const string nica = "Nicaragua 11am", f = "05/03/2024";
        // Two lines; the stored configuration ends up with the second, full line's values.
        Escribir("params.txt", "VIEJO|x", "TIEMPOS LA SUERTE|Gracias|Suerte!|C$|70|4|True|True|False|0|Puesto 1|", "");
        Escribir("nft.txt", "15");
        Escribir("acl.txt", "250.5");
        // Each draw line gives name, prizes, commission and a closing time; the draws are stored
        // with a result time five minutes after it.
        Escribir("dlts.txt", $"{nica}|80|0|0|10|10:55", "Viejo Parley|500|0|0|0|20:55");
        // 07 appears twice and keeps the later 600; "b" is stored as "B".
        Escribir("Retriccion.txt", "07|500", "13|b", "07|600");
        Escribir("amc.txt", $"{f} 10:15:00|Deposito C$500");
        Escribir($"{nica}_Compras.txt", $"15|5 x 01-02;3 x 07;|C$13|juan|{f}|{f} 10:15:00|Maria");
        // The annulled file's last field becomes the annul date.
        Escribir($"{nica}_Anulados.txt", $"16|10 x 45;|C$10|juan|{f}|{f} 10:20:00|Pedro||0|{f} 10:25:00");
        Escribir($"{nica}_Lista.txt", "01|5", "02|5", "07|3");
        Escribir($"{nica}_GanadoresNumeros.txt", "45|12|67");
        Escribir($"{nica}_Ganadores.txt", "4000|Factura 15 5 x 45;");
        // The Tica reventados file keeps its reventado text and amount.
        Escribir("Tica_CompReventados.txt", $"18|100 x 45;|C$100+20|juan|{f}|{f} 10:40:00|Luis|20 x 45;|20");

        // The previous value is restored in finally so the folder override does not leak to other
        // tests.
        var antes = Environment.GetEnvironmentVariable("LEGACY_TXT_DIR");
        Environment.SetEnvironmentVariable("LEGACY_TXT_DIR", carpeta);
        try
        {
            var primera = await app.Get<ILegacyMigrator>().MigrarAsync();
            // Twelve files are read with no warnings, and a second run only reports that it
            // already finished.
            Assert.Equal((false, 12, 0), (primera.YaCompletada, primera.ArchivosProcesados, primera.Advertencias.Count));
            Assert.True((await app.Get<ILegacyMigrator>().MigrarAsync()).YaCompletada);
        }
        finally
        {
            Environment.SetEnvironmentVariable("LEGACY_TXT_DIR", antes);
        }

        var sorteos = app.Get<ISorteoRepository>();
        // The draws keep file order; commission 10 comes through, and the parley draw becomes
        // Juega 3.
        Assert.Equal([(nica, "11:00", 10m, false), ("Viejo Parley", "21:00", 0m, true)],
            (await sorteos.ObtenerTodosAsync()).Select(s => (s.Nombre, s.HoraResultado, s.Comision, s.EsJuega3)));
        var restricciones = await app.Get<IRestriccionRepository>().ObtenerTodasAsync();
        Assert.Equal(("600", "B"), (restricciones[7].MontoTexto, restricciones[13].MontoTexto));
        var fondo = Assert.Single(await app.Get<IMovimientoFondoRepository>().ObtenerTodosAsync());
        Assert.Equal(($"{f} 10:15:00", "Deposito C$500"), (fondo.Fecha, fondo.Texto));
        var compras = app.Get<ICompraRepository>();
        Assert.Equal([("15", nica, false, "", "0"), ("16", nica, true, $"{f} 10:25:00", "0"), ("18", "Tica", false, "", "20")],
            (await compras.ObtenerTodasAsync()).OrderBy(c => c.NumFactura).Select(c => (c.NumFactura, c.Sorteo, c.EsAnulada, c.FechaAnula, c.MontoReventado)));
        Assert.Equal("--------REV-------- \n      20 x 45;", (await compras.ObtenerPorSorteoAsync("Tica"))[0].VentaReventada);
        var lista = await app.Get<IAcumuladoRepository>().ObtenerListaAsync(nica, false);
        // The list lines give 01 = 5, 02 = 5 and 07 = 3, so the total is 13.
        Assert.Equal((5m, 3m, 13m), (lista[1].Monto, lista[7].Monto, lista.Sum(a => a.Monto)));
        var ganador = Assert.Single(await GanadoresAsync(app));
        Assert.Equal((nica, 45, 12, 67, 4000m, "Factura 15 5 x 45;"),
            (ganador.Sorteo, ganador.NumeroPremiado1, ganador.NumeroPremiado2, ganador.NumeroPremiado3, ganador.Premio, ganador.TextoTicket));
        var config = app.Get<IConfiguracionService>();
        // The invoice counter comes from nft.txt and the fund balance from acl.txt.
        Assert.Equal(("TIEMPOS LA SUERTE", "70", "Puesto 1", 15, 250.5m),
            (await config.ObtenerTiemposAsync(), await config.ObtenerMultiplicadorReventadosAsync(), await config.ObtenerValorAsync("Puesto"),
             await config.ObtenerNumeroFacturaAsync(), await config.ObtenerAcumuladoFondoAsync()));

        // The official catalog joins the migrated draws by name and is added once however often it runs.
        async Task<List<(int, string, string, string, decimal)>> CatalogoAsync()
        {
            await SorteosOficialesService.AsegurarAsync(sorteos);
            return (await sorteos.ObtenerTodosAsync()).Select(s => (s.Id, s.Nombre, s.CodigoApi, s.HoraResultado, s.Comision)).ToList();
        }
        var catalogo = await CatalogoAsync();
        // The official catalog brings the total to 27.
        Assert.Equal(27, catalogo.Count);
        // Running the catalog again changes nothing.
        Assert.Equal(catalogo, await CatalogoAsync());
        // The migrated draw keeps Id 1 but takes the catalog's code, result time and zero
        // commission.
        Assert.Contains((1, nica, "diaria", "11:00", 0m), catalogo);
    }
}
