namespace TiemposMaui.Migration;

/// <summary>Resultado de la migración de datos heredados.</summary>
public readonly record struct ResultadoMigracion(
    bool YaCompletada,
    int ArchivosProcesados,
    int RegistrosInsertados,
    IReadOnlyList<string> Advertencias)
{
}
