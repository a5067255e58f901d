/*
 * Declares the sale contract for a draw. A list of sales can be recorded or validated in one call.
 * The work can also be split so that a purchase is prepared first and saved only after
 * confirmation. A three-state sale outcome enum is declared alongside.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TiemposMaui.Domain;

namespace TiemposMaui.Services.Dominio;

public enum EstadoVenta
{
    Exitosa,
    RequiereConfirmacion,
    Rechazada
}

public interface IVentaService
{
    Task<ResultadoVenta> RegistrarVentaAsync(string sorteo, IReadOnlyList<Venta> ventas, string? cliente, bool esReventado, bool confirmadaPorUsuario, bool esTica = false, bool esHonduras = false, bool esSalvador = false);
    Task<ResultadoVenta> ValidarVentaAsync(string sorteo, IReadOnlyList<Venta> ventas, string? cliente, bool esReventado, bool confirmadaPorUsuario, bool esTica = false, bool esHonduras = false, bool esSalvador = false);
    Task<Compra> PrepararCompraAsync(string sorteo, IReadOnlyList<Venta> ventas, string? cliente, bool esReventado, bool esTica = false, bool esHonduras = false, bool esSalvador = false);
    /// <summary>
    /// This takes the Compra produced by PrepararCompraAsync, but the reventados and country flags
    /// must be passed again as separate arguments.
    /// </summary>
    Task<ResultadoVenta> GuardarCompraConfirmadaAsync(Compra compra, bool esReventado, bool esTica = false, bool esHonduras = false, bool esSalvador = false);
}
