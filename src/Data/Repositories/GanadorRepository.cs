/*
 * Replaces a draw's stored winners in one transaction: it deletes the draw's old rows, then
 * inserts the new ones.
 */
using TiemposMaui.Data.Entities;

namespace TiemposMaui.Data.Repositories;

public interface IGanadorRepository
{
    /// <summary>Replaces the winners stored for the draw.</summary>
    Task GuardarGanadoresAsync(string sorteo, IEnumerable<GanadorEntity> ganadores);
}

public sealed class GanadorRepository : IGanadorRepository
{
    private readonly ITiemposDatabase _database;

    public GanadorRepository(ITiemposDatabase database)
    {
        _database = database;
    }

    public async Task GuardarGanadoresAsync(string sorteo, IEnumerable<GanadorEntity> ganadores)
    {
        var filas = ganadores.ToList();
        var conexion = await _database.ObtenerConexionAsync().ConfigureAwait(false);
        await conexion.RunInTransactionAsync(tran =>
        {
            // The table carries the class name because the entity has no Table attribute. An empty
            // input leaves the draw with no winners.
            tran.Execute("DELETE FROM GanadorEntity WHERE Sorteo = ?", sorteo);
            foreach (var ganador in filas)
            {
                // The caller's objects are changed here: Id is reset so each one gets a new key,
                // and Sorteo is overwritten with the argument.
                ganador.Id = 0;
                ganador.Sorteo = sorteo;
                tran.Insert(ganador);
            }
        }).ConfigureAwait(false);
    }
}
