/*
 * Exercises the administration screens end to end against a fresh test app per case. Each test
 * seeds draws and sales through IVentaService, runs a view model's commands, and then checks both
 * the formatted properties and the repositories or configuration behind them. The screens covered
 * are the daily summary, the per-draw summary with its online counterpart after a sync, number
 * restrictions that later govern sales, fund movements, parameters that feed ticket text and
 * printer choice, and the log filled by the legacy migration. The last test shows that one invalid
 * value aborts a whole save. Two private helpers at the end choose between the unconfirmed sale
 * path and the confirmed one.
 */
using Android.Runtime;
using Microsoft.Maui.Storage;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Migration;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;
using TiemposMaui.ViewModels;

namespace TiemposMaui.Tests;

public sealed class AdminTests
{
    [Fact]
    public async Task ResumenDiario_CuentaVentasAnuladasYPremiosPorPais()
    {
        var app = await AppPrueba.CrearAsync();
        // Draws without a result time never close, so these sales go through at any hour.
        await app.Get<ISorteoRepository>().AgregarAsync(new SorteoEntity { Nombre = "Prueba NI", CodigoApi = "diaria", Primero = 80 });
        // EsTica marks this draw as the Costa Rica one, which is why it later lands in the second
        // group.
        await app.Get<ISorteoRepository>().AgregarAsync(new SorteoEntity { Nombre = "Prueba CR", CodigoApi = "juegatica", Primero = 80, EsTica = true });
        // Three sales: 100 on 05 and 50 on 07 in the Nicaragua draw, then 200 on 12 in the Costa
        // Rica draw.
        await VenderSinConfirmarAsync(app, "Prueba NI", 5, 100);
        await VenderSinConfirmarAsync(app, "Prueba NI", 7, 50);
        await VenderSinConfirmarAsync(app, "Prueba CR", 12, 200, esTica: true);
        var compras = app.Get<ICompraRepository>();
        // The only Tica purchase is the 200 sale; flagging it annulled moves that amount from sold
        // to annulled without removing the ticket.
        var tica = (await compras.ObtenerTodasAsync()).Single(c => c.EsTica);
        tica.EsAnulada = true;
        await compras.ActualizarAsync(tica);
        // Publishes 05 as the 11:00 result for the "diaria" code, so the Nicaragua draw gets a
        // winning number and the 100 on 05 wins.
        await app.PublicarResultadoAsync("nicaragua", "diaria", new { hora = "11:00", resultado = "05" });

        var vm = app.Get<ResumenDiarioViewModel>();
        await vm.CargarCommand.ExecuteAsync(null);

        // The two Nicaragua tickets stay valid and the annulled Tica ticket is counted apart.
        Assert.Equal((2, 1), (vm.TicketsValidos, vm.TicketsAnulados));
        // Gross 350 = 100 + 50 + 200, and sold 150 is gross minus the annulled 200. The profit
        // asserted next is sold minus prizes: 150 − 8,000 = −7,850, so it is flagged as not
        // positive.
        Assert.Equal(("350.00", "150.00", "200.00"), (vm.TotalVentaBruta, vm.TotalVendido, vm.TotalAnulado));
        // 100 on the winning 05 pays 100 x 80.
        Assert.Equal(("8,000.00", "-7,850.00", false), (vm.TotalPremios, vm.TotalGanancia, vm.GananciaPositiva));
        // Groups come out with Nicaragua first even though both draws were added in the same way.
        Assert.Equal(["Nicaragua", "Costa Rica"], vm.Grupos.Select(g => g.Pais));
        var tiempos = vm.Grupos[0].Filas.Single();
        // Both Nicaragua tickets fall in a single row for the draw, which carries the published
        // winning number 05.
        Assert.Equal(("Diaria", "Prueba NI", 2, "05"), (tiempos.Juego, tiempos.Sorteo, tiempos.Tickets, tiempos.NumeroGanador));
        // Costa Rica keeps a group with zero valid tickets, yet its row still reports the annulled
        // ticket and its gross 200.
        Assert.Equal((0, 1, "200.00"), (vm.Grupos[1].Tickets, vm.Grupos[1].Filas[0].Anulados, vm.Grupos[1].VentaBrutaTexto));
        // This test never signs in, and the online part reports itself unavailable.
        Assert.Equal("Resumen en línea no disponible.", vm.TextoOnline);
    }

