using TiemposMaui.Data.Entities;
using TiemposMaui.Domain;

namespace TiemposMaui.Mappers;

/// <summary>
/// Métodos de extensión para mapear entidades persistentes (SQLite) a objetos
/// del modelo de dominio y viceversa.
/// </summary>
public static class MapeadoresDominio
{
    /// <summary>
    /// La entidad usa un Id entero; el dominio lo expone como texto.
    /// </summary>
    public static Sorteo ToDominio(this SorteoEntity entidad)
    {
        ArgumentNullException.ThrowIfNull(entidad);
        // The closing time is rebuilt from separate hour and minute columns with seconds set to
        // zero, e.g. 20 and 30 give 20:30:00; the TimeSpan constructor normalizes rather than
        // rejects out-of-range parts, so 25 hours becomes one day and one hour.
        return new Sorteo
        {
            Id = entidad.Id.ToString(),
            Nombre = entidad.Nombre,
            Primero = entidad.Primero,
            Segundo = entidad.Segundo,
            Tercero = entidad.Tercero,
            Comision = entidad.Comision,
            Consecutivo = entidad.Consecutivo,
            HoraCierre = new TimeSpan(entidad.HoraCierreHoras, entidad.HoraCierreMinutos, 0),
            CerradoHasta = entidad.CerradoHasta,
            EsJuega3 = entidad.EsJuega3,
            EsJuegaFecha = entidad.EsJuegaFecha,
            EsTica = entidad.EsTica,
            EsHonduras = entidad.EsHonduras,
            EsSalvador = entidad.EsSalvador,
            CodigoApi = entidad.CodigoApi,
            HoraResultado = entidad.HoraResultado
        };
    }

    /// <summary>
    /// Un Id de dominio no numérico se guarda como 0.
    /// </summary>
    public static SorteoEntity ToEntity(this Sorteo dominio)
    {
        ArgumentNullException.ThrowIfNull(dominio);
        // A numeric text Id parses back to its integer, e.g. "12" gives 12, while "" or "abc"
        // gives 0. Only the Hours and Minutes components of HoraCierre are kept, so seconds and
        // any day part are dropped: a TimeSpan of 1.02:15:40 stores 2 and 15.
        return new SorteoEntity
        {
            Id = int.TryParse(dominio.Id, out var id) ? id : 0,
            Nombre = dominio.Nombre,
            Primero = dominio.Primero,
            Segundo = dominio.Segundo,
            Tercero = dominio.Tercero,
            Comision = dominio.Comision,
            Consecutivo = dominio.Consecutivo,
            HoraCierreHoras = dominio.HoraCierre.Hours,
            HoraCierreMinutos = dominio.HoraCierre.Minutes,
            CerradoHasta = dominio.CerradoHasta,
            EsJuega3 = dominio.EsJuega3,
            EsJuegaFecha = dominio.EsJuegaFecha,
            EsTica = dominio.EsTica,
            EsHonduras = dominio.EsHonduras,
            EsSalvador = dominio.EsSalvador,
            CodigoApi = dominio.CodigoApi,
            HoraResultado = dominio.HoraResultado
        };
    }

    /// <summary>
    /// FechaSorteo lands in Fecha. Text, TextRev, Premio and Imprime are not set and keep their
    /// defaults (empty strings and 0). EsAnulada is not carried, so a compra read this way shows
    /// annulment only through FechaAnula. ApuestasDetalle is recomputed from Ventas on each access.
    /// </summary>
    public static Compra ToDominio(this CompraEntity entidad)
    {
        ArgumentNullException.ThrowIfNull(entidad);
        return new Compra
        {
            NumFactura = entidad.NumFactura,
            Ventas = entidad.Ventas,
            Monto = entidad.Monto,
            Sorteo = entidad.Sorteo,
            Vendedor = entidad.Vendedor,
            Fecha = entidad.FechaSorteo,
            FechaReal = entidad.FechaReal,
            Cliente = entidad.Cliente,
            VentaReventada = entidad.VentaReventada,
            MontoReventado = entidad.MontoReventado,
            FechaAnula = entidad.FechaAnula,
            EsParley = entidad.EsParley,
            EsJuegaFecha = entidad.EsJuegaFecha,
            EsTica = entidad.EsTica,
            EsHonduras = entidad.EsHonduras,
            EsSalvador = entidad.EsSalvador,
            Uuid = entidad.Uuid
        };
    }

