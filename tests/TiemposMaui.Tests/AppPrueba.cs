using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Android.Runtime;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Host;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;
using TiemposMaui.ViewModels;

// The app's Essentials, data folder and ApiConfiguration.Default are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TiemposMaui.Tests;

/// <summary>
/// The app started as Android starts it (MainApplication, MainActivity, App.OnStart) over a fresh data
/// folder, with its dialogs answered here and the backend stand-in on loopback. On this stand-in the start
/// stops at the integrity check ("App no oficial", answered); tests begin behind it through
/// <see cref="IntegridadValida"/>.
/// </summary>
public sealed class AppPrueba
{
    public const string Mac = "00:11:22:33:44:55";
    public const string Usuario = "vendedor1";
    public const string Clave = "vende1234";

    private static readonly Lazy<string> BackendCompartido = new(() => IniciarBackend());

    public required IServiceProvider Services { get; init; }
    public required string Carpeta { get; init; }
    public required string Backend { get; init; }
    public required Pantalla Pantalla { get; init; }

    /// <param name="backend">The backend's base URL; the one shared by all tests when null.</param>
    public static async Task<AppPrueba> CrearAsync(string? backend = null)
    {
        backend ??= BackendCompartido.Value;
        var carpeta = Path.Combine(Path.GetTempPath(), "bettix-prueba-" + Guid.NewGuid().ToString("N"));
        var api = ApiConfiguration.Default;
        api.SalesApiBaseUrl = api.WebBaseUrl = api.ResultadosApiBaseUrl = backend;
        AndroidEntorno.Impresoras = [("Impresora", Mac)];
        while (EntornoHeadless.Alertas.Responder(true)) { }
        var pantalla = await Telefono.EncenderAsync(carpeta);
        // The start stops at the integrity check with its alert.
        for (var i = 0; i < 600 && !EntornoHeadless.Alertas.Responder(true); i++)
            await Task.Delay(25);
        return new AppPrueba { Services = IPlatformApplication.Current!.Services, Carpeta = carpeta, Backend = backend, Pantalla = pantalla };
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>The view model of the page the container makes (the page sets its route).</summary>
    public T Modelo<T>(Type pagina) => (T)((Page)Services.GetRequiredService(pagina)).BindingContext;

    /// <summary>A class of the app made with a test integrity check that answers Valid.</summary>
    public T Crear<T>(params object[] argumentos) where T : notnull =>
        ActivatorUtilities.CreateInstance<T>(Services, [new IntegridadValida(), .. argumentos]);

    /// <summary>Logs in behind the integrity check; returns the AuthService that holds the session.</summary>
    public async Task<AuthService> IniciarSesionAsync(string usuario = Usuario, string clave = Clave)
    {
        var auth = Crear<AuthService>();
        var (ok, mensaje) = await auth.LoginAsync(usuario, clave);
        Assert.True(ok, mensaje);
        return auth;
    }

    /// <summary>The online guard over a logged-in session, behind the integrity check.</summary>
    public async Task<IOnlineGuardService> GuardiaAsync(ApiConfiguration? api = null) =>
        Crear<OnlineGuardService>(await IniciarSesionAsync(), api ?? ApiConfiguration.Default);

    public Task En(Action accion) => EntornoHeadless.Hilo.InvocarAsync(accion);

    public Task En(Func<Task> accion) => EntornoHeadless.Hilo.InvocarAsync(accion);

    /// <summary>Runs the action on the main thread, answers the dialog it shows and returns that dialog.</summary>
    public async Task<Alerta> ResponderAsync(Func<Task> accion, bool aceptar)
    {
        var alertas = EntornoHeadless.Alertas;
        var antes = alertas.Historial.Count;
        var tarea = En(accion);
        for (var i = 0; i < 300 && alertas.Historial.Count == antes; i++)
            await Task.Delay(20);
        var alerta = alertas.Historial[^1];
        alertas.Responder(aceptar);
        await tarea;
        return alerta;
    }

    /// <summary>Posts today's official result (with its own fields: hora, resultado, dia, mes...) to the backend.</summary>
    public async Task PublicarResultadoAsync(string pais, string juego, object campos)
    {
        var cuerpo = System.Text.Json.JsonSerializer.SerializeToNode(campos)!.AsObject();
        cuerpo["fecha"] ??= DateTime.Today.ToString("yyyy-MM-dd");
        cuerpo["juego"] ??= juego;
        cuerpo["numero_sorteo"] ??= "100";
        using var http = new HttpClient();
        (await http.PostAsJsonAsync($"{Backend}/api/v2/results/public/{pais}/resultados/{juego}", cuerpo)).EnsureSuccessStatusCode();
    }

    /// <summary>A sale through the app's sale service (normal path: the draw must be open).</summary>
    public Task<ResultadoVenta> VenderAsync(string sorteo, int numero, decimal monto, decimal reventado = 0,
        bool esTica = false, bool esHonduras = false, bool esSalvador = false) =>
        Get<IVentaService>().RegistrarVentaAsync(sorteo, [new Venta { Numero = numero, Monto = monto, Reventado = reventado }],
            "Ana", reventado > 0, true, esTica, esHonduras, esSalvador);

    /// <summary>
    /// A new backend stand-in on a free loopback port, in this process, over <paramref name="datos"/> (a new folder when
    /// null) and with extra settings (e.g. "--access-seconds", "2"); returns its base URL.
    /// </summary>
    public static string IniciarBackend(string? datos = null, params string[] ajustes)
    {
        var url = UrlLibre();
        datos ??= Path.Combine(Path.GetTempPath(), "bettix-backend-" + Guid.NewGuid().ToString("N"));
        string[] argumentos = ["--urls", url, "--data", datos, .. ajustes];
        var entrada = System.Reflection.Assembly.Load("Backend").EntryPoint!;
        new Thread(() => entrada.Invoke(null, [argumentos])) { IsBackground = true }.Start();
        using var http = new HttpClient();
        for (var i = 0; i < 100; i++)
        {
            try { if (http.GetAsync($"{url}/api/v2/health/live").Result.IsSuccessStatusCode) return url; }
            catch (AggregateException) { Thread.Sleep(100); }
        }
        throw new InvalidOperationException("El backend no arrancó.");
    }

    /// <summary>A loopback URL on a port nothing listens on.</summary>
    public static string UrlLibre()
    {
        var escucha = new TcpListener(IPAddress.Loopback, 0);
        escucha.Start();
        var puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
        escucha.Stop();
        return $"http://127.0.0.1:{puerto}";
    }
}

/// <summary>The test double of the integrity check: Valid. Only tests use it.</summary>
public sealed class IntegridadValida : IAppIntegrityService
{
    public Task<IntegrityResult> ValidateAsync() => Task.FromResult(IntegrityResult.Valid);
    public string GetSigningCertificateSha256() => string.Empty;
    public bool IsDebugBuild() => false;
    public bool IsPackageNameValid() => true;
}