    [Fact]
    public async Task ResumenPorSorteo_FiltraPorGrupoYHorarioLocalYEnLinea()
    {
        var app = await AppPrueba.CrearAsync();
        // Loads the official draw catalog so the named draws used below exist.
        await SorteosOficialesService.AsegurarAsync(app.Get<ISorteoRepository>());
        await VenderConfirmadaAsync(app, "Nicaragua 11am", 5, 100);
        await VenderConfirmadaAsync(app, "Honduras 11am", 6, 40, esHonduras: true);
        await VenderConfirmadaAsync(app, "Nicaragua 3pm", 7, 30);
        await VenderConfirmadaAsync(app, "Tica 1pm", 8, 20, esTica: true);
        // A session and a sync are needed so the online summary has server totals to compare with
        // the local ones.
        var auth = await app.IniciarSesionAsync();
        await ActivatorUtilities.CreateInstance<SyncService>(app.Services, auth).SincronizarAsync();
        // The view model gets an online service built with this session's auth, not one resolved
        // from the container.
        var vm = ActivatorUtilities.CreateInstance<ResumenPorSorteoViewModel>(app.Services,
            ActivatorUtilities.CreateInstance<ResumenOnlineService>(app.Services, auth));

        await vm.CargarCommand.ExecuteAsync(null);

        // The default selection is the 11:00 AM group, which joins three countries; the 3pm
        // Nicaragua sale and the Tica sale fall outside it.
        var grupo = Assert.Single(vm.Grupos);
        Assert.Equal("Nicaragua + Honduras + El Salvador · 11:00 AM", grupo.Pais);
        // Valid tickets and sold amount cover only that group: 100 + 40 = 140 over two tickets.
        Assert.Equal((2, "140.00"), (vm.TicketsValidos, vm.TotalVendido));
        // Rows for draws without sales stay in the group with zero tickets, so only the sold ones
        // are picked.
        Assert.Equal(["Nicaragua 11am", "Honduras 11am"], grupo.Filas.Where(f => f.Tickets > 0).Select(f => f.Sorteo));
        var enLinea = Assert.Single(vm.GruposOnline);
        // The synced online group matches the local one in name, ticket count and net sale.
        Assert.Equal((grupo.Pais, 2, 140m), (enLinea.Pais, enLinea.Tickets, enLinea.VentaNeta));

        // Setting the group starts a reload through the command without handing back a task, so
        // the test waits on ExecutionTask until the latest run has completed.
        vm.GrupoSeleccionado = "Costa Rica";
        while (vm.CargarCommand.ExecutionTask is { IsCompleted: false } carga) await carga;

        // Costa Rica offers its three draw times, the first is selected, and only the 20 sold at
        // 1pm counts, both locally and online.
        Assert.Equal(["13:00", "16:30", "19:30"], vm.HorariosDisponibles);
        Assert.Equal(("13:00", 1, "20.00"), (vm.HorarioSeleccionado, vm.TicketsValidos, vm.TotalVendido));
        Assert.Equal(1, Assert.Single(vm.GruposOnline).Tickets);
    }

    [Fact]
    public async Task Restricciones_GuardadasSeAplicanALaVenta()
    {
        var app = await AppPrueba.CrearAsync();
        var vm = app.Get<RestriccionesViewModel>();
        await vm.CargarCommand.ExecuteAsync(null);
        // The grid always shows one row per number 00 to 99 on an empty database.
        Assert.Equal(100, vm.Restricciones.Count);
        // A blocked number is saved as "B", an amount is saved as typed, and an untouched row
        // stays empty; the reload below shows all three.
        vm.Restricciones[7].MontoTexto = "bloqueado";
        vm.Restricciones[8].MontoTexto = "100";
        await vm.GuardarCommand.ExecuteAsync(null);

        var otra = app.Get<RestriccionesViewModel>();
        await otra.CargarCommand.ExecuteAsync(null);
        Assert.Equal(("B", "100", ""), (otra.Restricciones[7].MontoTexto, otra.Restricciones[8].MontoTexto, otra.Restricciones[9].MontoTexto));

        // A draw with no result time, so it never closes for this test.
        await app.Get<ISorteoRepository>().AgregarAsync(new SorteoEntity { Nombre = "Prueba", Primero = 80 });
        // Number 7 is blocked, so even an unconfirmed 10 is refused outright.
        Assert.Equal(EstadoVenta.Rechazada, (await VenderSinConfirmarAsync(app, "Prueba", 7, 10)).Estado);
        // 150 on 8 exceeds its limit of 100, so an unconfirmed sale asks for confirmation.
        Assert.Equal(EstadoVenta.RequiereConfirmacion, (await VenderSinConfirmarAsync(app, "Prueba", 8, 150)).Estado);
        // Exactly 100 on 8 passes, so the limit itself is allowed.
        Assert.Equal(EstadoVenta.Exitosa, (await VenderSinConfirmarAsync(app, "Prueba", 8, 100)).Estado);
    }

