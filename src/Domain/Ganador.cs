/*
 * A draw's winning ticket: the three winning numbers, the ticket text and its prize, the same as
 * GanadorEntity but without an Id.
 */
namespace TiemposMaui.Domain;

public sealed class Ganador
{
    public string Sorteo { get; set; } = string.Empty;
    public int NumeroPremiado1 { get; set; }
    public int NumeroPremiado2 { get; set; }
    public int NumeroPremiado3 { get; set; }
    public string TextoTicket { get; set; } = string.Empty;
    public decimal Premio { get; set; }
}
