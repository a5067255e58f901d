using System.Globalization;
using TiemposMaui.Data.Entities;

namespace TiemposMaui.Migration;

/// <summary>
/// Parsers of the legacy .txt layouts. Every file holds one record per line, fields separated by
/// '|' (never used inside a field: ventas use ';', '-' and " x "); fields are trimmed, blank lines
/// skipped, numbers use the invariant culture ("12.5").
/// params.txt (last non-blank line):
/// Tiempos|Mensaje1|Mensaje2|SignoMoneda|Reventados|NumerosPorFila|swImprime|swParley|swJuegaFecha|Zona|Puesto|TokenDropbox
/// (trailing fields may be left out; a blank field keeps the app's default).
/// </summary>
public sealed class LegacyFileFormats
{
    private const char Separador = '|';
    private const string PrefijoReventado = "--------REV-------- \n      ";
    private static readonly CultureInfo Cultura = CultureInfo.InvariantCulture;

    private static readonly string[] ClavesParametros =
    [
        "Tiempos", "Mensaje1", "Mensaje2", "SignoMoneda", "Reventados", "NumerosPorFila",
        "swImprime", "swParley", "swJuegaFecha", "Zona", "Puesto", "TokenDropbox"
    ];

    /// <summary>params.txt: the fields map by position to <see cref="ClavesParametros"/>.
    /// Example: <c>TIEMPOS LA SUERTE|Gracias por su compra|Suerte!|C$|70|4|True|True|False|0|Puesto 1|</c></summary>
    public List<ParametroLegacy> ParsearParametros(string linea)
    {
        var campos = Campos(linea);
        var resultado = new List<ParametroLegacy>();
        for (var i = 0; i < campos.Length && i < ClavesParametros.Length; i++)
        {
            if (campos[i].Length > 0) resultado.Add(new ParametroLegacy(ClavesParametros[i], campos[i]));
        }
        return resultado;
    }

    /// <summary>dlts.txt: <c>Nombre|Primero|Segundo|Tercero|Comision|HoraCierre(HH:mm)</c>; the line order
    /// gives Consecutivo and the result hour is the closing time + 5 minutes.
    /// Example: <c>Nicaragua 11am|80|0|0|10|10:55</c></summary>
    public List<SorteoEntity> ParsearSorteos(IReadOnlyList<string> lineas)
    {
        var resultado = new List<SorteoEntity>();
        foreach (var campos in Registros(lineas))
        {
            if (campos.Length < 6 || campos[0].Length == 0
                || !int.TryParse(campos[1], NumberStyles.Integer, Cultura, out var primero)
                || !int.TryParse(campos[2], NumberStyles.Integer, Cultura, out var segundo)
                || !int.TryParse(campos[3], NumberStyles.Integer, Cultura, out var tercero)
                || !decimal.TryParse(campos[4], NumberStyles.Number, Cultura, out var comision)
                || !TimeSpan.TryParseExact(campos[5], @"h\:mm", Cultura, out var cierre))
            {
                continue;
            }

            resultado.Add(new SorteoEntity
            {
                Nombre = campos[0],
                Primero = primero,
                Segundo = segundo,
                Tercero = tercero,
                Comision = comision,
                Consecutivo = resultado.Count,
                HoraCierreHoras = cierre.Hours,
                HoraCierreMinutos = cierre.Minutes,
                HoraResultado = cierre.Add(TimeSpan.FromMinutes(5)).ToString(@"hh\:mm", Cultura)
            });
        }
        return resultado;
    }

    /// <summary>Retriccion.txt: <c>Numero(00-99)|Restriccion</c>, where Restriccion is an amount, a
    /// percentage of the list ("10%") or a block ("B" or "0"); a later line for the same number wins.
    /// Example: <c>07|500</c></summary>
    public List<RestriccionEntity> ParsearRestricciones(IReadOnlyList<string> lineas)
    {
        var porNumero = new SortedDictionary<int, RestriccionEntity>();
        foreach (var campos in Registros(lineas))
        {
            if (campos.Length < 2 || !TryNumero(campos[0], out var numero) || !EsRestriccion(campos[1])) continue;
            porNumero[numero] = new RestriccionEntity
            {
                Numero = numero,
                NumberText = numero.ToString("00", Cultura),
                MontoTexto = campos[1].ToUpperInvariant(),
                IsActive = true
            };
        }
        return porNumero.Values.ToList();
    }

