/*
 * Integration tests for the app's online features, each run against a backend that AppPrueba
 * starts. They cover login and password change through their view models, token renewal and
 * revocation, the online guard, official results, ticket sync with the daily summary, and app
 * update download. Every test builds a fresh app with AppPrueba.CrearAsync and then reads the
 * outcome back from ISessionState, the Shell route, the backend's HTTP API or files in the app
 * folder. Two nested IHttpClientFactory classes replace the network: one answers every request
 * with 503, and the other forwards requests to a real handler while recording ticket uploads.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Microsoft.Maui.Storage;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Services;
using TiemposMaui.ViewModels;

namespace TiemposMaui.Tests;

/// <summary>The online jobs, behind the integrity check (AppPrueba.Crear and IniciarSesionAsync).</summary>
public sealed class EnLineaTests
{
    /// <summary>
    /// Returns the current Shell location exactly as written, such as "//login", so tests can
    /// compare it with the absolute routes the view models navigate to. Shell.Current must already
    /// be set by the app under test; the ! only silences the null warning.
    /// </summary>
    private static string Ruta() => Shell.Current!.CurrentState.Location.OriginalString;

    [Fact]
    public async Task Login_RechazaVaciosYClaveIncorrectaYAceptaConSesionYRuta()
    {
        var app = await AppPrueba.CrearAsync();
        var sesion = app.Get<ISessionState>();
        // ActivatorUtilities fills the remaining constructor parameters from app.Services, and the
        // AuthService from app.Crear is passed in explicitly.
        var vm = ActivatorUtilities.CreateInstance<LoginViewModel>(app.Services, app.Crear<AuthService>());
        // Sets both fields, runs the login command through app.En, and returns the message the
        // attempt leaves behind. An empty string means no error.
        async Task<string> Entrar(string usuario, string clave)
        {
            (vm.Username, vm.Password) = (usuario, clave);
            await app.En(() => vm.LoginCommand.ExecuteAsync(null));
            return vm.Mensaje;
        }

        // A password of a single space is rejected as missing, not as wrong.
        Assert.Equal("Usuario y contrasena son obligatorios.", await Entrar(AppPrueba.Usuario, " "));
        Assert.Equal("Usuario o contrasena incorrectos.", await Entrar(AppPrueba.Usuario, "mala1234"));
        // After both failed attempts no access token is held and the app is still on //login.
        Assert.Equal(("", "//login"), (sesion.AccessToken, Ruta()));

        // The user name has surrounding spaces and a capital letter and still logs in. The next
        // two lines check the session it produced.
        Assert.Equal("", await Entrar(" Vendedor1 ", AppPrueba.Clave));
        // A successful login clears the password field and navigates to //vender.
        Assert.Equal(("Vendedor Uno", "", "//vender"), (sesion.Vendedor, vm.Password, Ruta()));
        Assert.True(sesion is { ProgramaActivo: true, MustChangePassword: false, AccessToken.Length: > 0, RefreshToken.Length: > 0 });

        // This account logs in successfully but carries the must-change flag, so it is routed to
        // //cambiar-password instead of //vender.
        Assert.Equal("", await Entrar("vendedor2", "cambiar1234"));
        Assert.Equal((true, "//cambiar-password"), (sesion.MustChangePassword, Ruta()));
    }

    [Fact]
    public async Task CambioClave_ValidaRechazaActualIncorrectaAceptaYCancelarCierraSesion()
    {
        // The test uses a backend of its own from IniciarBackend, because the stored password of
        // vendedor2 changes during it.
        var app = await AppPrueba.CrearAsync(AppPrueba.IniciarBackend());
        var sesion = app.Get<ISessionState>();
        // IniciarSesionAsync logs vendedor2 in first, and its AuthService is handed to the view
        // model.
        var vm = ActivatorUtilities.CreateInstance<ChangePasswordViewModel>(app.Services,
            await app.IniciarSesionAsync("vendedor2", "cambiar1234"));
        // Fills the current, new and confirmation fields, runs the change command through app.En,
        // and returns the resulting message.
        async Task<string> Cambiar(string actual, string nueva, string confirmacion)
        {
            (vm.CurrentPassword, vm.NewPassword, vm.ConfirmPassword) = (actual, nueva, confirmacion);
            await app.En(() => vm.CambiarCommand.ExecuteAsync(null));
            return vm.Mensaje;
        }

        // The checks are tried in this order: new password shorter than 8 characters, then
        // confirmation mismatch, then wrong current password. None of these failures clears the
        // must-change flag.
        Assert.Equal("La nueva contraseña debe tener al menos 8 caracteres.", await Cambiar("cambiar1234", "corta", "corta"));
        Assert.Equal("La confirmación no coincide con la nueva contraseña.", await Cambiar("cambiar1234", "nueva12345", "nueva1234"));
        Assert.Equal("La contrasena actual no es correcta.", await Cambiar("mala12345", "nueva12345", "nueva12345"));
        Assert.True(sesion.MustChangePassword);

        // The accepted change clears the flag and goes to //vender. The old password then no
        // longer logs in, so the backend really stored the new one.
        Assert.Equal("", await Cambiar("cambiar1234", "nueva12345", "nueva12345"));
        Assert.Equal((false, "//vender"), (sesion.MustChangePassword, Ruta()));
        Assert.False((await app.Crear<AuthService>().LoginAsync("vendedor2", "cambiar1234")).ok);

        // A second view model on a fresh login with the new password checks that cancelling logs
        // out: both tokens are emptied and the route returns to //login.
        var cancelar = ActivatorUtilities.CreateInstance<ChangePasswordViewModel>(app.Services,
            await app.IniciarSesionAsync("vendedor2", "nueva12345"));
        await app.En(() => cancelar.CancelarCommand.ExecuteAsync(null));
        Assert.Equal(("", "", "//login"), (sesion.AccessToken, sesion.RefreshToken, Ruta()));
    }

    [Fact]
    public async Task Sesion_AccesoVencidoEnElServidorSeRenuevaConElRefresco()
    {
        // Access tokens from this backend last 2 seconds, so the test can wait for one to expire
        // on the server.
        var app = await AppPrueba.CrearAsync(AppPrueba.IniciarBackend(null, "--access-seconds", "2"));
        var auth = await app.IniciarSesionAsync();
        var sesion = app.Get<ISessionState>();
        // Both tokens are kept so they can be compared after renewal.
        var (acceso, refresco) = (sesion.AccessToken, sesion.RefreshToken);
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new("Bearer", acceso);
        var yo = $"{app.Backend}/api/v2/mobile/auth/me";
        // Polls /auth/me with the old access token every 50 ms, up to 100 times (about 5 s), until
        // it stops succeeding. The next line then requires the failure to be a 401, not some other
        // error.
        for (var i = 0; i < 100 && (await http.GetAsync(yo)).IsSuccessStatusCode; i++) await Task.Delay(50);
        Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync(yo)).StatusCode);

        // Validation succeeds even though the access token has expired. Both tokens differ
        // afterwards, so the refresh token was used and was itself replaced.
        Assert.True(await auth.ValidateOnlineAsync());
        Assert.NotEqual(acceso, sesion.AccessToken);
        Assert.NotEqual(refresco, sesion.RefreshToken);
    }

    [Fact]
    public async Task Sesion_RevocadaEnElServidorNoSeValidaYSeBorra()
    {
        var app = await AppPrueba.CrearAsync();
        var auth = await app.IniciarSesionAsync();
        var sesion = app.Get<ISessionState>();
        // With fresh tokens the first validation succeeds without a refresh.
        Assert.True(await auth.ValidateOnlineAsync());

        // A server error on refresh is not a refusal: the session stays.
        var refresco = sesion.RefreshToken;
        // The AuthService from app.Crear gets the ServidorEnError factory, so its refresh request
        // receives a 503 and reports not ok.
        Assert.False((await app.Crear<AuthService>(new ServidorEnError()).RefreshAsync()).ok);
        Assert.Equal(refresco, sesion.RefreshToken);

        // Logs out directly on the backend with the session's refresh token, outside the app, so
        // the app's session is revoked without the app knowing.
        using var http = new HttpClient();
        (await http.PostAsJsonAsync($"{app.Backend}/api/v2/mobile/auth/logout", new { refresh_token = sesion.RefreshToken })).EnsureSuccessStatusCode();

        // Validation now fails and wipes the session: both in-memory tokens become empty and the
        // refresh token is removed from SecureStorage under "auth_refresh_token".
        Assert.False(await auth.ValidateOnlineAsync());
        Assert.Equal(("", ""), (sesion.AccessToken, sesion.RefreshToken));
        Assert.Null(await SecureStorage.Default.GetAsync("auth_refresh_token"));
    }

    [Fact]
    public async Task Guardia_ConElServidorCaidoBloqueaConSuMensaje()
    {
        var app = await AppPrueba.CrearAsync();
        // The guard from GuardiaAsync, pointed at the test backend, reports online, server ready
        // and no error message.
        var listo = await (await app.GuardiaAsync()).EnsureAuthenticatedOnlineAsync();
        Assert.Equal((true, true, ""), (listo.IsOnline, listo.IsServerReady, listo.ErrorMessage));

        // With the web base URL from UrlLibre, the device is still reported online but the server
        // is not ready, and the user sees the connection message.
        var caido = await (await app.GuardiaAsync(new ApiConfiguration { WebBaseUrl = AppPrueba.UrlLibre() })).EnsureAuthenticatedOnlineAsync();
        Assert.Equal((true, false, "No se pudo establecer conexion con el servidor. Verifique su conexion."),
            (caido.IsOnline, caido.IsServerReady, caido.ErrorMessage));
    }

    [Fact]
    public async Task Resultados_OficialesDeTiemposJuega3YPaisYNuloSinPublicar()
    {
        var app = await AppPrueba.CrearAsync(AppPrueba.IniciarBackend());
        // Publishes two Nicaragua "diaria" results (11:00 and 15:00), a Juega 3 result and a Costa
        // Rica "juegatica" result, all for today.
        await app.PublicarResultadoAsync("nicaragua", "diaria", new { hora = "11:00", resultado = "05", digitos = new[] { "0", "5" }, multi_x = "2X" });
        await app.PublicarResultadoAsync("nicaragua", "diaria", new { hora = "15:00", resultado = "42" });
        await app.PublicarResultadoAsync("nicaragua", "juega3", new { hora = "21:00", resultado = "123", digitos = new[] { "1", "2", "3" } });
        await app.PublicarResultadoAsync("costarica", "juegatica", new { hora = "13:00", resultado = "77" });
        var resultados = app.Get<IResultadoLotoService>();
        var hoy = DateTime.Today;

        // With no hour given, the lookup returns "42", the 15:00 result, which is both the later
        // hour and the later publication.
        Assert.Equal("42", (await resultados.ObtenerAsync("diaria", hoy))!.Resultado);
        // "Diaria" with a capital letter still matches. Asking for 11:00 returns that result with
        // its digits and multiplier.
        var once = (await resultados.ObtenerAsync("Diaria", hoy, "11:00"))!;
        Assert.Equal(("05", "2X"), (once.Resultado, once.MultiX));
        Assert.Equal(["0", "5"], once.Digitos);
        Assert.Equal(["1", "2", "3"], (await resultados.ObtenerAsync("juega3", hoy))!.Digitos);
        // The country "tica" with game "diaria" resolves to the published costarica juegatica
        // result "77".
        Assert.Equal("77", (await resultados.ObtenerPaisAsync("tica", "diaria", hoy))!.Resultado);
        // A country with nothing published, or a day with nothing published, gives null rather
        // than an error.
        Assert.Null(await resultados.ObtenerPaisAsync("honduras", "diaria", hoy));
        Assert.Null(await resultados.ObtenerAsync("diaria", hoy.AddDays(-1)));
    }

    [Fact]
    public async Task Sincronizacion_EnviaCadaTicketUnaVezYOtraAlAnularseYElResumenEnLineaLosCuenta()
    {
        var app = await AppPrueba.CrearAsync(AppPrueba.IniciarBackend());
        var auth = await app.IniciarSesionAsync();
        // Registers the draw "Prueba" with a first-prize multiplier of 80 before selling on it.
        await app.Get<ISorteoRepository>().AgregarRangoAsync([new SorteoEntity { Nombre = "Prueba", Primero = 80 }]);
        await app.VenderAsync("Prueba", 5, 100);
        await app.VenderAsync("Prueba", 7, 50);
        // Red is passed to the SyncService as its HTTP client factory, so every ticket upload is
        // recorded before reaching the backend.
        var red = new Red();
        var sync = ActivatorUtilities.CreateInstance<SyncService>(app.Services, auth, red);
        var compras = app.Get<ICompraRepository>();
        var tickets = await compras.ObtenerTodasAsync();

        // Two syncs in a row upload each ticket exactly once; the second run sends nothing new.
        // Sorting makes the comparison independent of upload order.
        await sync.SincronizarAsync();
        await sync.SincronizarAsync();
        Assert.Equal(tickets.Select(c => c.Uuid).Order(), red.Tickets().Order());
        // The 50 on 07 ticket is annulled locally. The next two syncs upload it exactly once more,
        // as the third recorded request overall.
        var anulado = tickets.Single(c => c.Ventas == "50 x 07;");
        anulado.EsAnulada = true;
        await compras.ActualizarAsync(anulado);
        await sync.SincronizarAsync();
        await sync.SincronizarAsync();
        Assert.Equal(anulado.Uuid, red.Tickets()[2]);
        Assert.Equal(3, red.Tickets().Count);

        var resumenes = ActivatorUtilities.CreateInstance<ResumenOnlineService>(app.Services, auth);
        // FechaSorteo is stored as text in dd/MM/yyyy, so it is parsed with the invariant culture
        // to get the summary date.
        var fecha = DateTime.ParseExact(tickets[0].FechaSorteo, "dd/MM/yyyy", CultureInfo.InvariantCulture);
        var resumen = (await resumenes.ObtenerResumenDiarioAsync(fecha))!;
        // One live ticket and one annulled: gross 150 = 100 + 50, net 100, annulled 50. There is a
        // single row, for Nicaragua Diaria on Prueba.
        Assert.Equal((1, 1, 150m, 100m, 50m), (resumen.Tickets, resumen.TicketsAnulados, resumen.VentaBruta, resumen.VentaNeta, resumen.MontoAnulado));
        var fila = Assert.Single(resumen.Filas);
        Assert.Equal(("Nicaragua", "Diaria", "Prueba"), (fila.Pais, fila.Juego, fila.Sorteo));
        // After logout the summary service returns null instead of throwing.
        await auth.LogoutAsync();
        Assert.Null(await resumenes.ObtenerResumenDiarioAsync(fecha));
    }

    [Fact]
    public async Task Actualizacion_EncuentraDescargaYEntregaAlInstalador()
    {
        // A fresh temp folder is the backend's data folder, where the test writes the package and
        // the version file the backend serves.
        var datos = CarpetaNueva();
        var app = await AppPrueba.CrearAsync(AppPrueba.IniciarBackend(datos));
        byte[] paquete = [0x50, 0x4B, 3, 4, 42];
        File.WriteAllBytes(Path.Combine(datos, "bettix.apk"), paquete);
        // Rewrites app-version.json with the given version, the package file name and a
        // non-mandatory flag.
        void Publicar(string version) => File.WriteAllText(Path.Combine(datos, "app-version.json"),
            $$"""{"version":"{{version}}","package":"bettix.apk","mandatory":false}""");
        var actualizacion = app.Get<IAppUpdateService>();

        Publicar("1.0.0");
        // The check with true answers through an alert even when no update exists. ResponderAsync
        // presses accept on that alert and returns it.
        var alerta = await app.ResponderAsync(() => actualizacion.CheckForUpdatesAsync(true), true);
        Assert.Equal("La aplicacion esta actualizada (version 1.0.0).", alerta.Mensaje);

        Publicar("1.0.1");
        // With 1.0.1 published, the check downloads the package into the app cache as
        // actualizacion-1.0.1.apk with unchanged bytes. It then sends exactly one install intent,
        // logged to intents.log, with a content URI and the Android package MIME type.
        await actualizacion.CheckForUpdatesAsync(false);
        Assert.Equal(paquete, File.ReadAllBytes(Path.Combine(app.Carpeta, "cache", "actualizacion-1.0.1.apk")));
        Assert.Contains("dat=content://com.renlarix.bettix.fileprovider/cache/actualizacion-1.0.1.apk typ=application/vnd.android.package-archive",
            Assert.Single(File.ReadAllLines(Path.Combine(app.Carpeta, "intents.log"))));
    }

    /// <summary>
    /// The GUID in "N" format (no dashes) keeps parallel runs from sharing a folder.
    /// </summary>
    private static string CarpetaNueva() =>
        Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bettix-backend-" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>An HTTP client factory whose server answers every request with 503.</summary>
    private sealed class ServidorEnError : HttpMessageHandler, IHttpClientFactory
    {
        /// <summary>
        /// disposeHandler is false, so disposing one client leaves this shared handler usable for
        /// the clients created after it.
        /// </summary>
        public HttpClient CreateClient(string name) => new(this, disposeHandler: false);

        /// <summary>
        /// Every request gets 503 whatever its path or method, so any call through this factory
        /// looks like a server error.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage pedido, CancellationToken cancelacion) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.ServiceUnavailable));
    }

    /// <summary>The app's HTTP client factory, noting the tickets each request sends.</summary>
    private sealed class Red() : DelegatingHandler(new HttpClientHandler()), IHttpClientFactory
    {
        /// <summary>
        /// Uploads can run concurrently, so every access to this list takes a lock on the list
        /// itself.
        /// </summary>
        private readonly List<string> _tickets = [];

        public HttpClient CreateClient(string name) => new(this, disposeHandler: false);

        public List<string> Tickets()
        {
            // Returns a copy taken under the lock, so the caller can enumerate it while sync keeps
            // adding.
            lock (_tickets) return [.. _tickets];
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage pedido, CancellationToken cancelacion)
        {
            // Only PUT requests under /sync/tickets/ are counted. The last path segment,
            // unescaped, is the ticket's id. Every request is still forwarded to the real
            // HttpClientHandler.
            if (pedido.Method == HttpMethod.Put && pedido.RequestUri!.AbsolutePath.StartsWith("/api/v2/mobile/sync/tickets/"))
                lock (_tickets) _tickets.Add(Uri.UnescapeDataString(pedido.RequestUri.Segments[^1]));
            return base.SendAsync(pedido, cancelacion);
        }
    }
}
