/*
 * Contract for listing draws, finding one by name, adding, updating and deleting draws, and
 * checking whether any draw exists.
 */
using TiemposMaui.Data.Entities;

namespace TiemposMaui.Data.Repositories;

public interface ISorteoRepository
{
    Task<List<SorteoEntity>> ObtenerTodosAsync();
    Task<SorteoEntity?> ObtenerPorNombreAsync(string nombre);
    Task<int> AgregarAsync(SorteoEntity sorteo);
    Task AgregarRangoAsync(IEnumerable<SorteoEntity> sorteos);
    Task<int> ActualizarAsync(SorteoEntity sorteo);
    Task<int> EliminarAsync(int id);
    Task<bool> ExisteAlgunoAsync();
}
