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
    public partial class ListaViewModel : ViewModelBase
    {
        [RelayCommand] private Task CargarAsync() => Task.CompletedTask;      // ListasPage.xaml.cs:24, ExportarListaPage.xaml.cs:20 (.ExecuteAsync(null))
        [ObservableProperty] private string _sorteoActual = string.Empty;     // ListasPage.xaml:17, ExportarListaPage.xaml:13,31
        [ObservableProperty] private string _totalVenta = string.Empty;       // ListasPage.xaml:19, ExportarListaPage.xaml:33 (StringFormat only)
        [ObservableProperty] private bool _incluirReventados;                 // ExportarListaPage.xaml:59 (RelativeSource BindingContext.IncluirReventados)
        [ObservableProperty] private string _logoFacturaPath = string.Empty;  // ExportarListaPage.xaml:22 Image.Source (config key "LogoFacturaPath")
        [ObservableProperty] private bool _tieneLogo;                         // ExportarListaPage.xaml:27
        public ObservableCollection<AcumuladoNumero> Filas { get; } = new();  // ListasPage.xaml:29, ExportarListaPage.xaml:46 (DataTemplate dominio:AcumuladoNumero)
        [RelayCommand] private Task AlternarReventadosAsync() => Task.CompletedTask;             // ListasPage.xaml:24
        [RelayCommand] private Task CompartirImagenAsync(VisualElement? vista) => Task.CompletedTask; // ExportarListaPage.xaml:81 (CommandParameter x:Reference ListaContenedor = Border)
        [RelayCommand] private Task CompartirTextoAsync() => Task.CompletedTask;                 // ExportarListaPage.xaml:84
    }
    public partial class CompradoresViewModel : ViewModelBase
    {
        [RelayCommand] private Task CargarAsync() => Task.CompletedTask;      // CompradoresPage.xaml.cs:21
        [ObservableProperty] private string _sorteoActual = string.Empty;     // CompradoresPage.xaml:18
        [ObservableProperty] private string _mensaje = string.Empty;          // CompradoresPage.xaml:110
        public ObservableCollection<Compra> Compras { get; } = new();         // CompradoresPage.xaml:24
        // RelativeSource BindingContext.* with CommandParameter {Binding .} (a Compra): CompradoresPage.xaml:75,81,89,95
        [RelayCommand] private Task EnviarDigitalAsync(Compra? compra) => Task.CompletedTask;
        [RelayCommand] private Task ImprimirAsync(Compra? compra) => Task.CompletedTask;
        [RelayCommand] private Task RepetirFacturaAsync(Compra? compra) => Task.CompletedTask;
        [RelayCommand] private Task AnularAsync(Compra? compra) => Task.CompletedTask;
    }
    public partial class AnuladosViewModel : ViewModelBase
    {
        [RelayCommand] private Task CargarAsync() => Task.CompletedTask;      // AnuladosPage.xaml.cs:24
        [ObservableProperty] private string _sorteoActual = string.Empty;     // AnuladosPage.xaml:12
        public ObservableCollection<Compra> Anulados { get; } = new();        // AnuladosPage.xaml:16
    }
    public partial class ParleyListaViewModel : ViewModelBase { }
    public partial class JuegaFechaListaViewModel : ViewModelBase { }
}
