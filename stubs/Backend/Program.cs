// Stand-in for the app's backend: auth, bootstrap, health, ticket sync and heartbeat, public results, daily summary, app updates.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
var app = builder.Build();

// Settings: --data (folder of users.json, app-version.json and the package), --access-seconds, --refresh-seconds.
var datos = Path.GetFullPath(app.Configuration["data"] ?? "backend-data");
var accesoSegundos = app.Configuration.GetValue("access-seconds", 900);
var refrescoSegundos = app.Configuration.GetValue("refresh-seconds", 30 * 24 * 3600);
Directory.CreateDirectory(datos);
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web) { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, WriteIndented = true };
var rutaUsuarios = Path.Combine(datos, "users.json");
if (!File.Exists(rutaUsuarios))
{
    File.Copy(Path.Combine(AppContext.BaseDirectory, "users.seed.json"), rutaUsuarios);
}
var usuarios = JsonSerializer.Deserialize<List<Usuario>>(File.ReadAllText(rutaUsuarios), json)!;
var sesiones = new List<Sesion>();
var tickets = new Dictionary<string, TicketGuardado>();
var resultados = new List<ResultadoGuardado>();
app.Logger.LogInformation("Datos del backend en {Datos}", datos);

IResult Error(int estado, string detalle) => Results.Json(new { Detail = detalle }, statusCode: estado);
string Hash(string? texto) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(texto ?? string.Empty)));

