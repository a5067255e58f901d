/*
 * Reads and appends fund account movements. This repository has no update or delete.
 */
using TiemposMaui.Data.Entities;

namespace TiemposMaui.Data.Repositories;

public interface IMovimientoFondoRepository
{
    Task<List<MovimientoFondoEntity>> ObtenerTodosAsync();
    Task AgregarAsync(MovimientoFondoEntity movimiento);
    Task AgregarRangoAsync(IEnumerable<MovimientoFondoEntity> movimientos);
}

public sealed class MovimientoFondoRepository : IMovimientoFondoRepository
{
    private readonly ITiemposDatabase _database;

    public MovimientoFondoRepository(ITiemposDatabase database)
    {
        _database = database;
    }

    public async Task<List<MovimientoFondoEntity>> ObtenerTodosAsync()
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        // Ordered by Id, so movements come back in the order they were inserted.
        return await conexion.Table<MovimientoFondoEntity>().OrderBy(m => m.Id).ToListAsync().ConfigureAwait(false);
    }

    public async Task AgregarAsync(MovimientoFondoEntity movimiento)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        // A single movement is inserted on its own, with no surrounding transaction.
        await conexion.InsertAsync(movimiento).ConfigureAwait(false);
    }

    public async Task AgregarRangoAsync(IEnumerable<MovimientoFondoEntity> movimientos)
    {
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        // The whole batch goes in one transaction, so a failure stores none of it.
        await conexion.InsertAllAsync(movimientos.ToList(), runInTransaction: true).ConfigureAwait(false);
    }
}