    [Fact]
    public async Task FondoCuentas_MovimientosCambianElAcumulado()
    {
        var app = await AppPrueba.CrearAsync();
        var vm = app.Get<FondoCuentasViewModel>();
        await vm.CargarCommand.ExecuteAsync(null);
        vm.Monto = "500";
        vm.Concepto = "Caja";
        await vm.DepositarCommand.ExecuteAsync(null);
        vm.Monto = "200";
        await vm.RetirarCommand.ExecuteAsync(null);

        // The balance is 500 deposited minus 200 withdrawn = 300, stored in configuration and
        // shown with the currency sign.
        Assert.Equal(300m, await app.Get<IConfiguracionService>().ObtenerAcumuladoFondoAsync());
        Assert.Equal("C$300.00", vm.Acumulado);
        // Movements are listed newest first, and the deposit keeps its concept.
        Assert.Equal(["Retiro C$200", "Depósito C$500 Caja"], vm.Movimientos.Select(m => m.Texto));
        Assert.Equal(2, (await app.Get<IMovimientoFondoRepository>().ObtenerTodosAsync()).Count);
    }

    [Fact]
    public async Task Parametros_GuardadosLosUsaElTicket()
    {
        var app = await AppPrueba.CrearAsync();
        var vm = app.Get<ParametrosViewModel>();
        await vm.CargarCommand.ExecuteAsync(null);
        // Defaults on a fresh install: sign "C$", four numbers per row, Juega 3 enabled.
        Assert.Equal(("C$", "4", true), (vm.SignoMoneda, vm.NumerosPorFila, vm.Juega3Habilitado));
        (vm.Encabezado, vm.Mensaje1, vm.Mensaje2, vm.SignoMoneda, vm.Reventados) = ("TIEMPOS LA SUERTE", "Gracias", "Suerte", "L", "70");
        (vm.Imprime, vm.Juega3Habilitado, vm.NumerosPorFila) = (true, false, "5");
        await vm.GuardarCommand.ExecuteAsync(null);

        var config = app.Get<IConfiguracionService>();
        // Builds a ticket with "2 x 07;" as the reventado list so the saved multiplier and
        // currency sign show up in the text.
        var texto = await VentaService.GenerarTextoTicketGenericoAsync(config, app.Get<ISorteoRepository>(), "1", "Diaria",
            "Prueba", "ana", "cliente", "05/03/2025 10:15:00", "5 x 07;", "2 x 07;", true, false);
        Assert.Contains("TIEMPOS LA SUERTE", texto);
        Assert.Contains("Gracias", texto);
        Assert.Contains("Suerte", texto);
        Assert.Contains("L140", texto); // 2 reventado x 70
        Assert.True(await config.ObtenerImprimeAsync());
        // Turning Juega 3 off in the screen is read back through the parley setting.
        Assert.False(await config.ObtenerParleyHabilitadoAsync());
        Assert.Equal(5, await config.ObtenerNumerosPorFilaAsync());
    }

