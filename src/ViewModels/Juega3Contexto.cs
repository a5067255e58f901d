/*
 * Turns a route into one of three Juega 3 variants, then maps each variant to its draw filter, its
 * session slot for the selected draw, and its display name. Every switch falls back to Nicaragua,
 * so any value other than Tica or Honduras behaves as Nicaragua.
 */
using TiemposMaui.Domain;
using TiemposMaui.Services;
using TiemposMaui.Data.Entities;

namespace TiemposMaui.ViewModels;

internal static class Juega3Contexto
{
    public static PaisJuega3 DesdeRuta(string ruta)
    {
        // A null route becomes empty and resolves to Nicaragua. "tica" is tested first, so a route
        // containing both words resolves to Tica.
        string valor = (ruta ?? string.Empty).ToLowerInvariant();

        if (valor.Contains("tica", StringComparison.Ordinal))
        {
            return PaisJuega3.Tica;
        }

        return valor.Contains("honduras", StringComparison.Ordinal)
            ? PaisJuega3.Honduras
            : PaisJuega3.Nicaragua;
    }

    /// <summary>
    /// A Nicaragua draw is a Juega 3 draw with both EsTica and EsHonduras false. A draw flagged
    /// both ways matches no variant.
    /// </summary>
    public static bool Coincide(SorteoEntity sorteo, PaisJuega3 pais)
    {
        return sorteo.EsJuega3
            && sorteo.EsTica == (pais == PaisJuega3.Tica)
            && sorteo.EsHonduras == (pais == PaisJuega3.Honduras);
    }

    public static Domain.Sorteo? ObtenerSeleccion(ISessionState sesion, PaisJuega3 pais)
    {
        return pais switch
        {
            PaisJuega3.Tica => sesion.SorteoActualParleyTica,
            PaisJuega3.Honduras => sesion.SorteoActualParleyHonduras,
            _ => sesion.SorteoActualParley
        };
    }

    /// <summary>
    /// This must use the same slot for each variant as ObtenerSeleccion, or a stored selection is
    /// read back from the wrong slot.
    /// </summary>
    public static void EstablecerSeleccion(ISessionState sesion, PaisJuega3 pais, Domain.Sorteo? sorteo)
    {
        if (pais == PaisJuega3.Tica)
        {
            sesion.SorteoActualParleyTica = sorteo;
            return;
        }

        if (pais == PaisJuega3.Honduras)
        {
            sesion.SorteoActualParleyHonduras = sorteo;
            return;
        }

        sesion.SorteoActualParley = sorteo;
    }

    public static string Nombre(PaisJuega3 pais)
    {
        return pais switch
        {
            PaisJuega3.Tica => "Juega 3 Tica",
            PaisJuega3.Honduras => "Juega 3 Honduras",
            _ => "Juega 3 Nicaragua"
        };
    }

    public static bool EsTica(PaisJuega3 pais) => pais == PaisJuega3.Tica;
    public static bool EsHonduras(PaisJuega3 pais) => pais == PaisJuega3.Honduras;
}
