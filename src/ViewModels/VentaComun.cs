using System.Globalization;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Mappers;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Steps shared by the sale screens (tiempos, Juega 3, Juega Fecha): the online guard, the
/// confirmation alert, saving a Juega 3 / Juega Fecha ticket and printing.
/// </summary>
internal static class VentaComun
{
    /// <summary>Null when the sale may go on; otherwise the guard's message.</summary>
    public static async Task<string?> VerificarEnLineaAsync(IOnlineGuardService guard)
    {
        var resultado = await guard.EnsureAuthenticatedOnlineAsync();
        if (resultado.IsServerReady && string.IsNullOrEmpty(resultado.ErrorMessage))
            return null;
        return string.IsNullOrEmpty(resultado.ErrorMessage) ? "Sin conexión. Las ventas están desactivadas." : resultado.ErrorMessage;
    }

    /// <summary>Asks yes/no on the page on screen, through its dispatcher (the main thread).</summary>
    public static Task<bool> ConfirmarAsync(string titulo, string mensaje) => PaisTiempos.AlertarAsync(titulo, mensaje, "Sí", "No");

    public static bool TryMonto(string? texto, out decimal monto) =>
        decimal.TryParse(texto?.Trim(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out monto) && monto > 0;

    /// <summary>
    /// Prints on the configured printer. With forzar false it prints only when printing is on in
    /// the settings. Returns the text to append to the screen message.
    /// </summary>
    public static async Task<string> ImprimirAsync(IConfiguracionService configuracion, IImpresoraService impresora, string ticket, bool forzar = false)
    {
        if (!forzar && !await configuracion.ObtenerImprimeAsync())
            return string.Empty;

        var mac = await configuracion.ObtenerMacImpresoraAsync();
        if (string.IsNullOrWhiteSpace(mac))
            return " No hay impresora configurada.";

        return await impresora.ImprimirAsync(ticket, mac) ? " Ticket impreso." : " No se pudo imprimir el ticket.";
    }

    /// <summary>
    /// Saves a Juega 3 or Juega Fecha ticket. ventas is "monto x jugada;" per bet, the text
    /// PremioService reads back; the invoice counter moves on as VentaService does for tiempos.
    /// </summary>
    public static async Task<Compra> GuardarCompraAsync(
        ICompraRepository compras, ISorteoRepository sorteos, IConfiguracionService configuracion, ISessionState sesion,
        string juego, string sorteo, string cliente, string ventas, decimal total,
        bool esParley, bool esJuegaFecha, bool esTica, bool esHonduras)
    {
        var signo = await configuracion.ObtenerSignoMonedaAsync();
        var factura = await configuracion.ObtenerNumeroFacturaAsync();
        var vendedor = await configuracion.ObtenerVendedorAsync();
        if (string.IsNullOrEmpty(vendedor)) vendedor = sesion.Vendedor;
        var ahora = DateTime.Now;
        var fechaReal = ahora.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        var numFactura = factura.ToString(CultureInfo.InvariantCulture);

        var compra = new Compra
        {
            NumFactura = numFactura,
            Ventas = ventas,
            Monto = signo + total.ToString(CultureInfo.InvariantCulture),
            Sorteo = sorteo,
            Vendedor = vendedor,
            Fecha = ahora.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
            FechaReal = fechaReal,
            Cliente = cliente,
            MontoReventado = "0",
            EsParley = esParley,
            EsJuegaFecha = esJuegaFecha,
            EsTica = esTica,
            EsHonduras = esHonduras,
            Uuid = Guid.NewGuid().ToString("D"),
            Text = await VentaService.GenerarTextoTicketGenericoAsync(
                configuracion, sorteos, numFactura, juego, sorteo, vendedor, cliente, fechaReal, ventas, string.Empty, false, esParley)
        };

        await compras.AgregarAsync(compra.ToEntity());
        await configuracion.EstablecerNumeroFacturaAsync(factura + 1);
        sesion.NumeroFactura = factura + 1;
        return compra;
    }
}
