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
    public partial class MenuViewModel : ViewModelBase { }
    public partial class VenderViewModel : ViewModelBase { }
    public partial class VentasViewModel : ViewModelBase { }
    public partial class ParleyViewModel : ViewModelBase
    {
        [RelayCommand] private Task AparecerAsync() => Task.CompletedTask;    // ParleyPage.xaml.cs:23 (.ExecuteAsync(null))
        [RelayCommand] private void Agregar() { }                             // ParleyPage.xaml.cs:41-42 (CanExecute/Execute), ParleyPage.xaml:37
        public ObservableCollection<Sorteo> Sorteos { get; } = new();         // ParleyPage.xaml:15 (Picker, ItemDisplayBinding Nombre)
        [ObservableProperty] private Sorteo? _sorteoSeleccionado;             // :16
        [ObservableProperty] private string _totalMostrado = string.Empty;    // :18
        [ObservableProperty] private string _numero = string.Empty;           // :30 (Entry, MaxLength 3)
        [ObservableProperty] private string _monto = string.Empty;            // :33
        [ObservableProperty] private string _cliente = string.Empty;          // :36
        public ObservableCollection<VentaParley> Apuestas { get; } = new();   // :44 (DataTemplate dominio:VentaParley)
        [ObservableProperty] private string _mensaje = string.Empty;          // :69
        [RelayCommand] private void Quitar(VentaParley? apuesta) { }          // :59 (RelativeSource BindingContext.QuitarCommand, param VentaParley)
        [RelayCommand] private Task VenderAsync() => Task.CompletedTask;      // :74
        [RelayCommand] private Task ImprimirAsync() => Task.CompletedTask;    // :75
        [RelayCommand] private void Cerrar() { }                              // :76 ("Limpiar")
    }
    public partial class JuegaFechaViewModel : ViewModelBase { }
}
