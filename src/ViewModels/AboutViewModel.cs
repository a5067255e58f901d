/*
 * Backs the about screen. The constructor fills the version from the device service and the
 * package name from the Android context. Three commands hand off to other components: an update
 * check through the update service, a WhatsApp chat and the configured web site, both opened with
 * the system launcher.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Services;

namespace TiemposMaui.ViewModels;

public sealed partial class AboutViewModel : ViewModelBase
{
    private const string NumeroWhatsApp = "00000000000";

    private readonly IAppUpdateService _appUpdateService;
    private readonly ApiConfiguration _api;

    [ObservableProperty] private string _descripcion = "Venta de tiempos, Juega 3 y Juega Fecha con impresión de tickets.";
    [ObservableProperty] private string _version = string.Empty;
    [ObservableProperty] private string _paquete = string.Empty;
    [ObservableProperty] private string _creditos = "RenlaRix";

    public AboutViewModel(IDispositivoService dispositivo, IAppUpdateService appUpdateService, ApiConfiguration api)
    {
        _appUpdateService = appUpdateService;
        _api = api;
        Titulo = "Acerca de BetTix";
        Version = dispositivo.ObtenerVersionApk();
        // This is an Android-only call, and a null package name is shown as empty text.
        Paquete = Android.App.Application.Context.PackageName ?? string.Empty;
    }

    [RelayCommand]
    private Task BuscarActualizacionAsync() => _appUpdateService.CheckForUpdatesAsync(true);

    [RelayCommand]
    private Task AbrirWhatsAppAsync() => Launcher.Default.OpenAsync(new Uri($"https://wa.me/{NumeroWhatsApp}"));

    [RelayCommand]
    private Task AbrirSitioAsync() => Launcher.Default.OpenAsync(new Uri(_api.WebBaseUrl));
}
