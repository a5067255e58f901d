namespace TiemposMaui.Services;

/// <summary>
/// Backend settings shared by every online service. The base URLs default to the production hosts;
/// a run on another machine points them elsewhere.
/// </summary>
public sealed class ApiConfiguration
{
    public static ApiConfiguration Default { get; } = new();

    public string SalesApiBaseUrl { get; set; } = "https://api.sales.example";
    public string WebBaseUrl { get; set; } = "https://web.ventas-app.example";
    public string ResultadosApiBaseUrl { get; set; } = "https://api.resultados.example";
    public int HttpTimeoutSeconds { get; set; } = 30;
    public string AppVersion { get; set; } = "1.0.0";
}
