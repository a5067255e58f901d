/*
 * Shows the number grid of the current draw for the country taken from the route, optionally with
 * reventado amounts, and shares it. CargarAsync fetches the rows from the grid service using the
 * country flags and the reventado choice, sums them into the total and checks for a configured
 * invoice logo. The share commands send either a plain-text rendering of Filas or a PNG captured
 * from a view. An exportar route prefix changes only the title.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Media;
using TiemposMaui.Domain;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Lista (grid of totals per number) of the country's current draw, shown by ListasPage and
/// ExportarListaPage, which shares it as text or as an image.
/// </summary>
public sealed partial class ListaViewModel : ViewModelBase
{
    private readonly IListaGrillaService _grilla;
    private readonly ISessionState _sesion;
    private readonly IConfiguracionService _configuracion;

    [ObservableProperty]
    private string _sorteoActual = string.Empty;

    [ObservableProperty]
    private string _totalVenta = string.Empty;

    [ObservableProperty]
    private bool _incluirReventados;

    [ObservableProperty]
    private string _logoFacturaPath = string.Empty;

    [ObservableProperty]
    private bool _tieneLogo;

    public ObservableCollection<AcumuladoNumero> Filas { get; } = new();

    public ListaViewModel(IListaGrillaService grilla, ISessionState sesion, IConfiguracionService configuracion)
    {
        _grilla = grilla;
        _sesion = sesion;
        _configuracion = configuracion;
        Titulo = "Lista";
    }

    [RelayCommand]
    private async Task CargarAsync()
    {
        var pais = PaisTiempos.DesdeRuta(RutaActual);
        // Routes beginning with exportar are titled as an export; any other route is titled as the
        // plain list.
        Titulo = (RutaActual.StartsWith("exportar") ? "Exportar lista " : "Lista ") + PaisTiempos.Nombre(pais);
        var sorteo = PaisTiempos.SorteoActual(_sesion, pais);
        SorteoActual = sorteo?.Nombre ?? string.Empty;

        // The logo path comes from settings and counts only if that file exists on this device.
        LogoFacturaPath = await _configuracion.ObtenerValorAsync("LogoFacturaPath", "").ConfigureAwait(true);
        TieneLogo = !string.IsNullOrEmpty(LogoFacturaPath) && File.Exists(LogoFacturaPath);

        Filas.Clear();
        // Without a current draw, the grid is empty and the total reads 0, and EstaOcupado is not
        // touched.
        if (sorteo is null)
        {
            TotalVenta = "0";
            return;
        }

        EstaOcupado = true;
        try
        {
            // The three country flags are derived from the route's country, and all are false for
            // any other country.
            var filas = await _grilla.ConstruirGrillaAsync(
                sorteo.Nombre, IncluirReventados, pais == "tica", pais == "honduras", pais == "salvador").ConfigureAwait(true);
            foreach (var fila in filas)
                Filas.Add(fila);

            // Each row carries the sum of its three columns, so the rows add up to the list total.
            TotalVenta = filas.Sum(f => f.Monto).ToString("0.##", CultureInfo.InvariantCulture);
        }
        finally
        {
            EstaOcupado = false;
        }
    }

    [RelayCommand]
    private async Task AlternarReventadosAsync()
    {
        // Toggling reloads at once, so the grid and total always match the flag.
        IncluirReventados = !IncluirReventados;
        await CargarAsync().ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task CompartirTextoAsync()
    {
        var texto = new StringBuilder()
            .AppendLine($"Sorteo: {SorteoActual}")
            .AppendLine($"Total: {TotalVenta}");
        foreach (var fila in Filas)
        {
            // Each row writes its first three columns, skipping null cells. With reventados on, a
            // second line carries columns four to six.
            texto.AppendLine(string.Join("   ", new[] { fila.NumMont1, fila.NumMont2, fila.NumMont3 }.Where(t => t is not null)));
            if (IncluirReventados)
                texto.AppendLine(string.Join("   ", new[] { fila.NumMont4, fila.NumMont5, fila.NumMont6 }.Where(t => t is not null)));
        }

        await Share.Default.RequestAsync(new ShareTextRequest
        {
            Title = $"Lista {SorteoActual}",
            Text = texto.ToString()
        }).ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task CompartirImagenAsync(VisualElement? vista)
    {
        // Without a platform view to draw (no renderer) the capture is null.
        var captura = vista is null ? null : await vista.CaptureAsync().ConfigureAwait(true);
        // A missing view or a failed capture ends with an alert, and nothing is shared.
        if (captura is null)
        {
            await PaisTiempos.AlertarAsync("Compartir imagen", "No se pudo capturar la imagen de la lista.", null, "Aceptar").ConfigureAwait(true);
            return;
        }

        // The file name carries the time to the second, so two shares within one second write to
        // the same cache file.
        var archivo = Path.Combine(FileSystem.CacheDirectory, $"lista_{DateTime.Now:yyyyMMddHHmmss}.png");
        // The stream is closed before sharing, so the whole PNG is on disk when the share sheet
        // reads it.
        await using (var destino = File.Create(archivo))
        {
            await captura.CopyToAsync(destino, ScreenshotFormat.Png).ConfigureAwait(true);
        }

        await Share.Default.RequestAsync(new ShareFileRequest
        {
            Title = $"Lista {SorteoActual}",
            File = new ShareFile(archivo)
        }).ConfigureAwait(true);
    }
}