    /// <summary>amc.txt: <c>Fecha|Texto</c> (the text is the rest of the line).
    /// Example: <c>05/03/2024 10:15:00|Deposito C$500</c></summary>
    public List<MovimientoFondoEntity> ParsearMovimientosFondo(IReadOnlyList<string> lineas)
        => Registros(lineas, 2)
            .Where(c => c.Length == 2 && c[0].Length > 0 && c[1].Length > 0)
            .Select(c => new MovimientoFondoEntity { Fecha = c[0], Texto = c[1] })
            .ToList();

    /// <summary>{sorteo}_Compras.txt, ticket layout shared by the four ticket files:
    /// <c>NumFactura|Ventas|Monto|Vendedor|FechaSorteo(dd/MM/yyyy)|FechaReal(dd/MM/yyyy HH:mm:ss)|Cliente[|VentaReventada|MontoReventado[|FechaAnula]]</c>;
    /// Ventas/VentaReventada are "monto x numeros;" pairs, VentaReventada without its "--------REV--------" heading.
    /// A malformed record throws <see cref="FormatException"/>.
    /// Example: <c>15|5 x 01-02;3 x 07;|C$13|juan|05/03/2024|05/03/2024 10:15:00|Maria</c></summary>
    public List<CompraEntity> ParsearCompras(IEnumerable<string> lineas, string sorteo)
        => ParsearTickets(lineas, sorteo, _ => { });

    /// <summary>{sorteo}_Anulados.txt: the ticket layout with FechaAnula as 10th field.
    /// Example: <c>16|10 x 45;|C$10|juan|05/03/2024|05/03/2024 10:20:00|Pedro||0|05/03/2024 10:25:00</c></summary>
    public List<CompraEntity> ParsearAnulados(IEnumerable<string> lineas, string sorteo)
        => ParsearTickets(lineas, sorteo, c => c.EsAnulada = true);

    /// <summary>{sorteo}_ComprasParley.txt: the ticket layout with 3-digit numbers (Juega 3).
    /// Example: <c>17|5 x 123-456;|C$10|juan|05/03/2024|05/03/2024 10:30:00|Ana</c></summary>
    public List<CompraEntity> ParsearComprasParley(IEnumerable<string> lineas, string sorteo)
        => ParsearTickets(lineas, sorteo, c => c.EsParley = true);

    /// <summary>{sorteo}_CompReventados.txt: the ticket layout with VentaReventada and MontoReventado.
    /// Example: <c>18|100 x 45;|C$100+20|juan|05/03/2024|05/03/2024 10:40:00|Luis|20 x 45;|20</c></summary>
    public List<CompraEntity> ParsearCompReventados(IEnumerable<string> lineas, string sorteo)
        => ParsearTickets(lineas, sorteo, _ => { });

    /// <summary>{sorteo}_Lista.txt / {sorteo}_ListReventados.txt: <c>Numero(00-99)|Monto</c>, the amount sold
    /// on each number (numbers not listed hold 0). Example: <c>07|150</c></summary>
    public List<AcumuladoNumeroEntity> ParsearLista(IReadOnlyList<string> lineas, string sorteo, bool esReventado)
    {
        var resultado = new List<AcumuladoNumeroEntity>();
        foreach (var campos in Registros(lineas))
        {
            if (campos.Length < 2 || !TryNumero(campos[0], out var numero) || !TryMonto(campos[1], out var monto)) continue;
            resultado.Add(new AcumuladoNumeroEntity { Sorteo = sorteo, Numero = numero, Monto = monto, EsReventado = esReventado });
        }
        return resultado;
    }

