/*
 * Gives repositories their SQLite async connection and creates the tables.
 */
using SQLite;

namespace TiemposMaui.Data;

public interface ITiemposDatabase
{
    Task<SQLiteAsyncConnection> ObtenerConexionAsync();
    Task CrearTablasAsync();
}
