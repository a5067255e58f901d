/*
 * Reads and writes restriction rows through the connection that the injected database object
 * supplies. ObtenerTodasAsync returns only global rows, meaning every scope field is blank, and
 * pads them to one entry per number from 00 to 99. ObtenerAplicablesAsync keeps the active rows
 * whose scopes are blank or equal to the given country, game, draw and schedule. It picks the most
 * specific row for each number key and pads the keys that are missing. GuardarTodasAsync replaces
 * the whole table, while AgregarRangoAsync only appends.
 */
using TiemposMaui.Data;
using TiemposMaui.Data.Entities;

namespace TiemposMaui.Data.Repositories;

/// <summary>Implementación del repositorio de restricciones.</summary>
public sealed class RestriccionRepository : IRestriccionRepository
{
    /// <summary>
    /// Size of the two-digit number range that both read methods pad up to.
    /// </summary>
    private const int CantidadNumeros = 100; // 00 a 99

    private readonly ITiemposDatabase _database;

    public RestriccionRepository(ITiemposDatabase database)
    {
        _database = database;
    }

    public async Task<List<RestriccionEntity>> ObtenerTodasAsync()
    {
        var conn = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        var lista = await conn.Table<RestriccionEntity>()
            .Where(r => (r.Country == null || r.Country == "")
                     && (r.Game == null || r.Game == "")
                     && (r.Draw == null || r.Draw == "")
                     && (r.Schedule == null || r.Schedule == ""))
            .OrderBy(r => r.Numero)
            .ToListAsync()
            .ConfigureAwait(false);

        // With 100 or more global rows, the list is returned as read, without padding.
        if (lista.Count >= CantidadNumeros)
            return lista;

        // Fewer than 100 rows that share a Numero make ToDictionary throw.
        var porNumero = lista.ToDictionary(r => r.Numero);
        var resultado = new List<RestriccionEntity>(CantidadNumeros);
        for (int i = 0; i < CantidadNumeros; i++)
        {
            // A missing number gets an unsaved, active placeholder with an empty amount. For
            // example, stored rows for 5 and 7 yield 100 entries, 98 of which are placeholders.
            resultado.Add(porNumero.TryGetValue(i, out var existente)
                ? existente
                : new RestriccionEntity { Numero = i, NumberText = i.ToString("00"), MontoTexto = "", IsActive = true });
        }
        return resultado;
    }

    public async Task<List<RestriccionEntity>> ObtenerAplicablesAsync(string country, string game, string draw, string schedule)
    {
        var conn = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        // Every row is loaded, and the scope comparison then runs in memory with the trimmed,
        // upper-cased values below.
        var todas = await conn.Table<RestriccionEntity>().ToListAsync().ConfigureAwait(false);

        var normalCountry = Normalize(country);
        var normalGame = Normalize(game);
        var normalDraw = Normalize(draw);
        var normalSchedule = Normalize(schedule);

        // A row whose Country is "CR " and whose other scopes are blank matches country "cr" and
        // scores 1. A row for the same number with both Country and Game set scores 2 and wins. On
        // equal scores, the stable OrderByDescending keeps the first row in read order.
        var aplicables = todas
            .Where(r => r.IsActive
                && Match(r.Country, normalCountry)
                && Match(r.Game, normalGame)
                && Match(r.Draw, normalDraw)
                && Match(r.Schedule, normalSchedule))
            .GroupBy(NumberKey)
            .Select(g => g.OrderByDescending(Specificity).First())
            .ToList();

        // Placeholders are appended after the matched rows, so the result is not ordered by
        // number.
        var definidos = aplicables.Select(NumberKey).ToHashSet();
        for (int i = 0; i < CantidadNumeros; i++)
        {
            var key = i.ToString("00");
            if (!definidos.Contains(key))
                aplicables.Add(new RestriccionEntity { Numero = i, NumberText = key, MontoTexto = "", IsActive = true });
        }

        return aplicables;
    }

    public async Task GuardarTodasAsync(IEnumerable<RestriccionEntity> restricciones)
    {
        var conn = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        // The input is materialized before the transaction, so it is enumerated only once.
        var items = restricciones.ToList();
        await conn.RunInTransactionAsync(tran =>
        {
            // All rows are removed before the inserts. If any insert throws, the transaction rolls
            // back and the old rows remain.
            tran.DeleteAll<RestriccionEntity>();
            foreach (var item in items)
            {
                // Each item's Id is zeroed so it is inserted as a new row rather than under its
                // previous key.
                item.Id = 0;
                tran.Insert(item);
            }
        }).ConfigureAwait(false);
    }

    public async Task AgregarRangoAsync(IEnumerable<RestriccionEntity> restricciones)
    {
        var conn = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        await conn.InsertAllAsync(restricciones.ToList(), runInTransaction: true).ConfigureAwait(false);
    }

    /// <summary>
    /// A blank scope acts as a wildcard. The value passed in must already be normalized.
    /// </summary>
    private static bool Match(string? scope, string value)
    {
        var normalized = Normalize(scope);
        return string.IsNullOrEmpty(normalized) || normalized == value;
    }

    /// <summary>
    /// Counts the non-blank scope fields, giving a score from 0 to 4.
    /// </summary>
    private static int Specificity(RestriccionEntity restriction)
    {
        var score = 0;
        if (!string.IsNullOrWhiteSpace(restriction.Country)) score++;
        if (!string.IsNullOrWhiteSpace(restriction.Game)) score++;
        if (!string.IsNullOrWhiteSpace(restriction.Draw)) score++;
        if (!string.IsNullOrWhiteSpace(restriction.Schedule)) score++;
        return score;
    }

    private static string Normalize(string? value) => (value ?? string.Empty).Trim().ToUpperInvariant();

    private static string NumberKey(RestriccionEntity restriction)
    {
        // NumberText wins over Numero when it is non-blank.
        if (!string.IsNullOrWhiteSpace(restriction.NumberText))
            return NormalizeNumber(restriction.NumberText);

        return restriction.Numero is >= 0 and <= 99 ? restriction.Numero.ToString("00") : restriction.Numero.ToString();
    }

    private static string NormalizeNumber(string value)
    {
        var normalized = value.Trim();
        // "7" gives "07", " 007" keeps its width as "007", and the non-numeric "ab" gives "AB".
        return int.TryParse(normalized, out var number) && normalized.Length > 2
            ? number.ToString(new string('0', normalized.Length))
            : int.TryParse(normalized, out number)
                ? number.ToString("00")
                : normalized.ToUpperInvariant();
    }
}
