using System.Net;
using System.Net.Sockets;
using Android.Runtime;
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
    private const string Sorteo = "Prueba";

    [Fact]
    public async Task Listas_CadaPaisConSusVentasYLosReventadosAlAlternar()
    {
        var app = await AppRegistros.CrearAsync();
        await app.VenderAsync(5, 100, reventado: 20);
        await app.VenderAsync(5, 30, esTica: true);

        var lista = app.Modelo<ListaViewModel>(typeof(ListasPage));
        await lista.CargarCommand.ExecuteAsync(null);
        Assert.Equal((Sorteo, "100", "05 - 100 "), (lista.SorteoActual, lista.TotalVenta, lista.Filas[5].NumMont1));

        var tica = app.Modelo<ListaViewModel>(typeof(ListasTicaPage));
        await tica.CargarCommand.ExecuteAsync(null);
        Assert.Equal(("Lista Tica 🇨🇷", "30", "05 - 30 "), (tica.Titulo, tica.TotalVenta, tica.Filas[5].NumMont1));

        await lista.AlternarReventadosCommand.ExecuteAsync(null);
        Assert.Equal((true, "R/ 20"), (lista.IncluirReventados, lista.Filas[5].NumMont4));
    }

    [Fact]
    public async Task ExportarLista_CompartirTextoYSinRenderizadorLaImagenLoDice()
    {
        var app = await AppRegistros.CrearAsync();
        await app.VenderAsync(5, 100);
        var vm = app.Modelo<ListaViewModel>(typeof(ExportarListaPage));
        await vm.CargarCommand.ExecuteAsync(null);

        await vm.CompartirTextoCommand.ExecuteAsync(null);
        var compartido = EntornoHeadless.Lanzador.UltimaSolicitud;
        Assert.StartsWith($"compartir texto \"Lista {Sorteo}\": Sorteo: {Sorteo}", compartido);
        Assert.Contains("Total: 100", compartido);
        Assert.Contains("05 - 100", compartido);

        var alerta = await app.ResponderAsync(() => vm.CompartirImagenCommand.ExecuteAsync(new Border()), true);
        Assert.Equal("No se pudo capturar la imagen de la lista.", alerta.Mensaje);
        Assert.Same(compartido, EntornoHeadless.Lanzador.UltimaSolicitud);
    }

    [Fact]
    public async Task ListasJuega3YJuegaFecha_SumanCadaJugadaDeLosTicketsVigentes()
    {
        var app = await AppRegistros.CrearAsync();
        var compras = app.Get<ICompraRepository>();
        await compras.AgregarAsync(new CompraEntity { Sorteo = "J3", Ventas = "10 x 123;5 x 7;", EsParley = true, EsTica = true });
        await compras.AgregarAsync(new CompraEntity { Sorteo = "J3", Ventas = "20 x 007;", EsParley = true, EsTica = true });
        await compras.AgregarAsync(new CompraEntity { Sorteo = "J3", Ventas = "99 x 123;", EsParley = true, EsTica = true, EsAnulada = true });
        await compras.AgregarAsync(new CompraEntity { Sorteo = "J3", Ventas = "50 x 123;", EsParley = true });
        await compras.AgregarAsync(new CompraEntity { Sorteo = "JF", Ventas = "20 x 07/Marzo;5 x 01/Enero;", EsJuegaFecha = true });
        await compras.AgregarAsync(new CompraEntity { Sorteo = "JF", Ventas = "10 x 07/Marzo;", EsJuegaFecha = true });
        var sesion = app.Get<ISessionState>();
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
        var app = await AppRegistros.CrearAsync();
        await app.VenderAsync(5, 100, reventado: 20);
        await app.VenderAsync(8, 30, esTica: true);
        var vm = app.Modelo<CompradoresViewModel>(typeof(CompradoresPage));
        await vm.CargarCommand.ExecuteAsync(null);
        var compra = Assert.Single(vm.Compras);
        Assert.Equal(Sorteo, vm.SorteoActual);
        Assert.EndsWith("100+20", compra.Monto);

        await vm.EnviarDigitalCommand.ExecuteAsync(compra);
        var compartido = EntornoHeadless.Lanzador.UltimaSolicitud;
        Assert.StartsWith($"compartir texto \"Factura {compra.NumFactura}\"", compartido);
        Assert.Contains($"No Venta: {compra.NumFactura}", compartido);
        Assert.Contains("--------REV--------", compartido);

        await EntornoHeadless.Hilo.InvocarAsync(() => vm.RepetirFacturaCommand.ExecuteAsync(compra));
        Assert.Equal("//ventas", Shell.Current.CurrentState.Location.ToString());
        var venta = (VentasViewModel)Shell.Current.CurrentPage.BindingContext;
        await AppRegistros.EsperarAsync(() => venta.Lineas.Count > 0);
        var linea = Assert.Single(venta.Lineas);
        Assert.Equal((5, 100m, 20m), (linea.Numero, linea.Monto, linea.Reventado));
    }

    [Fact]
    public async Task Anular_SacaElTicketDeListasYPremiosYLoPasaAAnulados()
    {
        var app = await AppRegistros.CrearAsync();
        await app.VenderAsync(5, 100, reventado: 20);
        await app.VenderAsync(7, 50);
        var vm = await app.CompradoresEnLineaAsync();
        await vm.CargarCommand.ExecuteAsync(null);
        var compra = vm.Compras[0];

        var alerta = await app.ResponderAsync(() => vm.AnularCommand.ExecuteAsync(compra), true);
        Assert.Equal($"¿Desea anular la factura {compra.NumFactura} por {compra.Monto}?", alerta.Mensaje);
        Assert.Equal($"Factura {compra.NumFactura} anulada.", vm.Mensaje);
        Assert.DoesNotContain(compra, vm.Compras);

        var lista = app.Modelo<ListaViewModel>(typeof(ListasPage));
        await lista.AlternarReventadosCommand.ExecuteAsync(null);
        Assert.Equal("R/ 0", lista.Filas[5].NumMont4);
        await lista.AlternarReventadosCommand.ExecuteAsync(null);
        Assert.Equal(("50", "05 - 0 "), (lista.TotalVenta, lista.Filas[5].NumMont1));

        var premios = await app.Get<IPremioService>().CalcularPremiosAsync(Sorteo, 5, 0, 0, true);
        Assert.Equal((0d, 0d), (premios.PremioTotal, premios.TotalReventado));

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
        var app = await AppRegistros.CrearAsync();
        await app.VenderAsync(5, 100);

        // The app's own integrity check fails on this machine, so the guard stops the annulment.
        var sinLinea = app.Modelo<CompradoresViewModel>(typeof(CompradoresPage));
        await sinLinea.CargarCommand.ExecuteAsync(null);
        var alertas = EntornoHeadless.Alertas.Historial.Count;
        await sinLinea.AnularCommand.ExecuteAsync(sinLinea.Compras[0]);
        Assert.Equal(IntegrityResult.InvalidSignature.ToUserMessage(), sinLinea.Mensaje);
        Assert.Equal(alertas, EntornoHeadless.Alertas.Historial.Count);

        var vm = await app.CompradoresEnLineaAsync();
        await vm.CargarCommand.ExecuteAsync(null);
        await app.ResponderAsync(() => vm.AnularCommand.ExecuteAsync(vm.Compras[0]), false);
        Assert.Single(vm.Compras);
        Assert.Single(await app.Get<ICompraRepository>().ObtenerPorSorteoAsync(Sorteo));
    }

    private sealed class IntegridadValida : IAppIntegrityService
    {
        public Task<IntegrityResult> ValidateAsync() => Task.FromResult(IntegrityResult.Valid);
        public string GetSigningCertificateSha256() => string.Empty;
        public bool IsDebugBuild() => false;
        public bool IsPackageNameValid() => true;
    }

    /// <summary>
    /// The app from its container over a fresh data folder, its window on the screen stand-in (Shell
    /// navigates, alerts are answered here), the backend stand-in on loopback and the draw Prueba as
    /// the current one of Nicaragua and Tica.
    /// </summary>
    private sealed class AppRegistros
    {
        private static readonly Lazy<string> Backend = new(IniciarBackend);

        public required IServiceProvider Services { get; init; }

        public static async Task<AppRegistros> CrearAsync()
        {
            var carpeta = Path.Combine(Path.GetTempPath(), "registros-" + Guid.NewGuid().ToString("N"));
            var hilo = EntornoHeadless.Instalar(carpeta);
            AndroidEntorno.CarpetaDatos = carpeta;
            var api = ApiConfiguration.Default;
            api.SalesApiBaseUrl = api.WebBaseUrl = api.ResultadosApiBaseUrl = Backend.Value;
            var app = new AppRegistros { Services = MauiProgram.CreateMauiApp().Services };
            await hilo.InvocarAsync(() =>
            {
                var aplicacion = app.Get<IApplication>();
                _ = new Pantalla(aplicacion, app.Services, EntornoHeadless.Alertas);
                aplicacion.CreateWindow(null);
            });
            await app.Get<ISorteoRepository>().AgregarAsync(new SorteoEntity { Nombre = Sorteo, Primero = 80 });
            var sesion = app.Get<ISessionState>();
            sesion.SorteoActual = sesion.SorteoActualTica = new Sorteo { Nombre = Sorteo };
            return app;
        }

        public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

        /// <summary>The view model of the page the container makes (the page sets its route).</summary>
        public T Modelo<T>(Type pagina) => (T)((Page)Services.GetRequiredService(pagina)).BindingContext;

        public async Task VenderAsync(int numero, decimal monto, decimal reventado = 0, bool esTica = false)
        {
            var resultado = await Get<IVentaService>().RegistrarVentaAsync(Sorteo,
                [new Venta { Numero = numero, Monto = monto, Reventado = reventado }], "Ana", reventado > 0, true, esTica);
            Assert.True(resultado.EsExitosa, resultado.Mensaje);
        }

        /// <summary>Compradores with a logged-in seller behind a guard that passes the integrity check.</summary>
        public async Task<CompradoresViewModel> CompradoresEnLineaAsync()
        {
            var integridad = new IntegridadValida();
            var auth = ActivatorUtilities.CreateInstance<AuthService>(Services, integridad);
            Assert.True((await auth.LoginAsync("vendedor1", "vende1234")).ok);
            var guardia = ActivatorUtilities.CreateInstance<OnlineGuardService>(Services, auth, integridad);
            var vm = ActivatorUtilities.CreateInstance<CompradoresViewModel>(Services, guardia);
            vm.RutaActual = "compradores";
            return vm;
        }

        /// <summary>Runs the action on the main thread, answers the alert it shows and returns that alert.</summary>
        public async Task<Alerta> ResponderAsync(Func<Task> accion, bool aceptar)
        {
            var alertas = EntornoHeadless.Alertas;
            var antes = alertas.Historial.Count;
            var tarea = EntornoHeadless.Hilo.InvocarAsync(accion);
            await EsperarAsync(() => alertas.Historial.Count > antes);
            var alerta = alertas.Historial[^1];
            Assert.Same(alerta, alertas.Actual);
            alertas.Responder(aceptar);
            await tarea;
            return alerta;
        }

        public static async Task EsperarAsync(Func<bool> condicion)
        {
            for (var i = 0; i < 300 && !condicion(); i++)
                await Task.Delay(20);
        }

        private static string IniciarBackend()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)escucha.LocalEndpoint).Port}";
            escucha.Stop();
            var datos = Path.Combine(Path.GetTempPath(), "registros-backend-" + Guid.NewGuid().ToString("N"));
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