    /// <summary>{sorteo}_GanadoresNumeros.txt (last line): <c>Primero|Segundo|Tercero</c>, e.g. <c>45|12|67</c>;
    /// {sorteo}_Ganadores.txt: <c>Premio|TextoTicket</c>, e.g. <c>4000|Factura 15 5 x 45;</c>.
    /// Without winning tickets the numbers alone are kept as one row with no prize.</summary>
    public List<GanadorEntity> ParsearGanadores(IReadOnlyList<string> lineasTickets, string? lineaNumeros, string sorteo)
    {
        var numeros = new int[3];
        var camposNumeros = Campos(lineaNumeros ?? string.Empty);
        for (var i = 0; i < 3 && i < camposNumeros.Length; i++)
        {
            int.TryParse(camposNumeros[i], NumberStyles.Integer, Cultura, out numeros[i]);
        }

        GanadorEntity Nuevo(decimal premio, string texto) => new()
        {
            Sorteo = sorteo,
            NumeroPremiado1 = numeros[0],
            NumeroPremiado2 = numeros[1],
            NumeroPremiado3 = numeros[2],
            Premio = premio,
            TextoTicket = texto
        };

        var resultado = new List<GanadorEntity>();
        foreach (var campos in Registros(lineasTickets, 2))
        {
            if (campos.Length == 2 && TryMonto(campos[0], out var premio)) resultado.Add(Nuevo(premio, campos[1]));
        }
        if (resultado.Count == 0 && !string.IsNullOrWhiteSpace(lineaNumeros)) resultado.Add(Nuevo(0m, string.Empty));
        return resultado;
    }

    private static List<CompraEntity> ParsearTickets(IEnumerable<string> lineas, string sorteo, Action<CompraEntity> marcar)
    {
        var resultado = new List<CompraEntity>();
        foreach (var campos in Registros(lineas))
        {
            if (campos.Length is < 7 or > 10 || campos[0].Length == 0 || campos[1].Length == 0 || campos[2].Length == 0
                || !DateTime.TryParseExact(campos[4], "dd/MM/yyyy", Cultura, DateTimeStyles.None, out _)
                || !DateTime.TryParseExact(campos[5], "dd/MM/yyyy HH:mm:ss", Cultura, DateTimeStyles.None, out _))
            {
                throw new FormatException($"Registro de ticket mal formado: '{string.Join(Separador, campos)}'.");
            }

            var reventada = campos.Length > 7 ? campos[7] : string.Empty;
            var compra = new CompraEntity
            {
                NumFactura = campos[0],
                Ventas = campos[1],
                Monto = campos[2],
                Sorteo = sorteo,
                Vendedor = campos[3],
                FechaSorteo = campos[4],
                FechaReal = campos[5],
                Cliente = campos[6],
                VentaReventada = reventada.Length > 0 ? PrefijoReventado + reventada : string.Empty,
                MontoReventado = campos.Length > 8 && campos[8].Length > 0 ? campos[8] : "0",
                FechaAnula = campos.Length > 9 ? campos[9] : string.Empty,
                Uuid = Guid.NewGuid().ToString("D")
            };
            marcar(compra);
            resultado.Add(compra);
        }
        return resultado;
    }

    private static IEnumerable<string[]> Registros(IEnumerable<string> lineas, int maximo = int.MaxValue)
        => lineas.Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => Campos(l, maximo));

    private static string[] Campos(string linea, int maximo = int.MaxValue)
        => linea.Trim().Split(Separador, maximo, StringSplitOptions.TrimEntries);

    private static bool TryNumero(string texto, out int numero)
        => int.TryParse(texto, NumberStyles.None, Cultura, out numero) && numero <= 99;

    private static bool TryMonto(string texto, out decimal monto)
        => decimal.TryParse(texto, NumberStyles.Number, Cultura, out monto);

    private static bool EsRestriccion(string texto)
        => texto.Equals("B", StringComparison.OrdinalIgnoreCase)
            || TryMonto(texto.EndsWith('%') ? texto[..^1] : texto, out _);
}

/// <summary>One setting read from params.txt, saved as a configuration key.</summary>
public sealed record ParametroLegacy(string Clave, string Valor);
