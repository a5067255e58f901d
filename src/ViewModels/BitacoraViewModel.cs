using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Migration;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Bitácora de la migración de los archivos .txt: sus advertencias y errores.
/// </summary>
public sealed partial class BitacoraViewModel : ViewModelBase
{
    private readonly IBitacoraMigracion _bitacora;

    public ObservableCollection<string> Entradas { get; } = [];

    public BitacoraViewModel(IBitacoraMigracion bitacora)
    {
        _bitacora = bitacora;
        Titulo = "Bitácora";
    }

    [RelayCommand]
    private void Cargar()
    {
        Entradas.Clear();
        foreach (var entrada in _bitacora.Entradas) Entradas.Add(entrada);
    }
}