Sesion? SesionDe(HttpRequest req)
{
    var cabecera = req.Headers.Authorization.ToString();
    if (!cabecera.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
    var token = cabecera[7..].Trim();
    lock (sesiones) return sesiones.FirstOrDefault(s => s.Acceso == token && s.AccesoExpira > DateTime.UtcNow);
}

object UsuarioJson(Usuario u) => new { u.Username, u.DisplayName, u.MustChangePassword };
object TenantJson(Usuario u) => new { Name = u.Tenant };
object DispositivoJson(Sesion s) => new { s.InstallationId, s.Platform, s.DeviceModel, s.AppVersion, LastHeartbeatAt = s.UltimoLatido };

// Issues a new token pair for the session (login and refresh); the previous pair stops working.
object Emitir(Sesion s)
{
    var ahora = DateTime.UtcNow;
    s.Acceso = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
    s.AccesoExpira = ahora.AddSeconds(accesoSegundos);
    s.Refresco = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
    s.RefrescoExpira = ahora.AddSeconds(refrescoSegundos);
    return new
    {
        AccessToken = s.Acceso,
        RefreshToken = s.Refresco,
        TokenType = "bearer",
        AccessExpiresIn = accesoSegundos,
        RefreshExpiresAt = s.RefrescoExpira,
        OfflineValidUntil = ahora.AddHours(24),
        s.Usuario.MustChangePassword,
        User = UsuarioJson(s.Usuario),
        Tenant = TenantJson(s.Usuario),
        Device = DispositivoJson(s),
        ServerTime = ahora
    };
}

string RutaVersion() => Path.Combine(datos, "app-version.json");
VersionPublicada? VersionActual() =>
    File.Exists(RutaVersion()) ? JsonSerializer.Deserialize<VersionPublicada>(File.ReadAllText(RutaVersion()), json) : null;
string RutaPaquete(VersionPublicada v) => Path.Combine(datos, Path.GetFileName(v.Package));

app.MapGet("/api/v2/health/live", () => Results.Json(new { Status = "ok", ServerTime = DateTime.UtcNow }));

app.MapPost("/api/v2/mobile/auth/login", (LoginIn body) =>
{
    Usuario? u;
    lock (usuarios) u = usuarios.FirstOrDefault(x => string.Equals(x.Username, body.Username?.Trim(), StringComparison.OrdinalIgnoreCase));
    if (u is null || u.PasswordSha256 != Hash(body.Password))
    {
        return Error(401, "Usuario o contrasena incorrectos.");
    }

    var s = new Sesion
    {
        Usuario = u,
        InstallationId = body.InstallationId ?? string.Empty,
        Platform = body.Platform ?? string.Empty,
        DeviceModel = body.DeviceModel ?? string.Empty,
        AppVersion = body.AppVersion ?? string.Empty
    };
    lock (sesiones)
    {
        sesiones.Add(s);
        return Results.Json(Emitir(s));
    }
});

app.MapPost("/api/v2/mobile/auth/refresh", (RefreshIn body) =>
{
    lock (sesiones)
    {
        var s = sesiones.FirstOrDefault(x => x.Refresco == body.RefreshToken && x.RefrescoExpira > DateTime.UtcNow);
        if (s is null || s.InstallationId != (body.InstallationId ?? string.Empty))
        {
            return Error(401, "Sesion invalida o expirada.");
        }
        return Results.Json(Emitir(s));
    }
});

app.MapPost("/api/v2/mobile/auth/logout", (RefreshIn body) =>
{
    lock (sesiones) sesiones.RemoveAll(x => x.Refresco == body.RefreshToken);
    return Results.Json(new { Status = "ok" });
});

app.MapGet("/api/v2/mobile/auth/me", (HttpRequest req) =>
    SesionDe(req) is not { } s
        ? Error(401, "Sesion invalida o expirada.")
        : Results.Json(new { User = UsuarioJson(s.Usuario), Tenant = TenantJson(s.Usuario), Device = DispositivoJson(s), ServerTime = DateTime.UtcNow }));

app.MapGet("/api/v2/mobile/bootstrap", (HttpRequest req) =>
{
    if (SesionDe(req) is not { } s) return Error(401, "Sesion invalida o expirada.");
    var v = VersionActual();
    return Results.Json(new
    {
        User = UsuarioJson(s.Usuario),
        Tenant = TenantJson(s.Usuario),
        Device = DispositivoJson(s),
        OfflineValidUntil = DateTime.UtcNow.AddHours(24),
        ServerTime = DateTime.UtcNow,
        MinAppVersion = v?.MinVersion ?? v?.Version,
        LatestAppVersion = v?.Version,
        MandatoryUpdate = v?.Mandatory ?? false
    });
});

app.MapPost("/api/v2/mobile/auth/change-password", (HttpRequest req, CambioIn body) =>
{
    if (SesionDe(req) is not { } s) return Error(401, "Sesion invalida o expirada.");
    lock (usuarios)
    {
        if (s.Usuario.PasswordSha256 != Hash(body.CurrentPassword)) return Error(400, "La contrasena actual no es correcta.");
        if ((body.NewPassword ?? string.Empty).Length < 8) return Error(400, "La nueva contrasena debe tener al menos 8 caracteres.");
        s.Usuario.PasswordSha256 = Hash(body.NewPassword);
        s.Usuario.MustChangePassword = false;
        File.WriteAllText(rutaUsuarios, JsonSerializer.Serialize(usuarios, json));
    }
    return Results.Json(new { Status = "ok" });
});

app.MapPost("/api/v2/mobile/sync/heartbeat", (HttpRequest req) =>
{
    if (SesionDe(req) is not { } s) return Error(401, "Sesion invalida o expirada.");
    s.UltimoLatido = DateTime.UtcNow;
    return Results.Json(new { Status = "ok", ServerTime = s.UltimoLatido });
});

// One ticket by its Uuid; sending it again replaces it (annulment), so the call is idempotent.
app.MapPut("/api/v2/mobile/sync/tickets/{uuid}", (string uuid, HttpRequest req, TicketIn ticket) =>
{
    if (SesionDe(req) is not { } s) return Error(401, "Sesion invalida o expirada.");
    if (ticket.Uuid.Length > 0 && ticket.Uuid != uuid) return Error(400, "El uuid no coincide con el del ticket.");
    ticket = ticket with { Uuid = uuid };
    var estado = "created";
    lock (tickets)
    {
        if (tickets.TryGetValue(uuid, out var previo))
        {
            if (previo.Usuario != s.Usuario.Username) return Error(409, "El ticket pertenece a otro vendedor.");
            estado = previo.Ticket == ticket ? "unchanged" : "updated";
        }
        tickets[uuid] = new TicketGuardado(s.Usuario.Username, ticket, DateTime.UtcNow);
    }
    return Results.Json(new { Uuid = uuid, Status = estado });
});

// Official results: only those posted here are served.
app.MapPost("/api/v2/results/public/{pais}/resultados/{juego}", (string pais, string juego, ResultadoIn r) =>
{
    if (!DateTime.TryParseExact(r.Fecha, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _)
        || string.IsNullOrWhiteSpace(r.Hora) || string.IsNullOrWhiteSpace(r.Resultado))
    {
        return Error(400, "fecha (yyyy-MM-dd), hora y resultado son obligatorios.");
    }
    pais = pais.ToLowerInvariant();
    juego = juego.ToLowerInvariant();
    r = r with { Juego = juego, Digitos = r.Digitos ?? [] };
    lock (resultados)
    {
        resultados.RemoveAll(x => x.Pais == pais && x.Juego == juego && x.R.Fecha == r.Fecha && x.R.Hora == r.Hora);
        resultados.Add(new ResultadoGuardado(pais, juego, r));
    }
    return Results.Json(r, statusCode: 201);
});

app.MapGet("/api/v2/results/public/{pais}/resultados/{juego}", (string pais, string juego, string? fecha) =>
{
    pais = pais.ToLowerInvariant();
    juego = juego.ToLowerInvariant();
    List<ResultadoIn> lista;
    lock (resultados)
    {
        lista = resultados.Where(x => x.Pais == pais && x.Juego == juego && (fecha is null || x.R.Fecha == fecha))
            .Select(x => x.R).OrderByDescending(x => x.Hora, StringComparer.Ordinal).ToList();
    }
    return Results.Json(new { Resultados = new Dictionary<string, List<ResultadoIn>> { [juego] = lista } });
});

// Daily summary of the tickets this vendor synced for a draw date; group "cr" or "ni-hn-sv", schedule "HH:mm".
app.MapGet("/api/v2/mobile/reports/daily-summary", (HttpRequest req, string date, string? group, string? schedule) =>
{
    if (SesionDe(req) is not { } s) return Error(401, "Sesion invalida o expirada.");
    if (!DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var fecha))
    {
        return Error(400, "date debe tener el formato yyyy-MM-dd.");
    }

    List<TicketIn> lista;
    lock (tickets) lista = tickets.Values.Where(t => t.Usuario == s.Usuario.Username).Select(t => t.Ticket).ToList();
    lista = lista
        .Where(t => DateTime.TryParseExact(t.FechaSorteo, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var f) && f == fecha)
        .Where(t => group switch { "cr" => t.EsTica, "ni-hn-sv" => !t.EsTica, _ => true })
        .Where(t => string.IsNullOrWhiteSpace(schedule) || t.Horario.Trim() == schedule.Trim())
        .ToList();

    var filas = lista
        .GroupBy(t => (Pais: Resumen.Pais(t), Juego: Resumen.Juego(t), t.Sorteo, Horario: t.Horario.Trim()))
        .Select(g =>
        {
            var validos = g.Where(t => !t.EsAnulada).ToList();
            var anulados = g.Where(t => t.EsAnulada).ToList();
            var (apiPais, clave) = Resumen.ClaveResultado(g.First());
            ResultadoIn? r;
            lock (resultados)
            {
                r = resultados.FirstOrDefault(x => x.Pais == apiPais && x.Juego == clave
                    && x.R.Fecha == fecha.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) && x.R.Hora == g.Key.Horario)?.R;
            }
            var ganadores = r is null
                ? []
                : validos.Select(t => (t, apostado: Resumen.Apostado(t.Ventas, r.Resultado)))
                    .Where(x => x.apostado > 0)
                    .Select(x => new GanadorResumen(
                        x.t.Cliente, x.t.NumFactura,
                        DateTime.TryParseExact(x.t.FechaReal, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var vendido) ? vendido : default,
                        x.t.Ventas, Resumen.Monto(x.t.Monto), x.apostado * x.t.FactorPremio, "pendiente"))
                    .ToList();
            var neto = validos.Sum(t => Resumen.Monto(t.Monto));
            var anulado = anulados.Sum(t => Resumen.Monto(t.Monto));
            return new FilaResumen(g.Key.Pais, g.Key.Juego, g.Key.Sorteo, g.Key.Horario, validos.Count, anulados.Count,
                neto + anulado, neto, anulado, r is not null, r?.Resultado, r is null ? null : $"Sorteo #{r.NumeroSorteo} {r.Hora}",
                ganadores.Count, ganadores.Sum(x => x.PrizeAmount), ganadores);
        })
        .OrderBy(f => f.Country).ThenBy(f => f.Game).ThenBy(f => f.Draw)
        .ToList();

    return Results.Json(new
    {
        Date = fecha,
        Tickets = filas.Sum(f => f.Tickets),
        CancelledTickets = filas.Sum(f => f.CancelledTickets),
        GrossSales = filas.Sum(f => f.GrossSales),
        NetSales = filas.Sum(f => f.NetSales),
        CancelledAmount = filas.Sum(f => f.CancelledAmount),
        WinningTickets = filas.Sum(f => f.WinningTickets),
        PrizeAmount = filas.Sum(f => f.PrizeAmount),
        Source = "backend",
        Rows = filas
    });
});

