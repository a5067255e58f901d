/*
 * Carries a server-computed sales summary deserialized with System.Text.Json in three levels: day
 * totals, rows grouped by country, game, draw and schedule, and the winning tickets of each row.
 * Top-level and row totals share their JSON field names.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TiemposMaui.Services;

/// <summary>
/// Resumen online de ventas calculado en el servidor.
/// </summary>
public sealed class ResumenOnlineDto
{
    /// <summary>
    /// System.Text.Json reads DateTime only from ISO 8601 text, so any other date format makes
    /// deserialization fail.
    /// </summary>
    [JsonPropertyName("date")]
    public DateTime Fecha { get; set; }

    [JsonPropertyName("tickets")]
    public int Tickets { get; set; }

    [JsonPropertyName("cancelled_tickets")]
    public int TicketsAnulados { get; set; }

    /// <summary>
    /// Decimal fields are read from JSON numbers; quoted numeric strings are only accepted if the
    /// caller's serializer options allow it.
    /// </summary>
    [JsonPropertyName("gross_sales")]
    public decimal VentaBruta { get; set; }

    [JsonPropertyName("net_sales")]
    public decimal VentaNeta { get; set; }

    [JsonPropertyName("cancelled_amount")]
    public decimal MontoAnulado { get; set; }

    [JsonPropertyName("winning_tickets")]
    public int TicketsGanadores { get; set; }

    [JsonPropertyName("prize_amount")]
    public decimal Premios { get; set; }

    [JsonPropertyName("source")]
    public string Source { get; set; } = string.Empty;

    /// <summary>
    /// Starts empty, so a response without "rows" yields an empty list rather than null; the same
    /// holds for winners on each row.
    /// </summary>
    [JsonPropertyName("rows")]
    public List<ResumenOnlineFilaDto> Filas { get; set; } = new();
}

/// <summary>
/// Fila agrupada por pais, juego, sorteo y horario.
/// </summary>
public sealed class ResumenOnlineFilaDto
{
    [JsonPropertyName("country")]
    public string Pais { get; set; } = string.Empty;

    [JsonPropertyName("game")]
    public string Juego { get; set; } = string.Empty;

    [JsonPropertyName("draw")]
    public string Sorteo { get; set; } = string.Empty;

    [JsonPropertyName("schedule")]
    public string Horario { get; set; } = string.Empty;

    [JsonPropertyName("tickets")]
    public int Tickets { get; set; }

    [JsonPropertyName("cancelled_tickets")]
    public int TicketsAnulados { get; set; }

    [JsonPropertyName("gross_sales")]
    public decimal VentaBruta { get; set; }

    [JsonPropertyName("net_sales")]
    public decimal VentaNeta { get; set; }

    [JsonPropertyName("cancelled_amount")]
    public decimal MontoAnulado { get; set; }

    [JsonPropertyName("has_result")]
    public bool TieneResultado { get; set; }

    /// <summary>
    /// Nullable, as is result_detail, so readers must handle null here independently of
    /// TieneResultado.
    /// </summary>
    [JsonPropertyName("winning_number")]
    public string? NumeroGanador { get; set; }

    [JsonPropertyName("result_detail")]
    public string? DetalleResultado { get; set; }

    [JsonPropertyName("winning_tickets")]
    public int TicketsGanadores { get; set; }

    [JsonPropertyName("prize_amount")]
    public decimal Premios { get; set; }

    [JsonPropertyName("winners")]
    public List<ResumenOnlineGanadorDto> Ganadores { get; set; } = new();
}

/// <summary>
/// Ticket ganador de la fila seleccionada.
/// No incluye vendedor ni celular.
/// </summary>
public sealed class ResumenOnlineGanadorDto
{
    /// <summary>
    /// Cliente may be null, unlike Factura, Numeros and Estado, which default to empty strings when
    /// the fields are absent.
    /// </summary>
    [JsonPropertyName("client_name")]
    public string? Cliente { get; set; }

    [JsonPropertyName("invoice_number")]
    public string Factura { get; set; } = string.Empty;

    [JsonPropertyName("sold_at")]
    public DateTime VendidoEn { get; set; }

    [JsonPropertyName("numbers")]
    public string Numeros { get; set; } = string.Empty;

    [JsonPropertyName("total_amount")]
    public decimal MontoVenta { get; set; }

    [JsonPropertyName("prize_amount")]
    public decimal Premio { get; set; }

    [JsonPropertyName("status")]
    public string Estado { get; set; } = string.Empty;
}
