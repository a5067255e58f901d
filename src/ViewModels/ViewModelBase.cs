using CommunityToolkit.Mvvm.ComponentModel;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Base of every view model: the screen title, the busy flag and the route of the page that shows it
/// (country pages append tica, honduras or salvador).
/// </summary>
public abstract partial class ViewModelBase : ObservableObject
{
    [ObservableProperty] private string _titulo = string.Empty;
    [ObservableProperty] private bool _estaOcupado;

    public string RutaActual { get; set; } = string.Empty;
}