// Latest published version: data/app-version.json {"version","package","min_version","mandatory"}, package file beside it.
app.MapGet("/api/v2/mobile/app/version", () =>
{
    var v = VersionActual();
    if (v is null || !File.Exists(RutaPaquete(v))) return Error(404, "No hay version publicada.");
    return Results.Json(new
    {
        LatestVersion = v.Version,
        MinVersion = v.MinVersion ?? v.Version,
        v.Mandatory,
        DownloadUrl = "/api/v2/mobile/app/package",
        Size = new FileInfo(RutaPaquete(v)).Length
    });
});

app.MapGet("/api/v2/mobile/app/package", () =>
{
    var v = VersionActual();
    return v is not null && File.Exists(RutaPaquete(v))
        ? Results.File(RutaPaquete(v), "application/vnd.android.package-archive", Path.GetFileName(v.Package))
        : Error(404, "No hay version publicada.");
});

app.Run();

sealed class Usuario
{
    public string Username { get; set; } = string.Empty;
    public string PasswordSha256 { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public bool MustChangePassword { get; set; }
    public string Tenant { get; set; } = string.Empty;
}

sealed class Sesion
{
    public required Usuario Usuario { get; init; }
    public string InstallationId { get; init; } = string.Empty;
    public string Platform { get; init; } = string.Empty;
    public string DeviceModel { get; init; } = string.Empty;
    public string AppVersion { get; init; } = string.Empty;
    public string Acceso { get; set; } = string.Empty;
    public DateTime AccesoExpira { get; set; }
    public string Refresco { get; set; } = string.Empty;
    public DateTime RefrescoExpira { get; set; }
    public DateTime? UltimoLatido { get; set; }
}

record LoginIn(string? Username, string? Password, string? InstallationId, string? AppVersion, string? Platform, string? DeviceModel);
record RefreshIn(string? RefreshToken, string? InstallationId);
record CambioIn(string? CurrentPassword, string? NewPassword);
record VersionPublicada(string Version, string Package, string? MinVersion, bool Mandatory);

/// <summary>A ticket as the app's SyncService sends it (CompraEntity in snake_case, plus its draw's time and first-prize factor).</summary>
sealed record TicketIn
{
    public string Uuid { get; init; } = string.Empty;
    public string NumFactura { get; init; } = string.Empty;
    public string Ventas { get; init; } = string.Empty;
    public string Monto { get; init; } = string.Empty;
    public string Sorteo { get; init; } = string.Empty;
    public string Vendedor { get; init; } = string.Empty;
    public string FechaSorteo { get; init; } = string.Empty;
    public string FechaReal { get; init; } = string.Empty;
    public string Cliente { get; init; } = string.Empty;
    public string VentaReventada { get; init; } = string.Empty;
    public string MontoReventado { get; init; } = string.Empty;
    public bool EsAnulada { get; init; }
    public string FechaAnula { get; init; } = string.Empty;
    public bool EsParley { get; init; }
    public bool EsJuegaFecha { get; init; }
    public bool EsTica { get; init; }
    public bool EsHonduras { get; init; }
    public bool EsSalvador { get; init; }
    public string Horario { get; init; } = string.Empty;
    public decimal FactorPremio { get; init; }
}

record TicketGuardado(string Usuario, TicketIn Ticket, DateTime Recibido);

/// <summary>Shape the app's ResultadoLoto reads.</summary>
record ResultadoIn(string Juego, string Fecha, string Hora, string NumeroSorteo, string Resultado, List<string>? Digitos, string? MultiX, string? MasUno, int? Dia, int? Mes);
record ResultadoGuardado(string Pais, string Juego, ResultadoIn R);

record GanadorResumen(string? ClientName, string InvoiceNumber, DateTime SoldAt, string Numbers, decimal TotalAmount, decimal PrizeAmount, string Status);
record FilaResumen(string Country, string Game, string Draw, string Schedule, int Tickets, int CancelledTickets,
    decimal GrossSales, decimal NetSales, decimal CancelledAmount, bool HasResult, string? WinningNumber, string? ResultDetail,
    int WinningTickets, decimal PrizeAmount, List<GanadorResumen> Winners);

static class Resumen
{
    public static string Pais(TicketIn t) =>
        t.EsTica ? "Costa Rica" : t.EsHonduras ? "Honduras" : t.EsSalvador ? "El Salvador" : "Nicaragua";

