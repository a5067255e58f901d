#nullable enable
// PLACEHOLDER until its screen issue lands (compiles only).
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Domain;
using TiemposMaui.Services;

namespace TiemposMaui.ViewModels
{
    public partial class ResumenDiarioViewModel : ViewModelBase
    {
        public ResumenDiarioViewModel(ICompraRepository compras, ISorteoRepository sorteos, IConfiguracionService configuracion,
            IResultadoLotoService resultados, IResumenOnlineService resumenOnline) { }

        [ObservableProperty] private string _tituloReporte = string.Empty;
        [ObservableProperty] private bool _agruparPorSorteo;
        [ObservableProperty] private DateTime _fechaSeleccionada = DateTime.Today;
        [ObservableProperty] private int _ticketsValidos;
        [ObservableProperty] private int _ticketsAnulados;
        [ObservableProperty] private string _totalVentaBruta = string.Empty;
        [ObservableProperty] private string _totalVendido = string.Empty;
        [ObservableProperty] private string _totalAnulado = string.Empty;
        [ObservableProperty] private string _totalGanancia = string.Empty;
        [ObservableProperty] private bool _gananciaPositiva;

        public ObservableCollection<ResumenDiarioGrupo> Grupos { get; } = new();
        protected Dictionary<ResumenDiarioFila, List<CompraEntity>> ComprasPorFila { get; } = new();
        protected Dictionary<ResumenDiarioFila, SorteoEntity> SorteosPorFila { get; } = new();

        [RelayCommand] private Task CargarAsync() => Task.CompletedTask;      // ResumenPorSorteoViewModel:426,435 CargarCommand.Execute(null)

        protected virtual string? GrupoResumenOnline => null;
        protected virtual string? HorarioResumenOnline => null;
        protected virtual string CrearTituloGrupoOnline(ResumenDiarioFila fila) => string.Empty;
        protected virtual string CrearBanderaGrupoOnline(ResumenDiarioFila fila) => string.Empty;
        protected virtual void ConstruirResumen(IReadOnlyList<CompraEntity> compras, IReadOnlyList<SorteoEntity> sorteos) { }

        protected static int OrdenPais(string pais) => 0;                    // must be static: called from static OrdenPaisSorteo (:358)
        protected static string NombreJuego(CompraEntity compra) => string.Empty;
        protected static decimal ParsearMonto(string monto) => 0m;
        protected static string FormatearMonto(decimal monto) => string.Empty;
    }

    public sealed class ResumenDiarioFila
    {
        public string Pais { get; set; } = string.Empty;
        public string Juego { get; set; } = string.Empty;
        public string Sorteo { get; set; } = string.Empty;
        public string Horario { get; set; } = string.Empty;
        public string CodigoApi { get; set; } = string.Empty;
        public int Tickets { get; set; }
        public int Anulados { get; set; }
        public decimal VentaBruta { get; set; }
        public decimal Venta { get; set; }
        public decimal MontoAnulado { get; set; }
        public string VentaBrutaTexto { get; set; } = string.Empty;
        public string VentaTexto { get; set; } = string.Empty;
        public string GananciaTexto { get; set; } = string.Empty;
    }

    public sealed class ResumenDiarioGrupo
    {
        public string Pais { get; set; } = string.Empty;
        public string Bandera { get; set; } = string.Empty;
        public decimal VentaBruta { get; set; }
        public decimal VentaNeta { get; set; }
        public int Tickets { get; set; }
        public string TotalTexto { get; set; } = string.Empty;
        public string VentaBrutaTexto { get; set; } = string.Empty;
        public string GananciaTexto { get; set; } = string.Empty;
        public bool IsExpanded { get; set; }
        public ObservableCollection<ResumenDiarioFila> Filas { get; } = new();
    }

    // Registered in MauiProgram.cs only (no other reference, no file):
    public partial class RestriccionesViewModel : ViewModelBase { }
    public partial class FondoCuentasViewModel : ViewModelBase { }
    public partial class ParametrosViewModel : ViewModelBase { }
    public partial class BitacoraViewModel : ViewModelBase { }
}
