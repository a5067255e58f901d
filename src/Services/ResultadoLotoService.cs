/*
 * Fetches lottery draw results for one date and picks a single draw from them. ObtenerAsync first
 * asks the configured results API for Nicaragua. If that fails with a network, timeout, JSON or
 * status error, it posts a form to a direct source and scrapes HTML fragments through
 * ParsearRespuestaFuente and Extraer. ObtenerPaisAsync serves other countries from the API only,
 * with no fallback. The static Resolver and EsSorteo helpers turn free-text draw names into the
 * "HH:mm" keys that the horaPreferida parameters expect.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace TiemposMaui.Services;

public sealed class ResultadoLotoService : IResultadoLotoService
{
    /// <summary>
    /// Compared ordinally after the caller's value has been trimmed and lowercased, so " Diaria "
    /// is accepted and anything else throws before any request is made.
    /// </summary>
    private static readonly string[] JuegosValidos = ["diaria", "fechas", "juega3"];
    /// <summary>
    /// This is rebuilt from configuration on every access, so a changed ResultadosApiBaseUrl takes
    /// effect on the next request.
    /// </summary>
    private string PublicResultsBaseUrl => $"{_api.ResultadosApiBaseUrl}/api/v2/results/public";
    private const string FuenteDirectaUrl = "https://loto.com.ni/business/bsorteo.php";
    private const string CodigoFuente = "YOUR_SOURCE_CODE";
    private readonly HttpClient _httpClient;
    private readonly ApiConfiguration _api;

    public ResultadoLotoService(IHttpClientFactory httpClientFactory, ApiConfiguration api)
    {
        _api = api;
        // One client serves every request of this instance. When the 20 second timeout expires,
        // the call surfaces as a TaskCanceledException, which ObtenerAsync treats as a backend
        // failure as long as the caller's token was not cancelled.
        _httpClient = httpClientFactory.CreateClient();
        _httpClient.Timeout = TimeSpan.FromSeconds(20);
        _httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd("EllaVio-Resultados/1.0");
    }

    public async Task<ResultadoLoto?> ObtenerAsync(string juego, DateTime fecha, string? horaPreferida = null, CancellationToken cancellationToken = default)
    {
        juego = juego.Trim().ToLowerInvariant();
        if (!JuegosValidos.Contains(juego, StringComparer.Ordinal))
        {
            throw new ArgumentException("Juego de LOTO no válido.", nameof(juego));
        }

        List<ResultadoLoto> resultados;
        try
        {
            resultados = await ObtenerDesdeBackendAsync("nicaragua", juego, fecha, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested && ex is HttpRequestException or TaskCanceledException or JsonException or InvalidOperationException)
        {
            try
            {
                resultados = await ObtenerDesdeFuenteDirectaAsync(juego, fecha, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception fallbackEx) when (!cancellationToken.IsCancellationRequested && fallbackEx is HttpRequestException or TaskCanceledException or JsonException)
            {
                resultados = [];
            }
        }

        if (resultados.Count == 0)
        {
            return null;
        }

        // Hora is zero-padded "HH:mm", so ordinal descending order puts the latest draw first:
        // "21:00" sorts before "18:00". With a preferred hour, the match must be exact and
        // ordinal, and null is returned when no draw has that hour.
        return string.IsNullOrWhiteSpace(horaPreferida)
            ? resultados.OrderByDescending(r => r.Hora, StringComparer.Ordinal).First()
            : resultados.FirstOrDefault(r => string.Equals(r.Hora, horaPreferida, StringComparison.Ordinal));
    }

    public Task<ResultadoLoto?> ObtenerJuega3PaisAsync(string pais, DateTime fecha, string? horaPreferida = null, CancellationToken cancellationToken = default)
        => ObtenerPaisAsync(pais, "juega3", fecha, horaPreferida, cancellationToken);

    public async Task<ResultadoLoto?> ObtenerPaisAsync(string pais, string juego, DateTime fecha, string? horaPreferida = null, CancellationToken cancellationToken = default)
    {
        var paisNormalizado = pais.Trim().ToLowerInvariant();
        var juegoNormalizado = juego.Trim().ToLowerInvariant();
        // Country and game aliases collapse into the API's country segment and result key. For
        // example, ("tica", "diaria") becomes ("costarica", "juegatica") and ("costa-rica",
        // "juega3") becomes ("costarica", "monazos3"). Honduras keeps its game name, and any other
        // combination, such as "honduras" with "fechas", throws ArgumentException.
        var (apiCountry, claveApi) = paisNormalizado switch
        {
            "tica" or "costarica" or "costa-rica" when juegoNormalizado is "diaria" or "juegatica" => ("costarica", "juegatica"),
            "tica" or "costarica" or "costa-rica" when juegoNormalizado is "juega3" or "monazos3" => ("costarica", "monazos3"),
            "honduras" when juegoNormalizado is "diaria" or "juega3" => ("honduras", juegoNormalizado),
            "salvador" or "elsalvador" when juegoNormalizado == "diaria" => ("salvador", "diaria"),
            _ => throw new ArgumentException("País o juego de resultados no válido.")
        };

        var url = $"{PublicResultsBaseUrl}/{apiCountry}/resultados/{claveApi}?fecha={fecha:yyyy-MM-dd}";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // Unlike ObtenerAsync, this method catches nothing, so status, network and JSON errors
            // all reach the caller.
            throw new InvalidOperationException($"No se pudo obtener {juego} de {pais} ({(int)response.StatusCode}).");
        }

        var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        var respuesta = JsonSerializer.Deserialize<RespuestaResultadosLoto>(json)
            ?? throw new JsonException("La API de resultados devolvió una respuesta vacía.");

        // The response dictionary is keyed by the mapped key, not by the caller's game name. A
        // missing key is treated like an empty list and yields null.
        var resultados = respuesta.Resultados.TryGetValue(claveApi, out var lista) ? lista : [];
        if (resultados.Count == 0)
        {
            return null;
        }

        return string.IsNullOrWhiteSpace(horaPreferida)
            ? resultados.OrderByDescending(r => r.Hora, StringComparer.Ordinal).First()
            : resultados.FirstOrDefault(r => string.Equals(r.Hora, horaPreferida, StringComparison.Ordinal));
    }

    private async Task<List<ResultadoLoto>> ObtenerDesdeBackendAsync(string pais, string juego, DateTime fecha, CancellationToken cancellationToken)
    {
        var url = $"{PublicResultsBaseUrl}/{pais}/resultados/{juego}?fecha={fecha:yyyy-MM-dd}";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"API EllaVio respondio {(int)response.StatusCode}.");
        }

        var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        var respuesta = JsonSerializer.Deserialize<RespuestaResultadosLoto>(json)
            ?? throw new JsonException("La API de resultados devolvio una respuesta vacia.");

        // The lookup uses the same juego string that built the URL, so the response's Resultados
        // dictionary must be keyed by that game name.
        return respuesta.Resultados.TryGetValue(juego, out var lista) ? lista : [];
    }

    private async Task<List<ResultadoLoto>> ObtenerDesdeFuenteDirectaAsync(string juego, DateTime fecha, CancellationToken cancellationToken)
    {
        // These codes are sent as the form's juego field. The empty default cannot be reached
        // through ObtenerAsync, which has already rejected unknown games.
        var juegoFuente = juego switch
        {
            "diaria" => "13",
            "fechas" => "12",
            "juega3" => "9",
            _ => string.Empty
        };
        using var content = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["dia"] = fecha.Day.ToString(CultureInfo.InvariantCulture),
            ["mes"] = fecha.Month.ToString(CultureInfo.InvariantCulture),
            ["anio"] = fecha.Year.ToString(CultureInfo.InvariantCulture),
            ["juego"] = juegoFuente,
            ["cod"] = CodigoFuente,
            ["method"] = "getMesByJuego"
        });
        using var response = await _httpClient.PostAsync(FuenteDirectaUrl, content, cancellationToken).ConfigureAwait(false);
        // A non-success status throws HttpRequestException here, which the fallback catch in
        // ObtenerAsync turns into an empty result.
        response.EnsureSuccessStatusCode();
        var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        return ParsearRespuestaFuente(juego, json, fecha);
    }

    /// <summary>
    /// Each array item's adName holds an HTML fragment. The second spanAzul text is the draw time,
    /// the first spanNegro text is the draw number, and the esferas divs hold the drawn values.
    /// Items with too few fragments or an unparseable time are skipped, and the rest come back
    /// latest first.
    /// </summary>
    public static List<ResultadoLoto> ParsearRespuestaFuente(string juego, string json, DateTime fecha)
    {
        using var doc = JsonDocument.Parse(json);
        if (doc.RootElement.ValueKind != JsonValueKind.Array)
        {
            throw new JsonException("Formato inesperado en la fuente de resultados.");
        }

        var resultados = new List<ResultadoLoto>();
        foreach (var item in doc.RootElement.EnumerateArray())
        {
            if (!item.TryGetProperty("adName", out var adNameElement))
            {
                continue;
            }

            var adName = adNameElement.GetString() ?? string.Empty;
            var spansAzul = Extraer(adName, @"class=['""][^'""]*spanAzul[^'""]*['""][^>]*>(.*?)</span>");
            var spansNegro = Extraer(adName, @"class=['""][^'""]*spanNegro[^'""]*['""][^>]*>(.*?)</span>");
            var esferas = Extraer(adName, @"<div[^>]+class=['""][^'""]*\besferas\b[^'""]*['""][^>]*>(.*?)</div>");
            // The time is uppercased so that "h:mm tt" matches the invariant AM/PM designators.
            // For example, "6:00 pm" becomes "6:00 PM", which parses and is stored as "18:00".
            if (spansAzul.Count < 2 || spansNegro.Count == 0 ||
                !DateTime.TryParseExact(spansAzul[1].ToUpperInvariant(), "h:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out var hora))
            {
                continue;
            }

            var resultado = new ResultadoLoto
            {
                Juego = juego,
                Fecha = fecha.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                Hora = hora.ToString("HH:mm", CultureInfo.InvariantCulture),
                NumeroSorteo = spansNegro[0].TrimStart('#')
            };

            // For diaria, the first two values are concatenated into the result, and the third and
            // fourth are kept as MultiX and MasUno. For example, the values "4" and "7" give
            // Resultado "47".
            if (juego == "diaria" && esferas.Count >= 4)
            {
                resultado.Digitos = esferas.Take(2).ToList();
                resultado.Resultado = string.Concat(resultado.Digitos);
                resultado.MultiX = esferas[2];
                resultado.MasUno = esferas[3];
            }
            else if (juego == "fechas" && esferas.Count >= 2)
            {
                var meses = new[] { "ENE", "FEB", "MAR", "ABR", "MAY", "JUN", "JUL", "AGO", "SEP", "OCT", "NOV", "DIC" };
                resultado.Dia = int.Parse(esferas[0], CultureInfo.InvariantCulture);
                // Values such as "5" and "mar" give Dia 5 and Mes 3 (index 2 plus 1), and
                // Resultado "05-MAR". A month abbreviation outside the list gives index -1, so Mes
                // becomes 0.
                resultado.Mes = Array.IndexOf(meses, esferas[1].ToUpperInvariant()) + 1;
                resultado.Resultado = $"{resultado.Dia:00}-{esferas[1].ToUpperInvariant()}";
            }
            else if (juego == "juega3" && esferas.Count >= 3)
            {
                resultado.Digitos = esferas.Take(3).ToList();
                resultado.Resultado = string.Concat(resultado.Digitos);
            }
            else
            {
                // Items whose ball count is too small for their game are dropped rather than added
                // half-filled.
                continue;
            }

            resultados.Add(resultado);
        }

        return resultados.OrderByDescending(r => r.Hora, StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// Singleline lets the lazy group span line breaks, and it stops at the first closing tag. Any
    /// inner tags in the captured text are stripped before HTML entities are decoded and the text
    /// is trimmed, so each match yields one plain-text value.
    /// </summary>
    private static List<string> Extraer(string source, string pattern)
        => Regex.Matches(source, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline)
            .Select(match => WebUtility.HtmlDecode(Regex.Replace(match.Groups[1].Value, "<[^>]+>", string.Empty)).Trim())
            .ToList();

    /// <summary>
    /// The checks run in a fixed order and the first substring hit wins, so the order decides
    /// overlaps. "Sorteo 6 PM" gives "18:00", "nica 9pm" gives "21:00" because "9pm" is checked
    /// before the 11:00 rule, and the exact name "nica 9" gives "11:00". A null name is treated as
    /// empty and returns null.
    /// </summary>
    public static string? ResolverHora(string nombreSorteo)
    {
        var valor = (nombreSorteo ?? string.Empty).Trim().ToLowerInvariant();
        if (valor.Contains("18") || valor.Contains("6pm") || valor.Contains("6 pm"))
        {
            return "18:00";
        }

        if (valor.Contains("21") || valor.Contains("9pm") || valor.Contains("9 pm") || valor.Contains("noche"))
        {
            return "21:00";
        }

        if (valor.Contains("15") || valor.Contains("3pm") || valor.Contains("3 pm"))
        {
            return "15:00";
        }

        if (valor.Contains("11") || valor.Contains("9am") || valor.Contains("9 am") || valor == "nica 9")
        {
            return "11:00";
        }

        return null;
    }

    public static string? ResolverHoraJuega3Pais(string nombreSorteo, string pais)
    {
        var valor = (nombreSorteo ?? string.Empty).Trim().ToLowerInvariant();
        // For "tica", compared case-insensitively, a separate set of times applies. "tarde" maps
        // to "16:30" here but to "15:00" for every other country, and "noche" maps to "19:30"
        // rather than "21:00".
        if (pais.Equals("tica", StringComparison.OrdinalIgnoreCase))
        {
            if (valor.Contains("16:30") || valor.Contains("4:30") || valor.Contains("tarde"))
            {
                return "16:30";
            }

            if (valor.Contains("19:30") || valor.Contains("7:30") || valor.Contains("noche"))
            {
                return "19:30";
            }

            return valor.Contains("13") || valor.Contains("1pm") || valor.Contains("1 pm") || valor.Contains("medio") ? "13:00" : null;
        }

        if (valor.Contains("21") || valor.Contains("9pm") || valor.Contains("9 pm") || valor.Contains("noche"))
        {
            return "21:00";
        }

        if (valor.Contains("15") || valor.Contains("3pm") || valor.Contains("3 pm") || valor.Contains("tarde"))
        {
            return "15:00";
        }

        return valor.Contains("11") || valor.Contains("11am") || valor.Contains("11 am") || valor.Contains("mañana") ? "11:00" : null;
    }

    /// <summary>
    /// The name must contain "nicaragua", be exactly "nica", or start with "nica " followed by a
    /// space. So "Nica 9" matches while "nicas" does not.
    /// </summary>
    public static bool EsSorteoDiariaNicaragua(string nombreSorteo)
    {
        var valor = (nombreSorteo ?? string.Empty).Trim().ToLowerInvariant();
        return valor.Contains("nicaragua", StringComparison.Ordinal)
            || valor.Equals("nica", StringComparison.Ordinal)
            || valor.StartsWith("nica ", StringComparison.Ordinal);
    }
}
