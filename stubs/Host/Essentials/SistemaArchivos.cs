// Stands in for MAUI Essentials' FileSystem: the app's folders under the data folder.
using Microsoft.Maui.Storage;

namespace TiemposMaui.Host;

public sealed class SistemaArchivos(string carpetaDatos) : IFileSystem
{
    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(carpetaDatos, "files")).FullName;

    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(carpetaDatos, "cache")).FullName;

    // The app's packaged files are the ones copied beside the program.
    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}
