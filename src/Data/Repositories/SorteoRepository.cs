/*
 * Reads and writes draw rows. Both read methods first run an expiry sweep over draws whose
 * CerradoHasta has passed. The sweep deletes their AcumuladosNumero and Compras rows that match
 * the draw's name and its three country flags, then clears CerradoHasta and saves the draw. A read
 * can therefore delete data as a side effect. The write methods call the connection directly,
 * without the sweep.
 */
using TiemposMaui.Data;
using TiemposMaui.Data.Entities;

namespace TiemposMaui.Data.Repositories;

/// <summary>Implementación del repositorio de sorteos.</summary>
public sealed class SorteoRepository : ISorteoRepository
{
    private readonly ITiemposDatabase _database;

    public SorteoRepository(ITiemposDatabase database)
    {
        _database = database;
    }

    public async Task<List<SorteoEntity>> ObtenerTodosAsync()
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        // The sweep runs first, so the returned rows already show CerradoHasta cleared.
        await VerificarYReiniciarSorteosExpiradosAsync(conexion).ConfigureAwait(false);
        return await conexion.Table<SorteoEntity>()
            .OrderBy(s => s.Consecutivo)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    public async Task<SorteoEntity?> ObtenerPorNombreAsync(string nombre)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        await VerificarYReiniciarSorteosExpiradosAsync(conexion).ConfigureAwait(false);
        return await conexion.Table<SorteoEntity>()
            .Where(s => s.Nombre == nombre)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);
    }

    private async Task VerificarYReiniciarSorteosExpiradosAsync(SQLite.SQLiteAsyncConnection conexion)
    {
        // Local time is compared with the stored CerradoHasta.
        var ahora = DateTime.Now;
        var sorteosExpirados = await conexion.Table<SorteoEntity>()
            .Where(s => s.CerradoHasta != null && ahora >= s.CerradoHasta)
            .ToListAsync()
            .ConfigureAwait(false);

        if (sorteosExpirados.Count == 0)
            return;

        // Each draw is handled in separate statements without a transaction. A failure partway
        // leaves the draws processed before it already cleared.
        foreach (var sorteo in sorteosExpirados)
        {
            await conexion.ExecuteAsync(
                "DELETE FROM AcumuladosNumero WHERE Sorteo = ? AND EsTica = ? AND EsHonduras = ? AND EsSalvador = ?",
                sorteo.Nombre,
                sorteo.EsTica ? 1 : 0,
                sorteo.EsHonduras ? 1 : 0,
                sorteo.EsSalvador ? 1 : 0).ConfigureAwait(false);

            await conexion.ExecuteAsync(
                "DELETE FROM Compras WHERE Sorteo = ? AND EsTica = ? AND EsHonduras = ? AND EsSalvador = ?",
                sorteo.Nombre,
                sorteo.EsTica ? 1 : 0,
                sorteo.EsHonduras ? 1 : 0,
                sorteo.EsSalvador ? 1 : 0).ConfigureAwait(false);

            // Clearing CerradoHasta keeps this draw out of later sweeps until it is closed again.
            sorteo.CerradoHasta = null;
            await conexion.UpdateAsync(sorteo).ConfigureAwait(false);
        }
    }

    public async Task<int> AgregarAsync(SorteoEntity sorteo)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        await conexion.InsertAsync(sorteo).ConfigureAwait(false);
        // Returns the Id held by the entity after the insert.
        return sorteo.Id;
    }

    public async Task AgregarRangoAsync(IEnumerable<SorteoEntity> sorteos)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        await conexion.InsertAllAsync(sorteos.ToList(), runInTransaction: true).ConfigureAwait(false);
    }

    public async Task<int> ActualizarAsync(SorteoEntity sorteo)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        return await conexion.UpdateAsync(sorteo).ConfigureAwait(false);
    }

    public async Task<int> EliminarAsync(int id)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        // Deletes by primary key and returns the affected row count, which is 0 when no row has
        // that id.
        return await conexion.DeleteAsync<SorteoEntity>(id).ConfigureAwait(false);
    }

    public async Task<bool> ExisteAlgunoAsync()
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        var count = await conexion.Table<SorteoEntity>().CountAsync().ConfigureAwait(false);
        return count > 0;
    }
}
