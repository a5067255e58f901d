/*
 * Covers the app's start and its Android-facing services on the headless host. With the default
 * integrity check the start shows an "App no oficial" alert, stays on the login route, adds no
 * official draws and makes login fail with the same message. A second App built with
 * IntegridadValida runs the full start: it migrates a legacy params file, adds the official
 * catalog and routes to login without a session. The last tests check that printing writes a file
 * only for the linked MAC and a signed-in session, and that the APK installer launches an intent
 * only for a file that exists.
 */
using System.Text;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Host;
using TiemposMaui.Services;

namespace TiemposMaui.Tests;

public sealed class ArranqueTests
{
    [Fact]
    public async Task Arranque_SinFirmaOficialAvisaAppNoOficialYQuedaEnLogin()
    {
        // Counting first lets the test pick out only the alerts raised by this start.
        var antes = EntornoHeadless.Alertas.Historial.Count;
        var app = await AppPrueba.CrearAsync();

        var alerta = Assert.Single(EntornoHeadless.Alertas.Historial.Skip(antes));
        var mensaje = IntegrityResult.InvalidSignature.ToUserMessage();
        Assert.Equal(("App no oficial", mensaje, "Aceptar"), (alerta.Titulo, alerta.Mensaje, alerta.Cancelar));
        Assert.Equal("//login", Shell.Current!.CurrentState.Location.OriginalString);
        // The start stops at the check: no official draws, and the app's own login refuses.
        Assert.Empty(await app.Get<ISorteoRepository>().ObtenerTodosAsync());
        // The app's own login returns the same message that the startup alert showed.
        Assert.Equal((false, mensaje), await app.Get<IAuthService>().LoginAsync(AppPrueba.Usuario, AppPrueba.Clave));
    }

    [Fact]
    public async Task Arranque_TrasLaComprobacionMigraAgregaSorteosOficialesYSinSesionVaALogin()
    {
        var app = await AppPrueba.CrearAsync();
        // A legacy parameters file in the app's files folder, which the start migrates into the
        // ticket header.
        File.WriteAllText(Path.Combine(app.Carpeta, "files", "params.txt"), "TIEMPOS LA SUERTE|Gracias por su compra|\n");
        // Moving to the menu first makes reaching "//login" afterwards show that the new start
        // routed there.
        await app.En(() => Shell.Current!.GoToAsync("//menu"));

        // The same start (App.OnStart through the window's lifecycle) with only the integrity check swapped.
        var alertas = EntornoHeadless.Alertas.Historial.Count;
        await app.En(() =>
        {
            // Builds App from the container with IntegridadValida as the integrity check.
            var nueva = ActivatorUtilities.CreateInstance<App>(app.Services, new IntegridadValida());
            ((IApplication)nueva).CreateWindow(null).Created();
        });
        var sorteos = app.Get<ISorteoRepository>();
        // The start finishes in the background, so this polls every 20 ms, at most 300 times
        // (about 6 s), until the route is login and draws exist.
        for (var i = 0; i < 300 && (Shell.Current!.CurrentState.Location.OriginalString != "//login"
            || (await sorteos.ObtenerTodosAsync()).Count == 0); i++)
            await Task.Delay(20);

        // No new alert appeared, which shows the valid check passed silently.
        Assert.Equal(("//login", alertas), (Shell.Current!.CurrentState.Location.OriginalString, EntornoHeadless.Alertas.Historial.Count));
        Assert.Equal("TIEMPOS LA SUERTE", await app.Get<IConfiguracionService>().ObtenerTiemposAsync());
        // The migration leaves its completion flag stored as the text "True".
        Assert.Equal("True", await app.Get<IConfiguracionRepository>().ObtenerAsync("MigracionCompletada", ""));
        var nombres = (await sorteos.ObtenerTodosAsync()).Select(s => s.Nombre).ToList();
        Assert.Contains("Nicaragua 9pm", nombres);
        Assert.Contains("Juega 3 Tica 7:30pm", nombres);
        Assert.Contains("Salvador 11am", nombres);
        // No session was opened, so the access token is empty.
        Assert.Empty(app.Get<ISessionState>().AccessToken);
    }

    [Fact]
    public async Task Impresora_ImprimeEnLaVinculadaYRechazaSinSesionSinMacOMacDesconocida()
    {
        var app = await AppPrueba.CrearAsync();
        var impresora = app.Get<IImpresoraService>();
        var archivo = Path.Combine(app.Carpeta, "impresora-00_11_22_33_44_55.bin");
        const string ticket = "Sorteo: Nicaragua 9pm\nAñasco: 10 x 05";

        // Printing is refused before anyone signs in.
        Assert.False(await impresora.ImprimirAsync(ticket, AppPrueba.Mac));
        await app.IniciarSesionAsync();
        Assert.True(await impresora.ImprimirAsync(ticket, AppPrueba.Mac));
        // The file holds a two-byte prefix, the ticket encoded as Latin-1 (so "ñ" is one byte)
        // with a newline, then three line feeds.
        Assert.Equal([0x1B, 0x40, .. Encoding.Latin1.GetBytes(ticket + "\n"), 0x0A, 0x0A, 0x0A], File.ReadAllBytes(archivo));

        Assert.False(await impresora.ImprimirAsync(ticket, ""));
        Assert.False(await impresora.ImprimirAsync(ticket, "66:77:88:99:AA:BB"));
        // The length is still 3 + 2 + text bytes, so the two refused prints added nothing.
        Assert.Equal(3 + 2 + Encoding.Latin1.GetByteCount(ticket + "\n"), new FileInfo(archivo).Length);
        // The unknown MAC produced no file of its own.
        Assert.Single(Directory.GetFiles(app.Carpeta, "impresora-*"));
    }

    [Fact]
    public async Task Dispositivo_DaIdModeloYVersionesEInstaladorAbreSoloPaquetesExistentes()
    {
        var app = await AppPrueba.CrearAsync();
        var dispositivo = app.Get<IDispositivoService>();
        var id = dispositivo.ObtenerIdentificador();
        // The identifier is 16 lowercase hex characters and stays the same across calls.
        Assert.Matches("^[0-9a-f]{16}$", id);
        Assert.Equal(id, dispositivo.ObtenerIdentificador());
        Assert.EndsWith(Android.OS.Build.Model!, dispositivo.ObtenerModelo());
        Assert.Equal(Android.OS.Build.VERSION.Release, dispositivo.ObtenerVersionAndroid());
        Assert.Equal("1.0.0 (1)", dispositivo.ObtenerVersionApk());

        var instalador = app.Get<IApkInstallerService>();
        var intents = Path.Combine(app.Carpeta, "intents.log");
        var apk = Path.Combine(app.Carpeta, "cache", "bettix.apk");
        // A missing APK is reported without starting any activity, so no intents log is written.
        Assert.Equal((false, "El APK descargado no existe."), await instalador.InstallAsync(apk));
        Assert.False(File.Exists(intents));

        File.WriteAllBytes(apk, [1, 2, 3]);
        // With the file present, the installer logs one VIEW intent with a content URI for the
        // cached APK, the package MIME type, read permission and a new task.
        Assert.Equal((true, null), await instalador.InstallAsync(apk));
        Assert.Contains("StartActivity { act=android.intent.action.VIEW dat=content://com.renlarix.bettix.fileprovider/cache/bettix.apk"
            + " typ=application/vnd.android.package-archive flg=GrantReadUriPermission, NewTask extras=android.intent.extra.RETURN_RESULT=True }",
            Assert.Single(File.ReadAllLines(intents)));
    }
}
