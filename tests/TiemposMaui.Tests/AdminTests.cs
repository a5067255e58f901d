using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Host;
using TiemposMaui.Migration;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;
using TiemposMaui.ViewModels;

namespace TiemposMaui.Tests;

// The Essentials stand-ins and the Android settings are process-wide: these tests run alone.
[CollectionDefinition(nameof(AdminTests), DisableParallelization = true)]
public sealed class AdminColeccion;

[Collection(nameof(AdminTests))]
public sealed class AdminTests
{
    [Fact]
    public async Task ResumenDiario_CuentaVentasAnuladasYPremiosPorPais()
    {
        var app = AppAdmin.Crear();
        await app.AgregarSorteoAsync(new SorteoEntity { Nombre = "Prueba NI", CodigoApi = "diaria", Primero = 80 });
        await app.AgregarSorteoAsync(new SorteoEntity { Nombre = "Prueba CR", CodigoApi = "juegatica", Primero = 80, EsTica = true });
        await app.VenderAsync("Prueba NI", 5, 100);
        await app.VenderAsync("Prueba NI", 7, 50);
        await app.VenderAsync("Prueba CR", 12, 200, esTica: true);
        var compras = app.Get<ICompraRepository>();
        var tica = (await compras.ObtenerTodasAsync()).Single(c => c.EsTica);
        tica.EsAnulada = true;
        await compras.ActualizarAsync(tica);
        await app.PublicarResultadoAsync("nicaragua", "diaria", "11:00", "05");

        var vm = app.Get<ResumenDiarioViewModel>();
        await vm.CargarCommand.ExecuteAsync(null);

        Assert.Equal((2, 1), (vm.TicketsValidos, vm.TicketsAnulados));
        Assert.Equal(("350.00", "150.00", "200.00"), (vm.TotalVentaBruta, vm.TotalVendido, vm.TotalAnulado));
        // 100 on the winning 05 pays 100 x 80.
        Assert.Equal(("8,000.00", "-7,850.00", false), (vm.TotalPremios, vm.TotalGanancia, vm.GananciaPositiva));
        Assert.Equal(["Nicaragua", "Costa Rica"], vm.Grupos.Select(g => g.Pais));
        var tiempos = vm.Grupos[0].Filas.Single();
        Assert.Equal(("Diaria", "Prueba NI", 2, "05"), (tiempos.Juego, tiempos.Sorteo, tiempos.Tickets, tiempos.NumeroGanador));
        Assert.Equal((0, 1, "200.00"), (vm.Grupos[1].Tickets, vm.Grupos[1].Filas[0].Anulados, vm.Grupos[1].VentaBrutaTexto));
        Assert.Equal("Resumen en línea no disponible.", vm.TextoOnline);
    }

    [Fact]
    public async Task ResumenPorSorteo_FiltraPorGrupoYHorarioLocalYEnLinea()
    {
        var app = AppAdmin.Crear();
        await SorteosOficialesService.AsegurarAsync(app.Get<ISorteoRepository>());
        await app.VenderConfirmadaAsync("Nicaragua 11am", 5, 100);
        await app.VenderConfirmadaAsync("Honduras 11am", 6, 40, esHonduras: true);
        await app.VenderConfirmadaAsync("Nicaragua 3pm", 7, 30);
        await app.VenderConfirmadaAsync("Tica 1pm", 8, 20, esTica: true);
        var auth = ActivatorUtilities.CreateInstance<AuthService>(app.Services, new IntegridadValida());
        Assert.True((await auth.LoginAsync("vendedor1", "vende1234")).ok);
        await ActivatorUtilities.CreateInstance<SyncService>(app.Services, auth).SincronizarAsync();
        var vm = ActivatorUtilities.CreateInstance<ResumenPorSorteoViewModel>(app.Services,
            ActivatorUtilities.CreateInstance<ResumenOnlineService>(app.Services, auth));

        await vm.CargarCommand.ExecuteAsync(null);

        var grupo = Assert.Single(vm.Grupos);
        Assert.Equal("Nicaragua + Honduras + El Salvador · 11:00 AM", grupo.Pais);
        Assert.Equal((2, "140.00"), (vm.TicketsValidos, vm.TotalVendido));
        Assert.Equal(["Nicaragua 11am", "Honduras 11am"], grupo.Filas.Where(f => f.Tickets > 0).Select(f => f.Sorteo));
        var enLinea = Assert.Single(vm.GruposOnline);
        Assert.Equal((grupo.Pais, 2, 140m), (enLinea.Pais, enLinea.Tickets, enLinea.VentaNeta));

        vm.GrupoSeleccionado = "Costa Rica";
        while (vm.CargarCommand.ExecutionTask is { IsCompleted: false } carga) await carga;

        Assert.Equal(["13:00", "16:30", "19:30"], vm.HorariosDisponibles);
        Assert.Equal(("13:00", 1, "20.00"), (vm.HorarioSeleccionado, vm.TicketsValidos, vm.TotalVendido));
        Assert.Equal(1, Assert.Single(vm.GruposOnline).Tickets);
    }

