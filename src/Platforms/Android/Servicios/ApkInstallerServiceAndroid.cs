/*
 * Checks whether this app may install packages, opens the system screen that grants that
 * permission, and hands a downloaded APK to the Android package installer. On API 26 and later,
 * install permission is granted per app and read through CanRequestPackageInstalls. On older
 * versions the check always reports true. InstallAsync checks that permission again and turns the
 * file path into a content URI through a FileProvider. It then starts the installer and reports
 * success as soon as the installer opens, not when installation finishes. Failures come back as an
 * (Exito, Error) tuple rather than as exceptions.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using AndroidX.Core.Content;
using Microsoft.Maui.ApplicationModel;
using TiemposMaui.Services;

namespace TiemposMaui.Platforms.Android.Servicios;

public sealed class ApkInstallerServiceAndroid : IApkInstallerService
{
    public Task<bool> CanInstallPackagesAsync()
    {
        Context? context = global::Android.App.Application.Context;

        if (OperatingSystem.IsAndroidVersionAtLeast(26))
        {
            PackageManager? pm = context.PackageManager;

            return Task.FromResult(
                pm?.CanRequestPackageInstalls() == true
            );
        }

        // En Android antiguo, instalar desde otra app suele ser posible
        // salvo restricciones del sistema.
        return Task.FromResult(true);
    }

    public Task OpenInstallPermissionSettingsAsync()
    {
        // The current activity is used when there is one, with the application context as a
        // fallback. NewTask is added so the start also works from a non-activity context.
        Context? context = Platform.CurrentActivity ?? global::Android.App.Application.Context;
        string? packageName = global::Android.App.Application.Context.PackageName;

        Intent? intent = new Intent(Settings.ActionManageUnknownAppSources);
        intent.SetData(global::Android.Net.Uri.Parse($"package:{packageName}"));
        intent.AddFlags(ActivityFlags.NewTask);

        context.StartActivity(intent);

        return Task.CompletedTask;
    }

    public Task<(bool Exito, string? Error)> InstallAsync(string apkPath)
    {
        try
        {
            // A missing file returns a failure before any Android API is called.
            if (!File.Exists(apkPath))
            {
                return Task.FromResult(
                    (
                        Exito: false,
                        Error: "El APK descargado no existe."
                    )
                );
            }

            Context? context = global::Android.App.Application.Context;

            if (OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                // This repeats the CanInstallPackagesAsync check so that a revoked permission
                // yields a readable message instead of a failed installer launch.
                if (!context.PackageManager!.CanRequestPackageInstalls())
                {
                    return Task.FromResult(
                        (
                            Exito: false,
                            Error: "Android necesita permiso para instalar actualizaciones de BetTix. Activa 'Permitir de esta fuente' y vuelve a tocar Actualizar."
                        )
                    );
                }
            }

            var file = new Java.IO.File(apkPath);

            string? authority = $"{(global::Android.App.Application.Context.PackageName)}.fileprovider";

            // GetUriForFile throws if the authority or the file's directory is not configured for
            // the provider. The catch below turns that into an error tuple.
            global::Android.Net.Uri uri = FileProvider.GetUriForFile(
                context,
                authority,
                file
            );

            Intent? intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(
                uri,
                "application/vnd.android.package-archive"
            );

            intent.PutExtra(
                Intent.ExtraReturnResult,
                true
            );

            intent.AddFlags(ActivityFlags.NewTask);
            // Without this read grant, the installer cannot open the content URI and the install
            // fails.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            context.StartActivity(intent);

            // Si Android abre el instalador correctamente,
            // consideramos que el proceso fue listo para continuar.
            //
            // El resultado real del usuario:
            //
            // Instalar -> la app se reemplaza.
            // Cancelar -> no se instala, pero la ventana no queda bloqueada.
            return Task.FromResult(
                (
                    Exito: true,
                    Error: (string?)null
                )
            );
        }
        catch (Exception ex)
        {
            return Task.FromResult(
                (
                    Exito: false,
                    ex.Message
                )
            );
        }
    }
}