    [Fact]
    public async Task Parametros_EligeLaImpresoraEntreLasEmparejadas()
    {
        var app = await AppPrueba.CrearAsync();
        // The headless Android environment reports these two paired printers.
        AndroidEntorno.Impresoras = [("PT-210", "AA:BB:CC:DD:EE:01"), ("MTP-II", "AA:BB:CC:DD:EE:02")];
        var vm = app.Get<ParametrosViewModel>();
        await vm.CargarCommand.ExecuteAsync(null);
        Assert.Equal(["PT-210", "MTP-II"], vm.Impresoras.Select(i => i.Nombre));
        // With no printer MAC saved yet, nothing is preselected.
        Assert.Null(vm.ImpresoraSeleccionada);

        vm.ImpresoraSeleccionada = vm.Impresoras[1];
        await vm.GuardarCommand.ExecuteAsync(null);

        // Saving stores the chosen printer's MAC, and a new view model reselects the printer by
        // that MAC.
        Assert.Equal("AA:BB:CC:DD:EE:02", await app.Get<IConfiguracionService>().ObtenerMacImpresoraAsync());
        var otra = app.Get<ParametrosViewModel>();
        await otra.CargarCommand.ExecuteAsync(null);
        Assert.Equal("MTP-II", otra.ImpresoraSeleccionada?.Nombre);
    }

    [Fact]
    public async Task Bitacora_MuestraLasEntradasDeLaMigracion()
    {
        var app = await AppPrueba.CrearAsync();
        // A line that cannot be parsed in a legacy purchases file makes the migration log an
        // error.
        File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "Nica_Compras.txt"), "linea rota\n");
        await app.Get<ILegacyMigrator>().MigrarAsync();

        var vm = app.Get<BitacoraViewModel>();
        // This load runs through the synchronous Execute, unlike the other screens.
        vm.CargarCommand.Execute(null);

        // The log holds exactly that one error entry, naming the file.
        Assert.StartsWith("[ERROR] Fallo al procesar 'Nica_Compras.txt'.", Assert.Single(vm.Entradas));
    }

    [Fact]
    public async Task Administracion_RechazaValoresInvalidosSinGuardar()
    {
        var app = await AppPrueba.CrearAsync();
        var restricciones = app.Get<RestriccionesViewModel>();
        await restricciones.CargarCommand.ExecuteAsync(null);
        // One valid and one invalid value; the save must store neither.
        restricciones.Restricciones[3].MontoTexto = "100";
        restricciones.Restricciones[4].MontoTexto = "mucho";
        await restricciones.GuardarCommand.ExecuteAsync(null);
        // The message names the bad row with its two-digit number, and the repository shows every
        // amount still empty.
        Assert.StartsWith("Valor inválido en el número 04", restricciones.Mensaje);
        Assert.All(await app.Get<IRestriccionRepository>().ObtenerTodasAsync(), r => Assert.Equal("", r.MontoTexto));

        var fondo = app.Get<FondoCuentasViewModel>();
        // A negative amount is refused before any movement is recorded.
        fondo.Monto = "-5";
        await fondo.DepositarCommand.ExecuteAsync(null);
        Assert.Equal("Digite un monto mayor que cero.", fondo.Mensaje);
        Assert.Empty(await app.Get<IMovimientoFondoRepository>().ObtenerTodosAsync());

        var parametros = app.Get<ParametrosViewModel>();
        await parametros.CargarCommand.ExecuteAsync(null);
        (parametros.Encabezado, parametros.NumerosPorFila) = ("OTRO", "0");
        await parametros.GuardarCommand.ExecuteAsync(null);
        Assert.StartsWith("Números por fila", parametros.Mensaje);
        Assert.Equal("", await app.Get<IConfiguracionService>().ObtenerTiemposAsync());
    }

    /// <summary>A sale the seller has not confirmed yet (limits ask first).</summary>
    private static Task<ResultadoVenta> VenderSinConfirmarAsync(AppPrueba app, string sorteo, int numero, decimal monto, bool esTica = false) =>
        app.Get<IVentaService>().RegistrarVentaAsync(sorteo, [new Venta { Numero = numero, Monto = monto }], "Ana", false, false, esTica);

    /// <summary>The confirmed-sale path (prepared, then saved), which skips the draw's closing time.</summary>
    private static async Task VenderConfirmadaAsync(AppPrueba app, string sorteo, int numero, decimal monto, bool esTica = false, bool esHonduras = false)
    {
        // Prepares the purchase, gives it a new Uuid and saves it as confirmed with the same Tica
        // and Honduras flags.
        var ventas = app.Get<IVentaService>();
        var compra = await ventas.PrepararCompraAsync(sorteo, [new Venta { Numero = numero, Monto = monto }], "Ana", false, esTica, esHonduras);
        compra.Uuid = Guid.NewGuid().ToString("D");
        await ventas.GuardarCompraConfirmadaAsync(compra, false, esTica, esHonduras);
    }
}