    [Fact]
    public async Task Restricciones_GuardadasSeAplicanALaVenta()
    {
        var app = AppAdmin.Crear();
        var vm = app.Get<RestriccionesViewModel>();
        await vm.CargarCommand.ExecuteAsync(null);
        Assert.Equal(100, vm.Restricciones.Count);
        vm.Restricciones[7].MontoTexto = "bloqueado";
        vm.Restricciones[8].MontoTexto = "100";
        await vm.GuardarCommand.ExecuteAsync(null);

        var otra = app.Get<RestriccionesViewModel>();
        await otra.CargarCommand.ExecuteAsync(null);
        Assert.Equal(("B", "100", ""), (otra.Restricciones[7].MontoTexto, otra.Restricciones[8].MontoTexto, otra.Restricciones[9].MontoTexto));

        await app.AgregarSorteoAsync(new SorteoEntity { Nombre = "Prueba", Primero = 80 });
        Assert.Equal(EstadoVenta.Rechazada, (await app.VenderAsync("Prueba", 7, 10)).Estado);
        Assert.Equal(EstadoVenta.RequiereConfirmacion, (await app.VenderAsync("Prueba", 8, 150)).Estado);
        Assert.Equal(EstadoVenta.Exitosa, (await app.VenderAsync("Prueba", 8, 100)).Estado);
    }

    [Fact]
    public async Task FondoCuentas_MovimientosCambianElAcumulado()
    {
        var app = AppAdmin.Crear();
        var vm = app.Get<FondoCuentasViewModel>();
        await vm.CargarCommand.ExecuteAsync(null);
        vm.Monto = "500";
        vm.Concepto = "Caja";
        await vm.DepositarCommand.ExecuteAsync(null);
        vm.Monto = "200";
        await vm.RetirarCommand.ExecuteAsync(null);

        Assert.Equal(300m, await app.Get<IConfiguracionService>().ObtenerAcumuladoFondoAsync());
        Assert.Equal("C$300.00", vm.Acumulado);
        Assert.Equal(["Retiro C$200", "Depósito C$500 Caja"], vm.Movimientos.Select(m => m.Texto));
        Assert.Equal(2, (await app.Get<IMovimientoFondoRepository>().ObtenerTodosAsync()).Count);
    }

    [Fact]
    public async Task Parametros_GuardadosLosUsaElTicket()
    {
        var app = AppAdmin.Crear();
        var vm = app.Get<ParametrosViewModel>();
        await vm.CargarCommand.ExecuteAsync(null);
        Assert.Equal(("C$", "4", true), (vm.SignoMoneda, vm.NumerosPorFila, vm.Juega3Habilitado));
        (vm.Encabezado, vm.Mensaje1, vm.Mensaje2, vm.SignoMoneda, vm.Reventados) = ("TIEMPOS LA SUERTE", "Gracias", "Suerte", "L", "70");
        (vm.Imprime, vm.Juega3Habilitado, vm.NumerosPorFila) = (true, false, "5");
        await vm.GuardarCommand.ExecuteAsync(null);

        var config = app.Get<IConfiguracionService>();
        var texto = await VentaService.GenerarTextoTicketGenericoAsync(config, app.Get<ISorteoRepository>(), "1", "Diaria",
            "Prueba", "ana", "cliente", "05/03/2025 10:15:00", "5 x 07;", "2 x 07;", true, false);
        Assert.Contains("TIEMPOS LA SUERTE", texto);
        Assert.Contains("Gracias", texto);
        Assert.Contains("Suerte", texto);
        Assert.Contains("L140", texto); // 2 reventado x 70
        Assert.True(await config.ObtenerImprimeAsync());
        Assert.False(await config.ObtenerParleyHabilitadoAsync());
        Assert.Equal(5, await config.ObtenerNumerosPorFilaAsync());
    }

    [Fact]
    public async Task Parametros_EligeLaImpresoraEntreLasEmparejadas()
    {
        var app = AppAdmin.Crear();
        AndroidEntorno.Impresoras = [("PT-210", "AA:BB:CC:DD:EE:01"), ("MTP-II", "AA:BB:CC:DD:EE:02")];
        var vm = app.Get<ParametrosViewModel>();
        await vm.CargarCommand.ExecuteAsync(null);
        Assert.Equal(["PT-210", "MTP-II"], vm.Impresoras.Select(i => i.Nombre));
        Assert.Null(vm.ImpresoraSeleccionada);

        vm.ImpresoraSeleccionada = vm.Impresoras[1];
        await vm.GuardarCommand.ExecuteAsync(null);

        Assert.Equal("AA:BB:CC:DD:EE:02", await app.Get<IConfiguracionService>().ObtenerMacImpresoraAsync());
        var otra = app.Get<ParametrosViewModel>();
        await otra.CargarCommand.ExecuteAsync(null);
        Assert.Equal("MTP-II", otra.ImpresoraSeleccionada?.Nombre);
    }

