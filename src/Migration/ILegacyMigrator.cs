namespace TiemposMaui.Migration;

/// <summary>
/// One-time import of the legacy .txt files into SQLite.
/// </summary>
public interface ILegacyMigrator
{
    Task<ResultadoMigracion> MigrarAsync(bool forzar = false);
    Task<bool> YaSeMigroAsync();
}

/// <summary>
/// Log of the migration's warnings and errors.
/// </summary>
public interface IBitacoraMigracion
{
    IReadOnlyList<string> Entradas { get; }
    void Advertir(string mensaje);
    void Error(string mensaje, Exception excepcion);
}
