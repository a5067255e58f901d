// Stands in for MAUI Essentials' Launcher and Share: prints what would open or be shared and keeps the last request.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace TiemposMaui.Host;

/// <summary>
/// Nothing is opened or shared: each call only records and prints the request, and CanOpenAsync
/// answers true for any URI, unlike MAUI's Launcher.
/// </summary>
public sealed class Lanzador : ILauncher, IShare
{
    public string? UltimaSolicitud { get; private set; }

    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri) => Registrar($"abrir {uri}");

    public Task<bool> OpenAsync(OpenFileRequest request) => Registrar($"abrir archivo {request.File?.FullPath}");

    public Task<bool> TryOpenAsync(Uri uri) => Registrar($"abrir {uri}");

    public Task RequestAsync(ShareTextRequest request) =>
        Registrar($"compartir texto \"{request.Title}\": {request.Text}{(request.Uri is null ? "" : " " + request.Uri)}");

    public Task RequestAsync(ShareFileRequest request) =>
        Registrar($"compartir archivo \"{request.Title}\": {request.File?.FullPath}");

    public Task RequestAsync(ShareMultipleFilesRequest request) =>
        Registrar($"compartir archivos \"{request.Title}\": {string.Join(", ", request.Files?.Select(f => f.FullPath) ?? [])}");

    private Task<bool> Registrar(string solicitud)
    {
        UltimaSolicitud = solicitud;
        Console.WriteLine($"[{solicitud}]");
        return Task.FromResult(true);
    }
}
