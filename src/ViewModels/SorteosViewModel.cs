/*
 * Manages the 00-99 draws of one country, taken from RutaActual. The inherited load lists them,
 * and a form adds or edits the user's own draws. Add and Save both validate through LeerFormulario
 * and look the draw up by its trimmed name. On success they clear the form, reload the list and
 * report. An Add whose name matches an editable draw does not insert; it turns Editando on so the
 * same fields can be saved over that draw.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;

namespace TiemposMaui.ViewModels;

/// <summary>
/// Sorteos de tiempos (00-99) del país de la ruta. El formulario agrega un sorteo propio; si el
/// nombre es de un sorteo propio ya existente, pasa a edición y Guardar cambios lo actualiza.
/// Los sorteos oficiales (con CodigoApi) los mantiene el catálogo y no se editan aquí.
/// </summary>
public sealed partial class SorteosViewModel : SorteosListaViewModel
{
    [ObservableProperty]
    private string _nombre = string.Empty;
    [ObservableProperty]
    private string _primero = string.Empty;
    [ObservableProperty]
    private string _segundo = string.Empty;
    [ObservableProperty]
    private string _tercero = string.Empty;
    [ObservableProperty]
    private string _comision = string.Empty;
    [ObservableProperty]
    private bool _editando;

    public SorteosViewModel(ISorteoRepository sorteoRepository) : base(sorteoRepository) { }

    /// <summary>
    /// The country key is resolved from the route on every use; the title, the filter and the flags
    /// of a new draw all depend on it.
    /// </summary>
    private string Pais => PaisTiempos.DesdeRuta(RutaActual);

    protected override string TituloPantalla() => Pais switch
    {
        "tica" => "Sorteos Tica 🇨🇷",
        "honduras" => "Sorteos Honduras 🇭🇳",
        "salvador" => "Sorteos Salvador 🇸🇻",
        _ => "Sorteos"
    };

    /// <summary>
    /// A draw is kept only if it is neither Juega 3 nor Juega Fecha and all three country flags
    /// match the route exactly. For example, "tica" keeps EsTica true with the other two flags
    /// false, and any other route keeps only draws whose three flags are all false.
    /// </summary>
    protected override bool Incluye(SorteoEntity sorteo) =>
        !sorteo.EsJuega3 && !sorteo.EsJuegaFecha
        && sorteo.EsTica == (Pais == "tica")
        && sorteo.EsHonduras == (Pais == "honduras")
        && sorteo.EsSalvador == (Pais == "salvador");

    [RelayCommand]
    private async Task AgregarAsync()
    {
        // On failure LeerFormulario has already set Mensaje, so the command simply stops.
        if (!LeerFormulario(out var primero, out var segundo, out var tercero, out var comision)) return;

        // PremioService y las ventas buscan el sorteo solo por nombre: el nombre no se repite.
        var existente = await SorteoRepository.ObtenerPorNombreAsync(Nombre.Trim()).ConfigureAwait(true);
        // Any existing draw with this name blocks the insert. It counts as editable only if it
        // passes this screen's filter and has no CodigoApi. A same-named draw of another country
        // or from the catalogue is refused.
        if (existente is not null)
        {
            if (Incluye(existente) && string.IsNullOrEmpty(existente.CodigoApi))
            {
                Editando = true;
                Mensaje = $"El sorteo {existente.Nombre} ya existe: guarde los cambios o cancele.";
            }
            else
            {
                Mensaje = "Ya existe un sorteo con ese nombre.";
            }
            return;
        }

        // Consecutivo is one above the highest value across all draws of every country, or 0 when
        // the table is empty; for example, stored values 3 and 7 give 8.
        var todos = await SorteoRepository.ObtenerTodosAsync().ConfigureAwait(true);
        await SorteoRepository.AgregarAsync(new SorteoEntity
        {
            Nombre = Nombre.Trim(),
            Primero = primero,
            Segundo = segundo,
            Tercero = tercero,
            Comision = comision,
            Consecutivo = todos.Count == 0 ? 0 : todos.Max(s => s.Consecutivo) + 1,
            EsTica = Pais == "tica",
            EsHonduras = Pais == "honduras",
            EsSalvador = Pais == "salvador"
        }).ConfigureAwait(true);

        // The name is captured before CancelarEdicion empties Nombre, so the success message can
        // still show it.
        var nombre = Nombre.Trim();
        CancelarEdicion();
        // The reload goes through the generated command so the new draw passes the same filter and
        // the title is refreshed. Mensaje is set afterwards because CancelarEdicion has just
        // cleared it.
        await CargarCommand.ExecuteAsync(null).ConfigureAwait(true);
        Mensaje = $"Sorteo {nombre} agregado.";
    }

    [RelayCommand]
    private async Task GuardarCambiosAsync()
    {
        if (!LeerFormulario(out var primero, out var segundo, out var tercero, out var comision)) return;

        // The draw is looked up again by name instead of being kept from Add, so the same
        // editability checks apply even if Editando was never set. Changing the name field
        // therefore changes which draw is targeted.
        var sorteo = await SorteoRepository.ObtenerPorNombreAsync(Nombre.Trim()).ConfigureAwait(true);
        if (sorteo is null || !Incluye(sorteo) || !string.IsNullOrEmpty(sorteo.CodigoApi))
        {
            Mensaje = "No hay un sorteo editable con ese nombre.";
            return;
        }

        // Only the multipliers and the commission change; the name, Consecutivo and country flags
        // stay as stored.
        sorteo.Primero = primero;
        sorteo.Segundo = segundo;
        sorteo.Tercero = tercero;
        sorteo.Comision = comision;
        await SorteoRepository.ActualizarAsync(sorteo).ConfigureAwait(true);

        CancelarEdicion();
        await CargarCommand.ExecuteAsync(null).ConfigureAwait(true);
        Mensaje = $"Sorteo {sorteo.Nombre} actualizado.";
    }

    [RelayCommand]
    private void CancelarEdicion()
    {
        // The chained assignment empties all five text fields; the method also serves as the reset
        // after a successful add or save.
        Nombre = Primero = Segundo = Tercero = Comision = string.Empty;
        Editando = false;
        Mensaje = string.Empty;
    }

    /// <summary>Nombre y 1er multiplicador obligatorios; 2do, 3ro y comisión vacíos valen 0.</summary>
    private bool LeerFormulario(out int primero, out int segundo, out int tercero, out decimal comision)
    {
        // Defaults are set first because the short-circuit chain may skip a TryParse, and blank
        // optional fields must come out as 0.
        segundo = tercero = 0;
        comision = 0m;
        // Primero must parse as an integer above 0. Segundo and Tercero may be blank or a
        // non-negative integer. Comision may be blank or a number from 0 to 100 inclusive. All are
        // read with the invariant culture. For example, "80", "", "" and "12.5" are valid and give
        // segundo 0.
        var valido = int.TryParse(Primero, NumberStyles.Integer, CultureInfo.InvariantCulture, out primero) && primero > 0
            && (string.IsNullOrWhiteSpace(Segundo) || (int.TryParse(Segundo, NumberStyles.Integer, CultureInfo.InvariantCulture, out segundo) && segundo >= 0))
            && (string.IsNullOrWhiteSpace(Tercero) || (int.TryParse(Tercero, NumberStyles.Integer, CultureInfo.InvariantCulture, out tercero) && tercero >= 0))
            && (string.IsNullOrWhiteSpace(Comision) || (decimal.TryParse(Comision, NumberStyles.Number, CultureInfo.InvariantCulture, out comision) && comision is >= 0m and <= 100m));

        // The name is checked first, so a blank name shows its own message even when the numbers
        // are also wrong; a valid result still needs both checks to pass.
        if (string.IsNullOrWhiteSpace(Nombre))
            Mensaje = "Debe digitar el nombre del sorteo.";
        else if (!valido)
            Mensaje = "Los multiplicadores deben ser enteros (1er mayor que 0) y la comisión de 0 a 100.";
        return valido && !string.IsNullOrWhiteSpace(Nombre);
    }
}
