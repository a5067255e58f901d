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
    public partial class SorteosViewModel : ViewModelBase
    {
        [RelayCommand] private Task CargarAsync() => Task.CompletedTask;      // SorteosPage.xaml.cs:21
        [ObservableProperty] private string _nombre = string.Empty;           // SorteosPage.xaml:12 (Entry.Text)
        [ObservableProperty] private string _primero = string.Empty;          // :14
        [ObservableProperty] private string _segundo = string.Empty;          // :15
        [ObservableProperty] private string _tercero = string.Empty;          // :16
        [ObservableProperty] private string _comision = string.Empty;         // :17
        [ObservableProperty] private bool _editando;                          // :21 (DataTrigger), :26
        [ObservableProperty] private string _mensaje = string.Empty;          // :32
        public ObservableCollection<Sorteo> Sorteos { get; } = new();         // :33 (DataTemplate dominio:Sorteo)
        [RelayCommand] private Task AgregarAsync() => Task.CompletedTask;             // :19
        [RelayCommand] private Task GuardarCambiosAsync() => Task.CompletedTask;      // :27
        [RelayCommand] private void CancelarEdicion() { }                             // :28
    }
    public partial class SorteosJuega3ViewModel : ViewModelBase { }
    public partial class SorteosJuegaFechaViewModel : ViewModelBase { }
}
