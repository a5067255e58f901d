/*
 * Contract for reading all number limits, or only those that apply to a given country, game, draw
 * and schedule, and for saving them.
 */
using TiemposMaui.Data.Entities;

namespace TiemposMaui.Data.Repositories;

public interface IRestriccionRepository
{
    Task<List<RestriccionEntity>> ObtenerTodasAsync();
    Task<List<RestriccionEntity>> ObtenerAplicablesAsync(string country, string game, string draw, string schedule);
    Task GuardarTodasAsync(IEnumerable<RestriccionEntity> restricciones);
    Task AgregarRangoAsync(IEnumerable<RestriccionEntity> restricciones);
}
