/*
 * Reads identifying details of the device and the installed app, and hands a downloaded APK to the
 * system installer. Each query reads the application context or build properties on demand. When
 * data is missing or a call fails, it returns an empty string instead of throwing, so callers only
 * handle empty values. InstalarApk only starts an install screen and logs failures.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using AndroidX.Core.Content;
using Microsoft.Extensions.Logging;
using TiemposMaui.Services;
using JavaFile = Java.IO.File;

namespace TiemposMaui.Platforms.Android.Servicios;

public sealed class DispositivoServiceAndroid : IDispositivoService
{
    private readonly ILogger<DispositivoServiceAndroid> _logger;

    public DispositivoServiceAndroid(ILogger<DispositivoServiceAndroid> logger)
    {
        _logger = logger;
    }

    public string ObtenerIdentificador()
    {
        try
        {
            var context = global::Android.App.Application.Context;
            var contentResolver = context.ContentResolver;
            var androidId = Settings.Secure.GetString(contentResolver, Settings.Secure.AndroidId);
            // Trimmed and lowercased so the same ID always compares equal as a string; a null ID
            // becomes empty.
            return androidId?.Trim().ToLowerInvariant() ?? string.Empty;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "No se pudo obtener el identificador del dispositivo.");
            return string.Empty;
        }
    }

    public string ObtenerModelo()
    {
        try
        {
            var manufacturer = global::Android.OS.Build.Manufacturer?.Trim() ?? string.Empty;
            var model = global::Android.OS.Build.Model?.Trim() ?? string.Empty;
            if (string.IsNullOrEmpty(manufacturer))
                return model;

            // Avoids repeating the brand. With manufacturer "Foo", model "foo 9" is returned as
            // is, while model "9" gives "Foo 9".
            if (model.StartsWith(manufacturer, StringComparison.OrdinalIgnoreCase))
                return model;

            return $"{manufacturer} {model}".Trim();
        }
        catch
        {
            return string.Empty;
        }
    }

    public string ObtenerVersionAndroid()
    {
        try
        {
            return global::Android.OS.Build.VERSION.Release ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    public string ObtenerVersionApk()
    {
        try
        {
            var context = global::Android.App.Application.Context;
            var pm = context.PackageManager;
            var info = pm?.GetPackageInfo(context.PackageName, 0);
            var versionName = info?.VersionName ?? string.Empty;
            // LongVersionCode exists from API 28; older versions have only VersionCode.
            var versionCode = info == null ? 0 : OperatingSystem.IsAndroidVersionAtLeast(28) ? info.LongVersionCode : info.VersionCode;
            // Example: name "1.4" and code 12 give "1.4 (12)". With no name only "12" is returned,
            // and with no package info the result is "0".
            return string.IsNullOrEmpty(versionName) ? versionCode.ToString() : $"{versionName} ({versionCode})";
        }
        catch
        {
            return string.Empty;
        }
    }

    public string ObtenerNumeroTelefono()
    {
        try
        {
            var tm = global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.TelephonyService) as TelephonyManager;
            if (tm != null)
                return tm.Line1Number ?? string.Empty;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "No se pudo obtener el número de teléfono.");
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns once the install screen is launched, not when installation finishes, and reports no
    /// outcome. Errors are only logged.
    /// </summary>
    public void InstalarApk(string rutaLocal)
    {
        try
        {
            var context = global::Android.App.Application.Context;
            var file = new JavaFile(rutaLocal);

            if (OperatingSystem.IsAndroidVersionAtLeast(24))
            {
                // En Android 7.0+, se debe usar FileProvider para acceder a archivosfuera de nuestro stack
                var uri = FileProvider.GetUriForFile(context, "com.renlarix.bettix.fileprovider", file);
                
                var intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(uri, "application/vnd.android.package-archive");
                // NewTask is required because the activity is started from the application context
                // rather than from an activity.
                intent.AddFlags(ActivityFlags.NewTask);
                // Lets the installer read the content URI it is given.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                
                context.StartActivity(intent);
            }
            else
            {
                // Before API 24 a plain file URI is passed directly, so no read grant is added.
                var uri = global::Android.Net.Uri.FromFile(file);
                var intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(uri, "application/vnd.android.package-archive");
                intent.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(intent);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error al lanzar la instalación del APK desde la ruta {Ruta}", rutaLocal);
        }
    }
}
