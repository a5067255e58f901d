// Stands in for the phone in the user's hands: starts the app as Android does and turns typed orders into taps on its screen.
using TiemposMaui.Host;
using TiemposMaui.Services;

var opciones = new Dictionary<string, string>();
for (var i = 0; i + 1 < args.Length; i += 2)
    opciones[args[i].TrimStart('-')] = args[i + 1];

// The app's data lives in the folder given with data, or in a folder under the system temp
// directory, instead of the app's private storage on Android.
var carpeta = Path.GetFullPath(opciones.GetValueOrDefault("data") ?? Path.Combine(Path.GetTempPath(), "bettix"));
if (opciones.TryGetValue("backend", out var backend))
{
    var api = ApiConfiguration.Default;
    api.SalesApiBaseUrl = api.WebBaseUrl = api.ResultadosApiBaseUrl = backend.TrimEnd('/');
}
if (opciones.TryGetValue("printers", out var impresoras))
    Android.Runtime.AndroidEntorno.Impresoras = Android.Runtime.AndroidEntorno.LeerImpresoras(impresoras);

var pantalla = await Telefono.EncenderAsync(carpeta);
var hilo = EntornoHeadless.Hilo;
await hilo.EsperarCalmaAsync(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(30));
const string Ayuda = "órdenes: show | type N TEXTO | tap TEXTO [N] | pick N OPCIÓN | toggle N | menu [TÍTULO] | ok [TEXTO] | cancel | quit";
Console.WriteLine($"app en marcha, datos en {carpeta}");
Console.WriteLine(Ayuda);

while (Console.ReadLine() is { } linea)
{
    var partes = linea.Trim().Split(' ', 2, StringSplitOptions.TrimEntries);
    var orden = partes[0].ToLowerInvariant();
    var resto = partes.Length > 1 ? partes[1] : "";
    if (orden == "quit") break;
    if (orden == "") continue;

    var respuesta = "";
    try
    {
        // Each order runs on the headless main thread, just as touches on Android arrive on the UI
        // thread.
        await hilo.InvocarAsync(async () => respuesta = orden switch
        {
            "show" => pantalla.Mostrar(),
            "type" => pantalla.Escribir(int.Parse(Primero(resto)), Resto(resto)),
            "tap" => Numero(resto) is { } n ? pantalla.Tocar(n.Texto, n.Numero) : pantalla.Tocar(resto),
            "pick" => pantalla.Elegir(int.Parse(Primero(resto)), Resto(resto)),
            "toggle" => pantalla.Alternar(int.Parse(resto)),
            "menu" => await pantalla.Menu(resto),
            "ok" => pantalla.Responder(true, resto.Length > 0 ? resto : null),
            "cancel" => pantalla.Responder(false),
            _ => Ayuda,
        });
    }
    catch (FormatException)
    {
        respuesta = Ayuda;
    }
    // The app's work started by the order (navigation, requests, dialogs) settles before the next one.
    await hilo.EsperarCalmaAsync(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(30));
    Console.WriteLine(respuesta);
}

static string Primero(string texto) => texto.Split(' ', 2)[0];

static string Resto(string texto) => texto.Split(' ', 2).ElementAtOrDefault(1) ?? "";

// "tap Anular 2": the button "Anular" in the 2nd place it shows.
static (string Texto, int Numero)? Numero(string texto)
{
    var i = texto.LastIndexOf(' ');
    return i > 0 && int.TryParse(texto[(i + 1)..], out var n) ? (texto[..i], n) : null;
}