    public static string Juego(TicketIn t) =>
        t.EsParley ? "Juega 3" : t.EsJuegaFecha ? "Juega Fecha" : t.EsTica ? "Nuevos Tiempos" : t.EsHonduras || t.EsSalvador ? "La Diaria" : "Diaria";

    /// <summary>Country and game key under which the app reads the official result of this ticket's draw.</summary>
    public static (string Pais, string Juego) ClaveResultado(TicketIn t) =>
        t.EsTica ? ("costarica", t.EsParley ? "monazos3" : "juegatica")
        : t.EsHonduras ? ("honduras", t.EsParley ? "juega3" : "diaria")
        : t.EsSalvador ? ("salvador", "diaria")
        : ("nicaragua", t.EsParley ? "juega3" : t.EsJuegaFecha ? "fechas" : "diaria");

    /// <summary>"C$100+20" gives 120 (amount plus reventado).</summary>
    public static decimal Monto(string texto) =>
        Regex.Replace(texto ?? string.Empty, @"[^\d.+]", string.Empty)
            .Split('+', StringSplitOptions.RemoveEmptyEntries)
            .Sum(p => decimal.TryParse(p, NumberStyles.Number, CultureInfo.InvariantCulture, out var m) ? m : 0m);

    /// <summary>Amount bet on the winning number in a sale text such as "5 x 01-02;3 x 07;".</summary>
    public static decimal Apostado(string ventas, string ganador)
    {
        var total = 0m;
        foreach (var jugada in ventas.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            var partes = jugada.Split(" x ");
            if (partes.Length != 2) continue;
            foreach (var numero in partes[1].Split('-', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var igual = int.TryParse(numero, out var a) && int.TryParse(ganador, out var b)
                    ? a == b
                    : string.Equals(numero, ganador.Trim(), StringComparison.OrdinalIgnoreCase);
                if (igual) total += Monto(partes[0]);
            }
        }
        return total;
    }
}
