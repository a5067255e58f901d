/*
 * Tests of the record screens built from locally stored sales: the lists per country, list export,
 * the Juega 3 and Juega Fecha lists, buyers with resend, repeat and annulment, and the annulled
 * tickets. CrearAsync registers the draw "Prueba" and selects it as the current Nicaragua and Tica
 * draw. VenderAsync sells on it and fails the test if a sale is refused. A view model is then
 * taken for a page with app.Modelo, loaded, and its bound properties are read. Annulling needs an
 * online guard that passes the integrity check, which CompradoresEnLineaAsync supplies. A buyers
 * screen from the container keeps the app's own guard.
 */
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Host;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;
using TiemposMaui.ViewModels;
using TiemposMaui.Views;

namespace TiemposMaui.Tests;

public sealed class RegistrosTests
{
    /// <summary>
    /// The one draw name shared by setup, sales and assertions in every test here.
    /// </summary>
    private const string Sorteo = "Prueba";

    [Fact]
    public async Task Listas_CadaPaisConSusVentasYLosReventadosAlAlternar()
    {
        var app = await CrearAsync();
        // Two sales on number 05: 100 plus 20 reventado in Nicaragua, and 30 in Tica. Each
        // country's list must show only its own sale.
        await VenderAsync(app, 5, 100, reventado: 20);
        await VenderAsync(app, 5, 30, esTica: true);

        var lista = app.Modelo<ListaViewModel>(typeof(ListasPage));
        await lista.CargarCommand.ExecuteAsync(null);
        // Filas is indexed by number, so Filas[5] is the row for 05. NumMont1 pads the amount with
        // a trailing space.
        Assert.Equal((Sorteo, "100", "05 - 100 "), (lista.SorteoActual, lista.TotalVenta, lista.Filas[5].NumMont1));

        var tica = app.Modelo<ListaViewModel>(typeof(ListasTicaPage));
        await tica.CargarCommand.ExecuteAsync(null);
        Assert.Equal(("Lista Tica 🇨🇷", "30", "05 - 30 "), (tica.Titulo, tica.TotalVenta, tica.Filas[5].NumMont1));

        // Turning reventados on fills NumMont4 with the reventado amount for 05.
        await lista.AlternarReventadosCommand.ExecuteAsync(null);
        Assert.Equal((true, "R/ 20"), (lista.IncluirReventados, lista.Filas[5].NumMont4));
    }

    [Fact]
    public async Task ExportarLista_CompartirTextoYSinRenderizadorLaImagenLoDice()
    {
        var app = await CrearAsync();
        await VenderAsync(app, 5, 100);
        var vm = app.Modelo<ListaViewModel>(typeof(ExportarListaPage));
        await vm.CargarCommand.ExecuteAsync(null);

        await vm.CompartirTextoCommand.ExecuteAsync(null);
        // The headless launcher keeps the last share request as text: the title in quotes, then
        // the body with draw, total and rows.
        var compartido = EntornoHeadless.Lanzador.UltimaSolicitud;
        Assert.StartsWith($"compartir texto \"Lista {Sorteo}\": Sorteo: {Sorteo}", compartido);
        Assert.Contains("Total: 100", compartido);
        Assert.Contains("05 - 100", compartido);

        // There is no renderer in the headless host, so capturing the Border fails with an alert,
        // which is accepted. Assert.Same proves that no new share request was made.
        var alerta = await app.ResponderAsync(() => vm.CompartirImagenCommand.ExecuteAsync(new Border()), true);
        Assert.Equal("No se pudo capturar la imagen de la lista.", alerta.Mensaje);
        Assert.Same(compartido, EntornoHeadless.Lanzador.UltimaSolicitud);
    }

