using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;

namespace TiemposMaui.Services;

/// <summary>
/// Alias históricos. La catalogación permanente y sus actualizaciones viven en
/// <see cref="SorteosOficialesService"/>, donde se preservan identidades estables.
/// </summary>
public static class SorteosJuega3Oficiales
{
    /// <summary>
    /// This only forwards the call, so both entry points share the same lock and the same matching
    /// rules.
    /// </summary>
    public static Task AsegurarAsync(ISorteoRepository repositorio) => SorteosOficialesService.AsegurarAsync(repositorio);
}
