using TiemposMaui.Data.Repositories;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;

namespace TiemposMaui.ViewModels;

/// <summary>
/// The sale screen opened after start and login (route vender): the Nicaragua sale of
/// VentasViewModel.
/// </summary>
public sealed class VenderViewModel : VentasViewModel
{
    public VenderViewModel(IVentaService ventaService, ISorteoRepository sorteoRepository, IConfiguracionService configuracion,
        ISessionState sesion, IOnlineGuardService onlineGuard, IImpresoraService impresora, IRepeticionFacturaService repeticion)
        : base(ventaService, sorteoRepository, configuracion, sesion, onlineGuard, impresora, repeticion)
    {
    }
}
