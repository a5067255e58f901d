/*
 * Stores and reads the amount sold on each number 00-99 of a draw, kept apart by list kind (normal
 * or reventado) and by country flags. Reads always rebuild a full list in number order and add up
 * duplicate rows. Saves copy the given amounts into fresh rows stamped with the draw, kind and
 * country, optionally deleting old rows first, all inside one transaction.
 */
using TiemposMaui.Data.Entities;

namespace TiemposMaui.Data.Repositories;

public interface IAcumuladoRepository
{
    /// <summary>The 100 numbers 00-99 of a draw's list in order, 0 where nothing is stored.</summary>
    Task<List<AcumuladoNumeroEntity>> ObtenerListaAsync(string sorteo, bool reventados, bool esTica = false, bool esHonduras = false, bool esSalvador = false);

    /// <summary>
    /// Replaces the stored list of the draw. By default only the rows of this list (kind and country) are
    /// deleted first; borrarTambienLista/borrarTambienReventados widen that to both kinds of the country.
    /// With borrarTodoSorteo false nothing is deleted and the rows are added.
    /// </summary>
    Task GuardarListaAsync(string sorteo, bool esReventado, IEnumerable<AcumuladoNumeroEntity> lista,
        bool esTica = false, bool esHonduras = false, bool esSalvador = false,
        bool borrarTodoSorteo = true, bool borrarTambienLista = false, bool borrarTambienReventados = false);
}

public sealed class AcumuladoRepository : IAcumuladoRepository
{
    /// <summary>
    /// The size of every list returned, one entry per number from 0 to 99.
    /// </summary>
    private const int CantidadNumeros = 100;

    private readonly ITiemposDatabase _database;

    public AcumuladoRepository(ITiemposDatabase database)
    {
        _database = database;
    }

    public async Task<List<AcumuladoNumeroEntity>> ObtenerListaAsync(string sorteo, bool reventados, bool esTica = false, bool esHonduras = false, bool esSalvador = false)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        // The flags must match exactly. A Tica request reads only Tica rows, and the default
        // all-false call reads only rows with no country flag.
        var filas = await conexion.Table<AcumuladoNumeroEntity>()
            .Where(a => a.Sorteo == sorteo && a.EsReventado == reventados
                && a.EsTica == esTica && a.EsHonduras == esHonduras && a.EsSalvador == esSalvador)
            .ToListAsync()
            .ConfigureAwait(false);

        // Rows for the same number are added up: rows of 50 and 25 for number 7 give 7 a Monto of
        // 75. Numbers outside 0-99 are summed here but never copied out below.
        var montos = filas.GroupBy(f => f.Numero).ToDictionary(g => g.Key, g => g.Sum(f => f.Monto));
        var lista = new List<AcumuladoNumeroEntity>(CantidadNumeros);
        for (var i = 0; i < CantidadNumeros; i++)
        {
            // These are new objects with Id 0, not the stored rows, so changing them writes
            // nothing back.
            lista.Add(new AcumuladoNumeroEntity
            {
                Sorteo = sorteo,
                Numero = i,
                Monto = montos.TryGetValue(i, out var monto) ? monto : 0m,
                EsReventado = reventados,
                EsTica = esTica,
                EsHonduras = esHonduras,
                EsSalvador = esSalvador
            });
        }
        return lista;
    }

    public async Task GuardarListaAsync(string sorteo, bool esReventado, IEnumerable<AcumuladoNumeroEntity> lista,
        bool esTica = false, bool esHonduras = false, bool esSalvador = false,
        bool borrarTodoSorteo = true, bool borrarTambienLista = false, bool borrarTambienReventados = false)
    {
        // Sorteo, the kind and the country flags come from the arguments, not from the items. Only
        // Numero and Monto are copied, and Id stays 0 so the table assigns one. The list is built
        // before the transaction starts.
        var filas = lista.Select(f => new AcumuladoNumeroEntity
        {
            Sorteo = sorteo,
            Numero = f.Numero,
            Monto = f.Monto,
            EsReventado = esReventado,
            EsTica = esTica,
            EsHonduras = esHonduras,
            EsSalvador = esSalvador
        }).ToList();

        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        await conexion.RunInTransactionAsync(tran =>
        {
            if (borrarTodoSorteo)
            {
                const string sql = "DELETE FROM AcumuladosNumero WHERE Sorteo = ? AND EsReventado = ? AND EsTica = ? AND EsHonduras = ? AND EsSalvador = ?";
                // sqlite-net stores booleans as integers, so the flags are passed as 1 or 0.
                tran.Execute(sql, sorteo, esReventado ? 1 : 0, esTica ? 1 : 0, esHonduras ? 1 : 0, esSalvador ? 1 : 0);
                // Each widening flag works only from the other side: borrarTambienLista acts only
                // when saving reventados, and borrarTambienReventados only when saving the normal
                // list.
                if (borrarTambienLista && esReventado)
                    tran.Execute(sql, sorteo, 0, esTica ? 1 : 0, esHonduras ? 1 : 0, esSalvador ? 1 : 0);
                if (borrarTambienReventados && !esReventado)
                    tran.Execute(sql, sorteo, 1, esTica ? 1 : 0, esHonduras ? 1 : 0, esSalvador ? 1 : 0);
            }
            // This runs inside the outer transaction, so if the insert fails the deletes above are
            // rolled back too.
            tran.InsertAll(filas, runInTransaction: false);
        }).ConfigureAwait(false);
    }
}
