/*
 * Edits the per-number limits. CargarAsync loads every restriction row. GuardarAsync normalises
 * each row's text in place: "BLOQUEADO" becomes "B", and any zero amount becomes "0". It rejects
 * text that is not empty, "B", a non-negative amount or a non-negative amount followed by "%".
 * Only rows that still have a value are saved.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Límite de cada número 00-99: un monto (5000), un porcentaje de la lista (10%) o B / 0 para
/// bloquearlo; vacío es sin límite.
/// </summary>
public sealed partial class RestriccionesViewModel : ViewModelBase
{
    private readonly IRestriccionRepository _restricciones;

    [ObservableProperty] private string _mensaje = string.Empty;

    public ObservableCollection<RestriccionEntity> Restricciones { get; } = [];

    public RestriccionesViewModel(IRestriccionRepository restricciones)
    {
        _restricciones = restricciones;
        Titulo = "Restricciones";
    }

    [RelayCommand]
    private async Task CargarAsync()
    {
        var todas = await _restricciones.ObtenerTodasAsync().ConfigureAwait(true);
        Restricciones.Clear();
        foreach (var r in todas) Restricciones.Add(r);
        Mensaje = string.Empty;
    }

    [RelayCommand]
    private async Task GuardarAsync()
    {
        foreach (var r in Restricciones)
        {
            // Null counts as empty. Text is trimmed and upper-cased, so "b" becomes "B".
            var valor = (r.MontoTexto ?? string.Empty).Trim().ToUpperInvariant();
            // The sale checks compare the block texts exactly: "B" and "0" are stored as such.
            if (valor == "BLOQUEADO") valor = "B";
            else if (decimal.TryParse(valor, NumberStyles.Number, CultureInfo.InvariantCulture, out var monto) && monto == 0) valor = "0";
            // A trailing "%" is removed before the check, so "10%" passes as 10. "-5" and "abc"
            // are rejected.
            if (valor is not ("" or "B") && !EsMonto(valor.TrimEnd('%')))
            {
                // Saving stops at the first invalid row. Rows before it have already been
                // normalised in memory, but nothing is written.
                Mensaje = $"Valor inválido en el número {r.NumberText}: {r.MontoTexto}";
                return;
            }
            r.MontoTexto = valor;
        }

        EstaOcupado = true;
        try
        {
            // Empty rows, meaning no limit, are left out of the list passed to GuardarTodasAsync.
            await _restricciones.GuardarTodasAsync(Restricciones.Where(r => r.MontoTexto != "").ToList()).ConfigureAwait(true);
            Mensaje = "Restricciones guardadas.";
        }
        catch (Exception ex)
        {
            Mensaje = $"No se pudieron guardar las restricciones: {ex.Message}";
        }
        finally
        {
            EstaOcupado = false;
        }
    }

    /// <summary>
    /// Parsed with the invariant culture, so the decimal separator is "."; zero counts as valid.
    /// </summary>
    private static bool EsMonto(string texto) =>
        decimal.TryParse(texto, NumberStyles.Number, CultureInfo.InvariantCulture, out var monto) && monto >= 0;
}
