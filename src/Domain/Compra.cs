using TiemposMaui.Services.Dominio;

namespace TiemposMaui.Domain;

/// <summary>
/// Modelo de dominio de una compra (ticket).
/// Es el objeto en memoria que ViewModel/Service/UI consumen.
/// La persistencia la maneja CompraEntity (SQLite).
/// </summary>
public sealed class Compra
{
    public string NumFactura { get; set; } = string.Empty;
    public string Ventas { get; set; } = string.Empty;
    public string Monto { get; set; } = string.Empty;
    public string Sorteo { get; set; } = string.Empty;
    public string Vendedor { get; set; } = string.Empty;
    public string Fecha { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public string TextRev { get; set; } = string.Empty;
    public string FechaReal { get; set; } = string.Empty;
    public decimal Premio { get; set; }
    public string Imprime { get; set; } = string.Empty;
    public string FechaAnula { get; set; } = string.Empty;
    public string VentaReventada { get; set; } = string.Empty;
    public string MontoReventado { get; set; } = string.Empty;
    public string Cliente { get; set; } = string.Empty;
    public bool EsParley { get; set; }
    public bool EsJuegaFecha { get; set; }
    public bool EsTica { get; set; }
    public bool EsHonduras { get; set; }
    public bool EsSalvador { get; set; }

    // UUID estable por ticket (ver CompraEntity.Uuid).
    // Viaja con la compra a través de Dominio ↔ Entidad sin recalcular.
    public string Uuid { get; set; } = string.Empty;

    /// <summary>
    /// Compañero de <see cref="Ventas"/> (cola raw) — parsea las partes "Durazno-500"
    /// y las expone como lista tipada. Útil para construir la lista de impresión
    /// de números de un ticket anulado.
    /// </summary>
    public System.Collections.Generic.List<VentaDetalle> ApuestasDetalle
    {
        get
        {
            // A fresh list is built on every read, so changes to it are not kept.
            var r = new System.Collections.Generic.List<VentaDetalle>();
            if (string.IsNullOrWhiteSpace(Ventas)) return r;
            try
            {
                // Any parse error drops the whole result, including parts already added, leaving
                // an empty list.
                foreach (var v in VentaService.ParsearVentasRaw(Ventas))
                    r.Add(new VentaDetalle { Numero = v.Numero, Monto = v.Monto });
            }
            catch { /* ignoramos */ }
            return r;
        }
    }
}