    [Fact]
    public async Task Bitacora_MuestraLasEntradasDeLaMigracion()
    {
        var app = AppAdmin.Crear();
        File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "Nica_Compras.txt"), "linea rota\n");
        await app.Get<ILegacyMigrator>().MigrarAsync();

        var vm = app.Get<BitacoraViewModel>();
        vm.CargarCommand.Execute(null);

        Assert.StartsWith("[ERROR] Fallo al procesar 'Nica_Compras.txt'.", Assert.Single(vm.Entradas));
    }

    [Fact]
    public async Task Administracion_RechazaValoresInvalidosSinGuardar()
    {
        var app = AppAdmin.Crear();
        var restricciones = app.Get<RestriccionesViewModel>();
        await restricciones.CargarCommand.ExecuteAsync(null);
        restricciones.Restricciones[3].MontoTexto = "100";
        restricciones.Restricciones[4].MontoTexto = "mucho";
        await restricciones.GuardarCommand.ExecuteAsync(null);
        Assert.StartsWith("Valor inválido en el número 04", restricciones.Mensaje);
        Assert.All(await app.Get<IRestriccionRepository>().ObtenerTodasAsync(), r => Assert.Equal("", r.MontoTexto));

        var fondo = app.Get<FondoCuentasViewModel>();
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

    private sealed class IntegridadValida : IAppIntegrityService
    {
        public Task<IntegrityResult> ValidateAsync() => Task.FromResult(IntegrityResult.Valid);
        public string GetSigningCertificateSha256() => string.Empty;
        public bool IsDebugBuild() => false;
        public bool IsPackageNameValid() => true;
    }

    /// <summary>The app from its container over a fresh data folder, with the backend stand-in on loopback.</summary>
    private sealed class AppAdmin
    {
        private static readonly Lazy<string> Backend = new(IniciarBackend);

        public required IServiceProvider Services { get; init; }

        public static AppAdmin Crear()
        {
            var carpeta = Path.Combine(Path.GetTempPath(), "admin-" + Guid.NewGuid().ToString("N"));
            EntornoHeadless.Instalar(carpeta);
            AndroidEntorno.CarpetaDatos = carpeta;
            var api = ApiConfiguration.Default;
            api.SalesApiBaseUrl = api.WebBaseUrl = api.ResultadosApiBaseUrl = Backend.Value;
            return new AppAdmin { Services = MauiProgram.CreateMauiApp().Services };
        }

        public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

        public Task AgregarSorteoAsync(SorteoEntity sorteo) => Get<ISorteoRepository>().AgregarAsync(sorteo);

        public Task<ResultadoVenta> VenderAsync(string sorteo, int numero, decimal monto, bool esTica = false) =>
            Get<IVentaService>().RegistrarVentaAsync(sorteo, [new Venta { Numero = numero, Monto = monto }], "cliente", false, false, esTica);

        /// <summary>The confirmed-sale path, which skips the draw's closing time.</summary>
        public async Task VenderConfirmadaAsync(string sorteo, int numero, decimal monto, bool esTica = false, bool esHonduras = false)
        {
            var ventas = Get<IVentaService>();
            var compra = await ventas.PrepararCompraAsync(sorteo, [new Venta { Numero = numero, Monto = monto }], "cliente", false, esTica, esHonduras);
            compra.Uuid = Guid.NewGuid().ToString("D");
            await ventas.GuardarCompraConfirmadaAsync(compra, false, esTica, esHonduras);
        }

        public async Task PublicarResultadoAsync(string pais, string juego, string hora, string resultado)
        {
            using var http = new HttpClient();
            var r = await http.PostAsJsonAsync($"{Backend.Value}/api/v2/results/public/{pais}/resultados/{juego}",
                new { fecha = DateTime.Today.ToString("yyyy-MM-dd"), hora, numero_sorteo = "1", resultado });
            r.EnsureSuccessStatusCode();
        }

        private static string IniciarBackend()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)escucha.LocalEndpoint).Port}";
            escucha.Stop();
            var datos = Path.Combine(Path.GetTempPath(), "admin-backend-" + Guid.NewGuid().ToString("N"));
            var entrada = System.Reflection.Assembly.Load("Backend").EntryPoint!;
            new Thread(() => entrada.Invoke(null, [new[] { "--urls", url, "--data", datos }])) { IsBackground = true }.Start();
            using var http = new HttpClient();
            for (var i = 0; i < 100; i++)
            {
                try { if (http.GetAsync($"{url}/api/v2/health/live").Result.IsSuccessStatusCode) return url; }
                catch (AggregateException) { Thread.Sleep(100); }
            }
            throw new InvalidOperationException("El backend no arrancó.");
        }
    }
}
