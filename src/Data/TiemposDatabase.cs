/*
 * Lazily opens the app's single SQLite file in the app data folder and prepares its schema once.
 * Callers get the shared connection from ObtenerConexionAsync, and CrearTablasAsync only forces
 * that same setup. The first successful call creates the connection inside a one-slot semaphore,
 * then creates the entity tables and adds any missing columns to Restricciones. Later calls reuse
 * the same connection.
 */
using TiemposMaui.Data.Entities;
using Microsoft.Maui.Storage;
using SQLite;

namespace TiemposMaui.Data;

/// <summary>
/// Adaptador SQLite para MAUI.
/// </summary>
public sealed class TiemposDatabase : ITiemposDatabase
{
    private const string NombreArchivoBd = "tiempos.db3";

    /// <summary>
    /// One-slot semaphore so only one caller at a time creates the connection and runs the schema
    /// setup.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private SQLiteAsyncConnection? _conexion;
    /// <summary>
    /// Set only after table setup finishes; if setup throws, this stays false and the next call
    /// retries setup on the same connection.
    /// </summary>
    private bool _tablasCreadas;

    public async Task<SQLiteAsyncConnection> ObtenerConexionAsync()
    {
        // Fast path: once the tables exist, the cached connection is returned without waiting on
        // the gate.
        if (_conexion is not null && _tablasCreadas)
        {
            return _conexion;
        }

        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            var rutaBaseDatos = Path.Combine(FileSystem.AppDataDirectory, NombreArchivoBd);

            // Abrimos siempre con SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache.
            _conexion ??= new SQLiteAsyncConnection(
                rutaBaseDatos,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache,
                storeDateTimeAsTicks: true);

            // Checked again inside the gate because another caller may have finished setup while
            // this one waited.
            if (!_tablasCreadas)
            {
                await CrearTablasInternoAsync(_conexion).ConfigureAwait(false);
                _tablasCreadas = true;
            }
        }
        finally
        {
            _gate.Release();
        }

        return _conexion;
    }

    public async Task CrearTablasAsync()
    {
        await ObtenerConexionAsync().ConfigureAwait(false);
    }

    private static async Task CrearTablasInternoAsync(SQLiteAsyncConnection conexion)
    {
        await conexion.CreateTablesAsync(
            CreateFlags.None,
            typeof(SorteoEntity),
            typeof(CompraEntity),
            typeof(AcumuladoNumeroEntity),
            typeof(RestriccionEntity),
            typeof(GanadorEntity),
            typeof(ConfiguracionEntity),
            typeof(MovimientoFondoEntity)).ConfigureAwait(false);

        await AsegurarColumnasRestriccionesAsync(conexion).ConfigureAwait(false);
    }

    private static async Task AsegurarColumnasRestriccionesAsync(SQLiteAsyncConnection conexion)
    {
        var columnas = await conexion.QueryAsync<SqliteColumnInfo>(
            "PRAGMA table_info(Restricciones)").ConfigureAwait(false);

        async Task AsegurarColumnaAsync(string nombre, string definicion)
        {
            // Existing columns are skipped because ALTER TABLE ADD COLUMN fails on a duplicate
            // name; the name match is exact and case-sensitive.
            if (columnas.Any(c => c.name == nombre))
            {
                return;
            }

            await conexion.ExecuteAsync(
                $"ALTER TABLE Restricciones ADD COLUMN {nombre} {definicion}").ConfigureAwait(false);
        }

        await AsegurarColumnaAsync("NumberText", "TEXT NOT NULL DEFAULT ''").ConfigureAwait(false);
        await AsegurarColumnaAsync("Country", "TEXT NOT NULL DEFAULT ''").ConfigureAwait(false);
        await AsegurarColumnaAsync("Game", "TEXT NOT NULL DEFAULT ''").ConfigureAwait(false);
        await AsegurarColumnaAsync("Draw", "TEXT NOT NULL DEFAULT ''").ConfigureAwait(false);
        await AsegurarColumnaAsync("Schedule", "TEXT NOT NULL DEFAULT ''").ConfigureAwait(false);
        await AsegurarColumnaAsync("IsActive", "INTEGER NOT NULL DEFAULT 1").ConfigureAwait(false);
    }

    private sealed class SqliteColumnInfo
    {
        public string name { get; set; } = string.Empty;
    }
}