    [Fact]
    public async Task ListasJuega3YJuegaFecha_SumanCadaJugadaDeLosTicketsVigentes()
    {
        var app = await CrearAsync();
        var compras = app.Get<ICompraRepository>();
        // Only live Tica Juega 3 tickets count: the annulled 99 on 123 and the non-Tica 50 on 123
        // are left out. "007" counts as 7, so 7 = 5 + 20 = 25 and 123 = 10, total 35, ordered by
        // number.
        await compras.AgregarAsync(new CompraEntity { Sorteo = "J3", Ventas = "10 x 123;5 x 7;", EsParley = true, EsTica = true });
        await compras.AgregarAsync(new CompraEntity { Sorteo = "J3", Ventas = "20 x 007;", EsParley = true, EsTica = true });
        await compras.AgregarAsync(new CompraEntity { Sorteo = "J3", Ventas = "99 x 123;", EsParley = true, EsTica = true, EsAnulada = true });
        await compras.AgregarAsync(new CompraEntity { Sorteo = "J3", Ventas = "50 x 123;", EsParley = true });
        // Juega Fecha sums per day and month: 07/Marzo = 20 + 10 = 30 and 01/Enero = 5, total 35,
        // with January listed first.
        await compras.AgregarAsync(new CompraEntity { Sorteo = "JF", Ventas = "20 x 07/Marzo;5 x 01/Enero;", EsJuegaFecha = true });
        await compras.AgregarAsync(new CompraEntity { Sorteo = "JF", Ventas = "10 x 07/Marzo;", EsJuegaFecha = true });
        var sesion = app.Get<ISessionState>();
        // The lists load the draws named in these session fields.
        sesion.SorteoActualParleyTica = new Sorteo { Nombre = "J3" };
        sesion.SorteoActualJuegaFecha = new Sorteo { Nombre = "JF" };

        var juega3 = app.Modelo<ParleyListaViewModel>(typeof(ParleyListaTicaPage));
        await juega3.CargarCommand.ExecuteAsync(null);
        Assert.Equal("7:25 123:10", string.Join(" ", juega3.Jugadas.Select(j => $"{j.Numero}:{j.Monto}")));
        Assert.Equal(("Juega 3 Tica · Lista", "35"), (juega3.Titulo, juega3.Total));

        var fecha = app.Modelo<JuegaFechaListaViewModel>(typeof(JuegaFechaListaPage));
        await fecha.CargarCommand.ExecuteAsync(null);
        Assert.Equal("01/Enero:5 07/Marzo:30", string.Join(" ", fecha.Jugadas.Select(j => $"{j.Dia}/{j.Mes}:{j.Monto}")));
        Assert.Equal("35", fecha.Total);
    }

    [Fact]
    public async Task Compradores_ListaLosRecibosDelPaisEnviaElTicketYRepiteEnLaVenta()
    {
        var app = await CrearAsync();
        await VenderAsync(app, 5, 100, reventado: 20);
        // The Tica sale on 08 is not on the Nicaragua buyers page, so only the 100+20 receipt
        // appears there.
        await VenderAsync(app, 8, 30, esTica: true);
        var vm = app.Modelo<CompradoresViewModel>(typeof(CompradoresPage));
        await vm.CargarCommand.ExecuteAsync(null);
        var compra = Assert.Single(vm.Compras);
        Assert.Equal(Sorteo, vm.SorteoActual);
        Assert.EndsWith("100+20", compra.Monto);

        // Sending the receipt shares its text titled with the invoice number. Because the ticket
        // has a reventado, it includes the REV section.
        await vm.EnviarDigitalCommand.ExecuteAsync(compra);
        var compartido = EntornoHeadless.Lanzador.UltimaSolicitud;
        Assert.StartsWith($"compartir texto \"Factura {compra.NumFactura}\"", compartido);
        Assert.Contains($"No Venta: {compra.NumFactura}", compartido);
        Assert.Contains("--------REV--------", compartido);

        // Repeating runs on the main thread and navigates to //ventas. The sales view model fills
        // its lines after appearing, so EsperarAsync waits for them.
        await EntornoHeadless.Hilo.InvocarAsync(() => vm.RepetirFacturaCommand.ExecuteAsync(compra));
        Assert.Equal("//ventas", Shell.Current.CurrentState.Location.ToString());
        var venta = (VentasViewModel)Shell.Current.CurrentPage.BindingContext;
        await EsperarAsync(() => venta.Lineas.Count > 0);
        var linea = Assert.Single(venta.Lineas);
        // The repeated line keeps number, amount and reventado from the original ticket.
        Assert.Equal((5, 100m, 20m), (linea.Numero, linea.Monto, linea.Reventado));
    }

