namespace TiemposMaui.Services;

/// <summary>
/// Extensiones para convertir resultados de integridad en mensajes de usuario.
/// </summary>
public static class IntegrityResultExtensions
{
    /// <summary>
    /// Convierte un <see cref="IntegrityResult"/> en un mensaje legible para UI.
    /// </summary>
    public static string ToUserMessage(this IntegrityResult result)
    {
        // Valid and any unlisted result map to an empty string, so an empty message means nothing
        // to show.
        return result switch
        {
            IntegrityResult.InvalidSignature => "La app instalada no esta firmada con el certificado oficial de EllaVio. Instale la version oficial.",
            IntegrityResult.InvalidPackageName => "El paquete de la app no coincide con la version oficial de EllaVio.",
            IntegrityResult.DebugBuild => "Esta compilacion no es una version oficial de produccion.",
            IntegrityResult.SuspiciousEnvironment => "Se detecto un entorno no permitido para operar EllaVio de forma segura.",
            IntegrityResult.ValidationError => "No se pudo validar la integridad de la app.",
            _ => string.Empty,
        };
    }
}
