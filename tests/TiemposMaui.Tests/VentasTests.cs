/*
 * Tests of the sales screens: Tiempos in two countries with printing, number restrictions, a
 * failing online guard, repeating an invoice, Juega 3, Juega Fecha, and the menu. CrearAsync logs
 * in through the guard, ensures the official draws and adds four test draws. PantallaAsync builds
 * a view model with that guard, builds its page, runs Aparecer and picks a draw. Commands that
 * touch bound state run inside app.En. Invoice numbers come from one counter in configuration that
 * starts at 0 in each new app and is shared by every kind of sale.
 */
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;
using TiemposMaui.ViewModels;
using TiemposMaui.Views;

namespace TiemposMaui.Tests;

public sealed class VentasTests
{
    [Fact]
    public async Task Tiempos_VendeEnDosPaisesConTotalesFacturaEImpresion()
    {
        var (app, guardia) = await CrearAsync();
        var config = app.Get<IConfiguracionService>();
        // Turns printing on and sets the printer MAC. The printed bytes go to a file in the app
        // folder named after that MAC.
        await config.GuardarValorAsync("swImprime", "True");
        await config.EstablecerMacImpresoraAsync(AppPrueba.Mac);

        var vender = await PantallaAsync<VenderViewModel>(app, typeof(VenderPage), guardia, "Prueba");
        await app.En(() =>
        {
            (vender.Numero, vender.Monto) = ("123", "10");
            vender.AgregarCommand.Execute(null);
            // "123" is refused as outside 00–99, so no line is added.
            Assert.Equal("Digite un número de 00 a 99.", vender.Mensaje);
            (vender.Numero, vender.Monto, vender.EsReventado, vender.MontoReventado) = ("5", "100", true, "20");
            vender.AgregarCommand.Execute(null);
            (vender.Numero, vender.Monto, vender.EsReventado) = ("42", "50", false);
            vender.AgregarCommand.Execute(null);
            // The total counts the reventado: 100 + 20 + 50 = 170.
            Assert.Equal("170", vender.Total);
            return vender.VenderCommand.ExecuteAsync(null);
        });
        // The message shows the total as plain bets plus reventado (150+20). After selling, the
        // total returns to "0" and the lines are cleared, but the chosen draw stays.
        Assert.Equal("Venta registrada. Factura 0, total C$150+20. Ticket impreso.", vender.Mensaje);
        Assert.Equal(("0", "Prueba"), (vender.Total, app.Get<ISessionState>().SorteoActual!.Nombre));
        Assert.Empty(vender.Lineas);

        var tica = await PantallaAsync<VentasViewModel>(app, typeof(VentasTicaPage), guardia, "Prueba Tica");
        Assert.Equal("Ventas Tica 🇨🇷", tica.Titulo);
        await app.En(() =>
        {
            (tica.Numero, tica.Monto) = ("07", "30");
            tica.AgregarCommand.Execute(null);
            return tica.VenderCommand.ExecuteAsync(null);
        });
        // The Tica sale gets invoice 1 because the counter is shared across countries.
        Assert.Equal("Venta registrada. Factura 1, total C$30. Ticket impreso.", tica.Mensaje);
        Assert.Contains("Sorteo: Prueba Tica", tica.TextoTicket);

        var compras = app.Get<ICompraRepository>();
        var nica = Assert.Single(await compras.ObtenerPorSorteoAsync("Prueba"));
        // The reventado is stored both as an amount and as its own "20 x 05;" line in
        // VentaReventada.
        Assert.Equal(("100 x 05;50 x 42;", "20"), (nica.Ventas, nica.MontoReventado));
        Assert.Contains("20 x 05;", nica.VentaReventada);
        Assert.Equal("30 x 07;", Assert.Single(await compras.ObtenerTicaAsync("Prueba Tica")).Ventas);
        Assert.Equal(2, await config.ObtenerNumeroFacturaAsync());
        // Both sales appear in the one printer file, so each ticket is appended rather than
        // overwriting the last.
        var impreso = File.ReadAllText(Path.Combine(app.Carpeta, "impresora-00_11_22_33_44_55.bin"));
        Assert.Contains("No Venta: 0", impreso);
        Assert.Contains("Sorteo: Prueba Tica", impreso);
    }