    [Fact]
    public async Task Anular_SacaElTicketDeListasYPremiosYLoPasaAAnulados()
    {
        var app = await CrearAsync();
        await VenderAsync(app, 5, 100, reventado: 20);
        await VenderAsync(app, 7, 50);
        var vm = await CompradoresEnLineaAsync(app);
        await vm.CargarCommand.ExecuteAsync(null);
        // Compras[0] is the 100+20 ticket on 05, as the list and prize checks below show.
        var compra = vm.Compras[0];

        // The confirmation names the invoice and amount, and it is accepted. The annulled ticket
        // then leaves the buyers list.
        var alerta = await app.ResponderAsync(() => vm.AnularCommand.ExecuteAsync(compra), true);
        Assert.Equal($"¿Desea anular la factura {compra.NumFactura} por {compra.Monto}?", alerta.Mensaje);
        Assert.Equal($"Factura {compra.NumFactura} anulada.", vm.Mensaje);
        Assert.DoesNotContain(compra, vm.Compras);

        var lista = app.Modelo<ListaViewModel>(typeof(ListasPage));
        // With reventados shown, 05 has R/ 0. Toggling back, the total is only the 50 on 07 and
        // the 05 row is 0.
        await lista.AlternarReventadosCommand.ExecuteAsync(null);
        Assert.Equal("R/ 0", lista.Filas[5].NumMont4);
        await lista.AlternarReventadosCommand.ExecuteAsync(null);
        Assert.Equal(("50", "05 - 0 "), (lista.TotalVenta, lista.Filas[5].NumMont1));

        // Prizes for 05 come out zero, including the reventado, so annulled tickets never win.
        var premios = await app.Get<IPremioService>().CalcularPremiosAsync(Sorteo, 5, 0, 0, true);
        Assert.Equal((0d, 0d), (premios.PremioTotal, premios.TotalReventado));

        // The Nicaragua annulled list holds the ticket with an annul date. The Tica list stays
        // empty because the ticket was Nicaragua's.
        var anulados = app.Modelo<AnuladosViewModel>(typeof(AnuladosPage));
        await anulados.CargarCommand.ExecuteAsync(null);
        var anulado = Assert.Single(anulados.Anulados);
        Assert.Equal(compra.NumFactura, anulado.NumFactura);
        Assert.NotEmpty(anulado.FechaAnula);
        var anuladosTica = app.Modelo<AnuladosViewModel>(typeof(AnuladosTicaPage));
        await anuladosTica.CargarCommand.ExecuteAsync(null);
        Assert.Empty(anuladosTica.Anulados);
    }

    [Fact]
    public async Task Anular_SinLaGuardiaEnLineaOSinConfirmarNoAnula()
    {
        var app = await CrearAsync();
        await VenderAsync(app, 5, 100);

        // The app's own integrity check fails on this machine, so the guard stops the annulment.
        var sinLinea = app.Modelo<CompradoresViewModel>(typeof(CompradoresPage));
        await sinLinea.CargarCommand.ExecuteAsync(null);
        // Alerts are counted first, so the check after annulling shows that no confirmation was
        // asked.
        var alertas = EntornoHeadless.Alertas.Historial.Count;
        await sinLinea.AnularCommand.ExecuteAsync(sinLinea.Compras[0]);
        // The guard's refusal appears as the invalid-signature user message.
        Assert.Equal(IntegrityResult.InvalidSignature.ToUserMessage(), sinLinea.Mensaje);
        Assert.Equal(alertas, EntornoHeadless.Alertas.Historial.Count);

        var vm = await CompradoresEnLineaAsync(app);
        await vm.CargarCommand.ExecuteAsync(null);
        // Declining the confirmation keeps the ticket both on screen and in the repository.
        await app.ResponderAsync(() => vm.AnularCommand.ExecuteAsync(vm.Compras[0]), false);
        Assert.Single(vm.Compras);
        Assert.Single(await app.Get<ICompraRepository>().ObtenerPorSorteoAsync(Sorteo));
    }

    /// <summary>The app with the draw Prueba as the current one of Nicaragua and Tica.</summary>
    private static async Task<AppPrueba> CrearAsync()
    {
        var app = await AppPrueba.CrearAsync();
        await app.Get<ISorteoRepository>().AgregarAsync(new SorteoEntity { Nombre = Sorteo, Primero = 80 });
        var sesion = app.Get<ISessionState>();
        // Both current draws are the same Sorteo object named "Prueba".
        sesion.SorteoActual = sesion.SorteoActualTica = new Sorteo { Nombre = Sorteo };
        return app;
    }

    private static Task VenderAsync(AppPrueba app, int numero, decimal monto, decimal reventado = 0, bool esTica = false) =>
        app.VenderAsync(Sorteo, numero, monto, reventado, esTica).ContinueWith(t => Assert.True(t.Result.EsExitosa, t.Result.Mensaje));

    /// <summary>Compradores with a logged-in seller behind a guard that passes the integrity check.</summary>
    private static async Task<CompradoresViewModel> CompradoresEnLineaAsync(AppPrueba app)
    {
        var vm = ActivatorUtilities.CreateInstance<CompradoresViewModel>(app.Services, await app.GuardiaAsync());
        // The route is set by hand because no page is created here to set it.
        vm.RutaActual = "compradores";
        return vm;
    }

    private static async Task EsperarAsync(Func<bool> condicion)
    {
        // Checks every 20 ms, up to 300 times (about 6 s). It returns without failing on timeout,
        // leaving the caller's next assertion to report it.
        for (var i = 0; i < 300 && !condicion(); i++)
            await Task.Delay(20);
    }
}
