/*
 * Installs one crash logger on three global exception sources before the MAUI app is built, then
 * builds it. Each report goes to logcat and to a text file in the app's external files directory,
 * and is shown as a long toast; errors inside the logger are swallowed.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Content;
using Android.Widget;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using System;
using System.IO;
using System.Threading.Tasks;

namespace TiemposMaui
{
    [Application]
    public class MainApplication : MauiApplication
    {
        public MainApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        protected override MauiApp CreateMauiApp()
        {
            try
            {
                // The handlers are attached before MauiProgram.CreateMauiApp runs, so startup
                // failures are caught too; the cast gives null for non-Exception objects, which
                // the logger ignores.
                AppDomain.CurrentDomain.UnhandledException += (s, e) => RegistrarErrorFatal(e.ExceptionObject as Exception);
                // Catches exceptions raised on the Android side of the managed boundary.
                AndroidEnvironment.UnhandledExceptionRaiser += (s, e) => RegistrarErrorFatal(e.Exception);
                // Faulted tasks that nobody observed arrive here only later, when they are
                // finalized.
                TaskScheduler.UnobservedTaskException += (s, e) => RegistrarErrorFatal(e.Exception);

                return MauiProgram.CreateMauiApp();
            }
            catch (Exception ex)
            {
                RegistrarErrorFatal(ex);
                throw; // Para que el sistema Android maneje el cierre correctamente
            }
        }

        private static void RegistrarErrorFatal(Exception ex)
        {
            if (ex == null) return;
            try
            {
                var log = $"--- CRASH REPORT --- \n" +
                          $"Timestamp: {DateTime.Now}\n" +
                          $"Type: {ex.GetType().FullName}\n" +
                          $"Message: {ex.Message}\n" +
                          $"StackTrace: {ex.StackTrace}\n" +
                          $"InnerException: {ex.InnerException?.Message}\n" +
                          $"InnerStackTrace: {ex.InnerException?.StackTrace}\n";

                Android.Util.Log.Error("BetTixCrash", log);

                // Guardar en un archivo persistente para que el usuario pueda verlo
                var context = Android.App.Application.Context;
                // This can return null when external storage is unavailable; the file is then
                // skipped, but the toast is still tried.
                var extFiles = context.GetExternalFilesDir(null);
                if (extFiles != null)
                {
                    var filePath = Path.Combine(extFiles.AbsolutePath, "bettix_crash.txt");
                    // WriteAllText replaces the file, so only the latest crash is kept.
                    File.WriteAllText(filePath, log);
                }

                // Mostrar un Toast básico si es posible
                Android.Widget.Toast.MakeText(context, "Crash: " + ex.Message + "\nVer bettix_crash.txt", ToastLength.Long)?.Show();
            }
            catch { }
        }
    }
}