    [Fact]
    public async Task Restricciones_BloqueadoSeRechazaYSobreLimitePideConfirmacion()
    {
        var (app, guardia) = await CrearAsync();
        // A MontoTexto of "0" blocks 13 outright, while "100" caps sales on 25.
        await app.Get<IRestriccionRepository>().AgregarRangoAsync([
            new RestriccionEntity { Numero = 13, NumberText = "13", MontoTexto = "0" },
            new RestriccionEntity { Numero = 25, NumberText = "25", MontoTexto = "100" }]);
        var vm = await PantallaAsync<VentasViewModel>(app, typeof(VentasPage), guardia, "Prueba");
        var compras = app.Get<ICompraRepository>();

        await app.En(() =>
        {
            (vm.Numero, vm.Monto) = ("13", "10");
            vm.AgregarCommand.Execute(null);
            return vm.VenderCommand.ExecuteAsync(null);
        });
        // The blocked line stays on screen, so it is removed with Quitar before the next sale.
        Assert.Equal("Esta venta no se puede realizar: 13", vm.Mensaje);

        await app.En(() =>
        {
            vm.QuitarCommand.Execute(vm.Lineas[0]);
            (vm.Numero, vm.Monto) = ("25", "150");
            vm.AgregarCommand.Execute(null);
        });
        // 150 on 25 is over the cap of 100, so a confirmation appears. Declining it keeps the line
        // and stores nothing.
        var alerta = await app.ResponderAsync(() => vm.VenderCommand.ExecuteAsync(null), aceptar: false);
        Assert.Equal(("Restricción", "Esta venta sobrepasa el monto de 25 ¿Desea realizarla?"), (alerta.Titulo, alerta.Mensaje));
        Assert.Equal(("Venta no realizada.", 1), (vm.Mensaje, vm.Lineas.Count));
        Assert.Empty(await compras.ObtenerPorSorteoAsync("Prueba"));

        await app.ResponderAsync(() => vm.VenderCommand.ExecuteAsync(null), aceptar: true);
        // Accepting the confirmation sells as invoice 0, because the refused and declined attempts
        // did not use the counter.
        Assert.StartsWith("Venta registrada. Factura 0", vm.Mensaje);
        Assert.Equal("150 x 25;", Assert.Single(await compras.ObtenerPorSorteoAsync("Prueba")).Ventas);
    }

    [Fact]
    public async Task GuardiaEnLinea_ConElServidorCaidoNoVende()
    {
        var (app, guardia) = await CrearAsync();
        var caido = new ApiConfiguration { WebBaseUrl = AppPrueba.UrlLibre() };
        // The guard points at the URL from UrlLibre, so the online check fails before any sale is
        // stored.
        var vm = await PantallaAsync<VentasViewModel>(app, typeof(VentasPage), await app.GuardiaAsync(caido), "Prueba");

        await app.En(() =>
        {
            (vm.Numero, vm.Monto) = ("10", "5");
            vm.AgregarCommand.Execute(null);
            return vm.VenderCommand.ExecuteAsync(null);
        });

        Assert.Equal("No se pudo establecer conexion con el servidor. Verifique su conexion.", vm.Mensaje);
        // The line is kept so the sale can be retried.
        Assert.Single(vm.Lineas);
        Assert.Empty(await app.Get<ICompraRepository>().ObtenerPorSorteoAsync("Prueba"));
    }

    [Fact]
    public async Task Repeticion_LlenaLasLineasAlAparecer()
    {
        var (app, guardia) = await CrearAsync();
        // Preparar hands the invoice to the next sales screen that appears. "05-06" expands into
        // two lines of 100 each, and the reventado "20 x 06;" attaches to 06.
        app.Get<IRepeticionFacturaService>().Preparar(new Compra
        {
            NumFactura = "9", Sorteo = "Prueba Tica", Ventas = "100 x 05-06;50 x 42;", Cliente = "Ana", EsTica = true,
            VentaReventada = "--------REV-------- \n      20 x 06;"
        });

        // No draw is passed: appearing selects the repeated invoice's draw.
        var vm = await PantallaAsync<VentasViewModel>(app, typeof(VentasTicaPage), guardia);

        Assert.Equal("Prueba Tica", vm.SorteoSeleccionado!.Nombre);
        Assert.Equal([(5, 100m, 0m), (6, 100m, 20m), (42, 50m, 0m)], vm.Lineas.Select(l => (l.Numero, l.Monto, l.Reventado)));
        // 100 + 100 + 20 + 50 = 270, and the client name is copied.
        Assert.Equal(("Ana", "270", "Repitiendo factura 9."), (vm.Cliente, vm.Total, vm.Mensaje));
    }

