/*
 * Reads and writes ticket rows. Every per-draw read goes through one query that keeps non-annulled
 * tickets whose game and country flags equal the requested ones, ordered by Id, which is insertion
 * order. The Juega Fecha read filters on its own flag only. Inserts and updates go straight to the
 * connection, and batch inserts run in one transaction.
 */
using TiemposMaui.Data.Entities;

namespace TiemposMaui.Data.Repositories;

public interface ICompraRepository
{
    /// <summary>Every ticket, annulled ones included.</summary>
    Task<List<CompraEntity>> ObtenerTodasAsync();
    /// <summary>Valid tiempos tickets of a Nicaragua draw.</summary>
    Task<List<CompraEntity>> ObtenerPorSorteoAsync(string sorteo);
    /// <summary>
    /// Country reads for tiempos tickets: only the named country's flag is set, and Juega 3 and
    /// Juega Fecha are off.
    /// </summary>
    Task<List<CompraEntity>> ObtenerTicaAsync(string sorteo);
    Task<List<CompraEntity>> ObtenerHondurasAsync(string sorteo);
    Task<List<CompraEntity>> ObtenerSalvadorAsync(string sorteo);
    /// <summary>Valid Juega 3 tickets of a draw of the given country.</summary>
    Task<List<CompraEntity>> ObtenerParleyAsync(string sorteo, bool esTica, bool esHonduras, bool esSalvador);
    /// <summary>
    /// Valid Juega Fecha tickets of the draw, with no filter on the country flags or the Juega 3
    /// flag.
    /// </summary>
    Task<List<CompraEntity>> ObtenerJuegaFechaAsync(string sorteo);
    Task AgregarAsync(CompraEntity compra);
    Task AgregarRangoAsync(IEnumerable<CompraEntity> compras);
    Task ActualizarAsync(CompraEntity compra);
}

/// <summary>
/// Tickets (table Compras). The per-draw reads used for prizes and lists return valid tickets only.
/// </summary>
public sealed class CompraRepository : ICompraRepository
{
    private readonly ITiemposDatabase _database;

    public CompraRepository(ITiemposDatabase database)
    {
        _database = database;
    }

    public async Task<List<CompraEntity>> ObtenerTodasAsync()
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        return await conexion.Table<CompraEntity>().OrderBy(c => c.Id).ToListAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// All three country flags false is the Nicaragua case.
    /// </summary>
    public Task<List<CompraEntity>> ObtenerPorSorteoAsync(string sorteo) => ObtenerValidasAsync(sorteo, false, false, false, false, false);

    public Task<List<CompraEntity>> ObtenerTicaAsync(string sorteo) => ObtenerValidasAsync(sorteo, false, false, true, false, false);

    public Task<List<CompraEntity>> ObtenerHondurasAsync(string sorteo) => ObtenerValidasAsync(sorteo, false, false, false, true, false);

    public Task<List<CompraEntity>> ObtenerSalvadorAsync(string sorteo) => ObtenerValidasAsync(sorteo, false, false, false, false, true);

    public Task<List<CompraEntity>> ObtenerParleyAsync(string sorteo, bool esTica, bool esHonduras, bool esSalvador)
        => ObtenerValidasAsync(sorteo, true, false, esTica, esHonduras, esSalvador);

    public async Task<List<CompraEntity>> ObtenerJuegaFechaAsync(string sorteo)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        return await conexion.Table<CompraEntity>()
            .Where(c => c.Sorteo == sorteo && c.EsJuegaFecha && !c.EsAnulada)
            .OrderBy(c => c.Id)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Every flag is compared for equality, so a ticket only matches the exact combination it was
    /// stored with. For example, a Tica Juega 3 ticket is seen only by ObtenerParleyAsync with
    /// esTica true.
    /// </summary>
    private async Task<List<CompraEntity>> ObtenerValidasAsync(string sorteo, bool esParley, bool esJuegaFecha,
        bool esTica, bool esHonduras, bool esSalvador)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        return await conexion.Table<CompraEntity>()
            .Where(c => c.Sorteo == sorteo && !c.EsAnulada
                && c.EsParley == esParley && c.EsJuegaFecha == esJuegaFecha
                && c.EsTica == esTica && c.EsHonduras == esHonduras && c.EsSalvador == esSalvador)
            .OrderBy(c => c.Id)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    public async Task AgregarAsync(CompraEntity compra)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        await conexion.InsertAsync(compra).ConfigureAwait(false);
    }

    public async Task AgregarRangoAsync(IEnumerable<CompraEntity> compras)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        // The batch is materialised first and inserted in one transaction, so either every ticket
        // is stored or none is.
        await conexion.InsertAllAsync(compras.ToList(), runInTransaction: true).ConfigureAwait(false);
    }

    public async Task ActualizarAsync(CompraEntity compra)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        // Writes all columns of the row whose primary key Id matches the given ticket.
        await conexion.UpdateAsync(compra).ConfigureAwait(false);
    }
}
