/*
 * Starts the Android activity that hosts the MAUI app. If base startup throws, it writes a crash
 * report to the log, to a file and to a toast, then lets the exception propagate.
 */
using Android.App;
using Android.Content.PM;
using Android.Widget;

namespace TiemposMaui;

/// <summary>
/// The listed configuration changes are handled in place instead of recreating the activity, and
/// SingleTop reuses an instance that is already on top of the stack.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Android.OS.Bundle? savedInstanceState)
    {
        try 
        {
            base.OnCreate(savedInstanceState);
        }
        catch (Exception ex)
        {
            // Errors raised while reporting are swallowed so they cannot replace the original
            // exception, which throw then rethrows with its stack trace intact.
            try
            {
                var report = $"--- CRASH REPORT MAINACTIVITY --- \nTimestamp: {DateTime.Now}\nType: {ex.GetType().FullName}\nMessage: {ex.Message}\nStackTrace: {ex.StackTrace}\nInnerException: {ex.InnerException?.Message}\nInnerStackTrace: {ex.InnerException?.StackTrace}\n";
                Android.Util.Log.Error("BetTixCrash", report);
                var path = this.GetExternalFilesDir(null)?.AbsolutePath;
                if (path != null)
                {
                    System.IO.File.WriteAllText(System.IO.Path.Combine(path, "bettix_crash.txt"), report);
                }
                Toast.MakeText(this, "Crash Activity: " + ex.Message, ToastLength.Long)?.Show();
            }
            catch { }
            throw;
        }
    }
}

public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
{

}