    [Fact]
    public async Task Juega3_VendeYRechazaNumerosRestringidos()
    {
        var (app, guardia) = await CrearAsync();
        // Both restrictions are for Honduras Juega 3. MontoTexto "B" blocks 123, and "1000" caps
        // 456.
        await app.Get<IRestriccionRepository>().AgregarRangoAsync([
            new RestriccionEntity { Numero = 123, NumberText = "123", MontoTexto = "B", Country = "Honduras", Game = "Juega 3" },
            new RestriccionEntity { Numero = 456, NumberText = "456", MontoTexto = "1000", Country = "Honduras", Game = "Juega 3" }]);
        var vm = await PantallaAsync<ParleyViewModel>(app, typeof(ParleyHondurasPage), guardia, "Prueba J3");
        Assert.Equal("Juega 3 Honduras", vm.Titulo);

        async Task VenderAsync(string numero, string monto) => await app.En(() =>
        {
            (vm.Numero, vm.Monto) = (numero, monto);
            vm.AgregarCommand.Execute(null);
            return vm.VenderCommand.ExecuteAsync(null);
        });

        await VenderAsync("123", "100");
        Assert.Equal("Esta venta no se puede realizar. Número bloqueado: 123", vm.Mensaje);
        await app.En(() => vm.CerrarCommand.Execute(null));
        // 600 on 456 is within the cap and sells as invoice 0, because the blocked attempt did not
        // use the counter.
        await VenderAsync("456", "600");
        Assert.Equal("Venta Juega 3 registrada. Factura 0, total C$600.", vm.Mensaje);
        // The earlier bet on the draw counts against the limit.
        await VenderAsync("456", "600");
        // The second 600 brings the draw to 1200 on 456, which is over 1000, so it is refused.
        Assert.Equal("Esta venta sobrepasa la restricción del número: 456", vm.Mensaje);

        var compra = Assert.Single(await app.Get<ICompraRepository>().ObtenerParleyAsync("Prueba J3", false, true, false));
        Assert.Equal("600 x 456;", compra.Ventas);
        // The prize is 600 × 600 = 360000, from the draw's first multiplier of 600.
        var premio = await app.Get<IPremioService>().CalcularPremiosParleyAsync("Prueba J3", 456, 0, 0, esHonduras: true);
        Assert.Equal(360000, premio.PremioTotal);
    }

    [Fact]
    public async Task JuegaFecha_SoloHabilitadoVendeDiaYMes()
    {
        var (app, guardia) = await CrearAsync();
        var config = app.Get<IConfiguracionService>();
        // With swJuegaFecha off, appearing shows the message and loads no draws. After turning it
        // on, the screen has to appear again to load them.
        await config.GuardarValorAsync("swJuegaFecha", "False");
        var vm = await PantallaAsync<JuegaFechaViewModel>(app, typeof(JuegaFechaPage), guardia);
        Assert.Equal("Juega Fecha no está habilitado.", vm.Mensaje);
        Assert.Empty(vm.Sorteos);

        await config.GuardarValorAsync("swJuegaFecha", "True");
        await app.En(() => vm.AparecerCommand.ExecuteAsync(null));
        await app.En(() =>
        {
            vm.SorteoSeleccionado = vm.Sorteos.Single(s => s.Nombre == "Prueba Fecha");
            (vm.Dia, vm.Mes, vm.Monto) = ("30", "Febrero", "20");
            vm.AgregarCommand.Execute(null);
            // 30 Febrero is refused. 7 Marzo with 20 then sells as invoice 0.
            Assert.Equal("Digite un día válido para el mes.", vm.Mensaje);
            (vm.Dia, vm.Mes) = ("7", "Marzo");
            vm.AgregarCommand.Execute(null);
            return vm.VenderCommand.ExecuteAsync(null);
        });

        Assert.Equal("Venta Juega Fecha registrada. Factura 0, total C$20.", vm.Mensaje);
        Assert.Contains("Apuesta  Mes     Monto  Ganancia", vm.TextoTicket);
        // The winnings column is 20 × 200 = 4000, from the draw's multiplier of 200.
        Assert.Contains("  07      Marzo     C$20  C$4000", vm.TextoTicket);
        // Only the first day and month are given; the remaining date slots are empty.
        var premio = await app.Get<IPremioService>().CalcularPremiosJuegaFechaAsync("Prueba Fecha", "07", "Marzo", "", "", "", "");
        Assert.Equal(4000, premio.PremioTotal);
    }

