/*
 * Holds the totals of a prize calculation (list total, reventado total, overall and per-place
 * prizes, commission) plus the winning purchases, all set once at creation.
 */
using TiemposMaui.Domain;

namespace TiemposMaui.Services.Dominio;

public sealed class ResultadoPremio
{
    public double TotalLista { get; init; }
    public double TotalReventado { get; init; }
    public double PremioTotal { get; init; }
    public double PremioPrimero { get; init; }
    public double PremioSegundo { get; init; }
    public double PremioTercero { get; init; }
    public double Comision { get; init; }
    public IReadOnlyList<Compra> Ganadores { get; init; } = new List<Compra>();
}