    /// <summary>
    /// Los indicadores recibidos se combinan con los que ya trae la compra;
    /// una compra con fecha de anulación queda marcada como anulada.
    /// </summary>
    public static CompraEntity ToEntity(this Compra dominio, bool esAnulada = false, bool esParley = false,
        bool esJuegaFecha = false, bool esTica = false, bool esHonduras = false, bool esSalvador = false)
    {
        ArgumentNullException.ThrowIfNull(dominio);
        // Because each flag is an OR, the arguments can only add marks, never clear one already
        // set on the compra: EsTica true with esTica false still stores true. EsAnulada comes out
        // false only when esAnulada is false and FechaAnula is null or empty. Fecha is written to
        // FechaSorteo, mirroring the read side.
        return new CompraEntity
        {
            NumFactura = dominio.NumFactura,
            Ventas = dominio.Ventas,
            Monto = dominio.Monto,
            Sorteo = dominio.Sorteo,
            Vendedor = dominio.Vendedor,
            FechaSorteo = dominio.Fecha,
            FechaReal = dominio.FechaReal,
            Cliente = dominio.Cliente,
            VentaReventada = dominio.VentaReventada,
            MontoReventado = dominio.MontoReventado,
            EsAnulada = esAnulada || !string.IsNullOrEmpty(dominio.FechaAnula),
            FechaAnula = dominio.FechaAnula,
            EsParley = esParley || dominio.EsParley,
            EsJuegaFecha = esJuegaFecha || dominio.EsJuegaFecha,
            EsTica = esTica || dominio.EsTica,
            EsHonduras = esHonduras || dominio.EsHonduras,
            EsSalvador = esSalvador || dominio.EsSalvador,
            Uuid = dominio.Uuid
        };
    }

    /// <summary>
    /// Only NumMont1 is filled, as "Numero --&gt; Monto", e.g. 7 and 1500 give "7 --&gt; 1500",
    /// with the decimal formatted in the current culture. NumMont2 to NumMont6 and Color stay null,
    /// and the entity's Sorteo and EsReventado are not carried over.
    /// </summary>
    public static AcumuladoNumero ToDominio(this AcumuladoNumeroEntity entidad)
    {
        ArgumentNullException.ThrowIfNull(entidad);
        return new AcumuladoNumero
        {
            Numero = entidad.Numero,
            Monto = entidad.Monto,
            NumMont1 = $"{entidad.Numero} --> {entidad.Monto}"
        };
    }

    /// <summary>
    /// The domain object holds no sorteo or reventado mark, so the caller supplies both; the
    /// NumMont texts and Color are not stored.
    /// </summary>
    public static AcumuladoNumeroEntity ToEntity(this AcumuladoNumero dominio, string sorteo, bool esReventado)
    {
        ArgumentNullException.ThrowIfNull(dominio);
        return new AcumuladoNumeroEntity
        {
            Sorteo = sorteo,
            Numero = dominio.Numero,
            Monto = dominio.Monto,
            EsReventado = esReventado
        };
    }

    /// <summary>
    /// A null or empty MontoTexto reads as "0" in Monto, while NumMont interpolates the raw text.
    /// For example, Numero 5 with "200" gives Monto "200" and NumMont "5 --&gt; 200"; with null
    /// text, NumMont ends right after the arrow.
    /// </summary>
    public static Restriccion ToDominio(this RestriccionEntity entidad)
    {
        ArgumentNullException.ThrowIfNull(entidad);
        return new Restriccion
        {
            Numero = entidad.Numero,
            Monto = string.IsNullOrEmpty(entidad.MontoTexto) ? "0" : entidad.MontoTexto,
            NumMont = $"{entidad.Numero} --> {entidad.MontoTexto}"
        };
    }

    /// <summary>
    /// Applies the same "0" default as the read side, so an empty Monto round-trips as "0"; NumMont
    /// is not stored.
    /// </summary>
    public static RestriccionEntity ToEntity(this Restriccion dominio)
    {
        ArgumentNullException.ThrowIfNull(dominio);
        return new RestriccionEntity
        {
            Numero = dominio.Numero,
            MontoTexto = string.IsNullOrEmpty(dominio.Monto) ? "0" : dominio.Monto
        };
    }

    /// <summary>
    /// Copies the six shown properties one to one; the write side below copies the same six back.
    /// </summary>
    public static Ganador ToDominio(this GanadorEntity entidad)
    {
        ArgumentNullException.ThrowIfNull(entidad);
        return new Ganador
        {
            Sorteo = entidad.Sorteo,
            NumeroPremiado1 = entidad.NumeroPremiado1,
            NumeroPremiado2 = entidad.NumeroPremiado2,
            NumeroPremiado3 = entidad.NumeroPremiado3,
            TextoTicket = entidad.TextoTicket,
            Premio = entidad.Premio
        };
    }

    public static GanadorEntity ToEntity(this Ganador dominio)
    {
        ArgumentNullException.ThrowIfNull(dominio);
        return new GanadorEntity
        {
            Sorteo = dominio.Sorteo,
            NumeroPremiado1 = dominio.NumeroPremiado1,
            NumeroPremiado2 = dominio.NumeroPremiado2,
            NumeroPremiado3 = dominio.NumeroPremiado3,
            TextoTicket = dominio.TextoTicket,
            Premio = dominio.Premio
        };
    }

    /// <summary>
    /// Only Texto and Fecha are mapped, in both directions.
    /// </summary>
    public static MovimientoFondo ToDominio(this MovimientoFondoEntity entidad)
    {
        ArgumentNullException.ThrowIfNull(entidad);
        return new MovimientoFondo
        {
            Texto = entidad.Texto,
            Fecha = entidad.Fecha
        };
    }

    public static MovimientoFondoEntity ToEntity(this MovimientoFondo dominio)
    {
        ArgumentNullException.ThrowIfNull(dominio);
        return new MovimientoFondoEntity
        {
            Texto = dominio.Texto,
            Fecha = dominio.Fecha
        };
    }
}