    [Fact]
    public async Task Menu_EligeElSorteoAbrePantallasYCierraSesion()
    {
        var (app, guardia) = await CrearAsync();
        // The menu page comes from the container, and its BindingContext is the MenuViewModel.
        var menu = (MenuViewModel)app.Get<MenuPage>().BindingContext;
        await app.En(() => menu.AparecerCommand.ExecuteAsync(null));
        Assert.Contains(menu.Opciones, o => o.Ruta == "parleyhonduras");

        // Choosing a Tica draw in the menu sets the session's current Tica draw. The Tica sales
        // screen then preselects it on appearing without being told.
        await app.En(() => menu.SorteoSeleccionado = menu.Sorteos.Single(s => s.Nombre == "Prueba Tica"));
        Assert.Equal("Prueba Tica", app.Get<ISessionState>().SorteoActualTica!.Nombre);
        var tica = await PantallaAsync<VentasViewModel>(app, typeof(VentasTicaPage), guardia);
        Assert.Equal("Prueba Tica", tica.SorteoSeleccionado!.Nombre);

        await app.En(() => menu.AbrirCommand.ExecuteAsync(menu.Opciones.Single(o => o.Titulo == "Tutorial")));
        Assert.Equal("//tutorial", Shell.Current.CurrentState.Location.OriginalString);
        // Logging out from the menu returns to //login and empties the access token.
        await app.En(() => menu.CerrarSesionCommand.ExecuteAsync(null));
        Assert.Equal("//login", Shell.Current.CurrentState.Location.OriginalString);
        Assert.Equal("", app.Get<ISessionState>().AccessToken);
    }

    /// <summary>The app with a seller logged in and draws of each kind that never close.</summary>
    private static async Task<(AppPrueba App, IOnlineGuardService Guardia)> CrearAsync()
    {
        var app = await AppPrueba.CrearAsync();
        var guardia = await app.GuardiaAsync();
        var sorteos = app.Get<ISorteoRepository>();
        await SorteosOficialesService.AsegurarAsync(sorteos);
        await sorteos.AgregarRangoAsync([
            new SorteoEntity { Nombre = "Prueba", Primero = 80, Consecutivo = 100 },
            new SorteoEntity { Nombre = "Prueba Tica", Primero = 80, EsTica = true, Consecutivo = 101 },
            new SorteoEntity { Nombre = "Prueba J3", Primero = 600, EsJuega3 = true, EsHonduras = true, Consecutivo = 102 },
            new SorteoEntity { Nombre = "Prueba Fecha", Primero = 200, EsJuegaFecha = true, Consecutivo = 103 }]);
        return (app, guardia);
    }

    /// <summary>
    /// The view model as the container makes it but with the given online guard, on its page (which sets the
    /// route), shown, with <paramref name="sorteo"/> chosen in its picker.
    /// </summary>
    private static async Task<T> PantallaAsync<T>(AppPrueba app, Type pagina, IOnlineGuardService guardia, string? sorteo = null)
        where T : ViewModelBase
    {
        // The guard is passed explicitly; every other constructor parameter comes from the
        // container.
        var vm = ActivatorUtilities.CreateInstance<T>(app.Services, guardia);
        // The page is made only for its side effect on the view model and is then dropped.
        ActivatorUtilities.CreateInstance(app.Services, pagina, vm);
        // dynamic reaches AparecerCommand, SorteoSeleccionado and Sorteos, which exist on each
        // concrete view model but are not on ViewModelBase. A missing member fails at run time.
        dynamic pantalla = vm;
        // The cast to Task lets app.En wait for the dynamic command call.
        await app.En(() => (Task)pantalla.AparecerCommand.ExecuteAsync(null));
        if (sorteo is not null)
            await app.En(() => { pantalla.SorteoSeleccionado = ((IEnumerable<Sorteo>)pantalla.Sorteos).Single(s => s.Nombre == sorteo); });
        return vm;
    }
}
