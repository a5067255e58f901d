/*
 * Maps lottery draw results read from JSON via System.Text.Json, with the JSON field names fixed
 * by attributes; the response wraps lists of results in a dictionary under "resultados", keyed by
 * string.
 */
using System.Text.Json.Serialization;

namespace TiemposMaui.Services;

/// <summary>
/// Modelo para los resultados de sorteos.
/// </summary>
public sealed class ResultadoLoto
{
    [JsonPropertyName("juego")]
    public string Juego { get; set; } = string.Empty;

    [JsonPropertyName("fecha")]
    public string Fecha { get; set; } = string.Empty;

    [JsonPropertyName("hora")]
    public string Hora { get; set; } = string.Empty;

    [JsonPropertyName("numero_sorteo")]
    public string NumeroSorteo { get; set; } = string.Empty;

    [JsonPropertyName("resultado")]
    public string Resultado { get; set; } = string.Empty;

    /// <summary>
    /// Starts as an empty list, so a response without "digitos" leaves an empty list rather than
    /// null.
    /// </summary>
    [JsonPropertyName("digitos")]
    public List<string> Digitos { get; set; } = new();

    [JsonPropertyName("multi_x")]
    public string? MultiX { get; set; }

    [JsonPropertyName("mas_uno")]
    public string? MasUno { get; set; }

    [JsonPropertyName("dia")]
    public int? Dia { get; set; }

    [JsonPropertyName("mes")]
    public int? Mes { get; set; }
}

internal sealed class RespuestaResultadosLoto
{
    [JsonPropertyName("resultados")]
    public Dictionary<string, List<ResultadoLoto>> Resultados { get; set; } = new();
}
