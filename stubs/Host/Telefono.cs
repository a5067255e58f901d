// Stands in for Android starting the app: the process's Application, then the launcher activity.
using Android.Runtime;

namespace TiemposMaui.Host;

public static class Telefono
{
    /// <summary>
    /// Starts the app over <paramref name="carpetaDatos"/> as Android does (MainApplication.OnCreate, then
    /// MainActivity, whose window runs App.OnStart) and returns its screen; the start goes on in the background.
    /// </summary>
    public static async Task<Pantalla> EncenderAsync(string carpetaDatos)
    {
        AndroidEntorno.CarpetaDatos = carpetaDatos;
        var hilo = EntornoHeadless.Instalar(carpetaDatos);
        Pantalla? pantalla = null;
        await hilo.InvocarAsync(() =>
        {
            var aplicacion = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            aplicacion.OnCreate();
            pantalla = new Pantalla(aplicacion.Application, aplicacion.Services, EntornoHeadless.Alertas);
            AndroidEntorno.IniciarActividad<MainActivity>();
            pantalla.Actual();
        });
        return pantalla!;
    }
}
