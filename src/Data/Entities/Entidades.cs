/*
 * SQLite rows, mapped by sqlite-net from these properties, for draws, tickets, amounts sold per
 * number, number limits, winners, settings and fund movements. Rows carry the country flags
 * EsTica, EsHonduras and EsSalvador. The repositories filter on an exact match of all three, so a
 * row with all three false is the Nicaragua case.
 */
using SQLite;

namespace TiemposMaui.Data.Entities;

/// <summary>Sorteo (draw) row.</summary>
public class SorteoEntity
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    public string Nombre { get; set; } = string.Empty;
    /// <summary>
    /// Primero is sent as factor_premio when a ticket of this draw is synced.
    /// </summary>
    public int Primero { get; set; }
    public int Segundo { get; set; }
    public int Tercero { get; set; }
    public decimal Comision { get; set; }
    public int Consecutivo { get; set; }
    /// <summary>
    /// The closing time is stored as separate hour and minute columns, not as one time value.
    /// </summary>
    public int HoraCierreHoras { get; set; }
    public int HoraCierreMinutos { get; set; }
    public DateTime? CerradoHasta { get; set; }
    public bool EsJuega3 { get; set; }
    public bool EsJuegaFecha { get; set; }
    public bool EsTica { get; set; }
    public bool EsHonduras { get; set; }
    public bool EsSalvador { get; set; }
    public string CodigoApi { get; set; } = string.Empty;
    /// <summary>
    /// HoraResultado is sent as horario with every synced ticket of this draw.
    /// </summary>
    public string HoraResultado { get; set; } = string.Empty;
}

/// <summary>Ticket row; Ventas holds the raw "monto x numeros;" text.</summary>
[Table("Compras")]
public class CompraEntity
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public string NumFactura { get; set; } = string.Empty;
    public string Ventas { get; set; } = string.Empty;
    public string Monto { get; set; } = string.Empty;
    /// <summary>
    /// Sorteo holds the draw's name. Sync matches it against SorteoEntity.Nombre, together with the
    /// country and game flags.
    /// </summary>
    [Indexed] public string Sorteo { get; set; } = string.Empty;
    public string Vendedor { get; set; } = string.Empty;
    public string FechaSorteo { get; set; } = string.Empty;
    public string FechaReal { get; set; } = string.Empty;
    public string Cliente { get; set; } = string.Empty;
    public string VentaReventada { get; set; } = string.Empty;
    public string MontoReventado { get; set; } = string.Empty;
    /// <summary>
    /// Annulled tickets stay in the table. The per-draw reads skip them, but the full read and sync
    /// still see them.
    /// </summary>
    public bool EsAnulada { get; set; }
    public string FechaAnula { get; set; } = string.Empty;
    public bool EsParley { get; set; }
    public bool EsJuegaFecha { get; set; }
    public bool EsTica { get; set; }
    public bool EsHonduras { get; set; }
    public bool EsSalvador { get; set; }
    /// <summary>
    /// Uuid identifies the ticket to the sync endpoint. Tickets with an empty Uuid are never sent.
    /// </summary>
    public string Uuid { get; set; } = string.Empty;
}

/// <summary>Amount sold on one number of a draw (normal or reventado list).</summary>
[Table("AcumuladosNumero")]
public class AcumuladoNumeroEntity
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public string Sorteo { get; set; } = string.Empty;
    /// <summary>
    /// The list read only copies out values from 0 to 99.
    /// </summary>
    public int Numero { get; set; }
    public decimal Monto { get; set; }
    /// <summary>
    /// EsReventado splits each draw into two separate lists, the normal one and the reventado one.
    /// </summary>
    public bool EsReventado { get; set; }
    public bool EsTica { get; set; }
    public bool EsHonduras { get; set; }
    public bool EsSalvador { get; set; }
}

/// <summary>Limit of one number: an amount, a percentage ("10%") or a block ("B"/"0").</summary>
[Table("Restricciones")]
public class RestriccionEntity
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    public int Numero { get; set; }
    public string NumberText { get; set; } = string.Empty;
    public string? MontoTexto { get; set; }
    public string? Country { get; set; }
    public string? Game { get; set; }
    public string? Draw { get; set; }
    public string? Schedule { get; set; }
    /// <summary>
    /// New restrictions start active unless set otherwise.
    /// </summary>
    public bool IsActive { get; set; } = true;
}

/// <summary>A winning ticket of a draw.</summary>
public class GanadorEntity
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public string Sorteo { get; set; } = string.Empty;
    public int NumeroPremiado1 { get; set; }
    public int NumeroPremiado2 { get; set; }
    public int NumeroPremiado3 { get; set; }
    public string TextoTicket { get; set; } = string.Empty;
    public decimal Premio { get; set; }
}

/// <summary>Key/value setting.</summary>
public class ConfiguracionEntity
{
    /// <summary>
    /// Clave is the primary key, so each setting has one row and saving it replaces that row.
    /// </summary>
    [PrimaryKey] public string Clave { get; set; } = string.Empty;
    public string Valor { get; set; } = string.Empty;
}

/// <summary>A movement of the fund account.</summary>
public class MovimientoFondoEntity
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    public string Texto { get; set; } = string.Empty;
    public string Fecha { get; set; } = string.Empty;
}
