/*
 * Enumerates three countries for Juega3, numbered from zero in declaration order.
 */
namespace TiemposMaui.ViewModels;

internal enum PaisJuega3
{
    Nicaragua,
    Tica,
    Honduras
}
