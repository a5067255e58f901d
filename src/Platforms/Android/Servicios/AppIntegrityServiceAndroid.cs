/*
 * Decides whether the running Android app passes a chain of integrity checks and returns the first
 * failure as an IntegrityResult. ValidateAsync checks in a fixed order: the debuggable flag, the
 * package name, the signing-certificate hash, then a root and debugger probe. It logs a warning
 * and returns at the first failure. Certificate hashes come from both the API 28+ signing info and
 * the legacy signatures field. They are SHA-256 hashed into lowercase hex, de-duplicated and
 * compared with a stored constant. No state is kept beyond the logger, and each check reads the
 * application context afresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Microsoft.Extensions.Logging;
using TiemposMaui.Services;
using AndroidDebug = Android.OS.Debug;

namespace TiemposMaui.Platforms.Android.Servicios;

public sealed class AppIntegrityServiceAndroid : IAppIntegrityService
{
    private const string OfficialPackageName = "com.renlarix.bettix";
    /// <summary>
    /// Compared case-insensitively against each candidate hash, so the letter case of this constant
    /// does not matter.
    /// </summary>
    private const string ProductionSignatureSha256 = "7b741f60e80b2c5e64ed7119b0dad33cc68f302046d2828b3eca1c7c0e1ec48d";
    
    private readonly ILogger<AppIntegrityServiceAndroid> _logger;

    public AppIntegrityServiceAndroid(ILogger<AppIntegrityServiceAndroid> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// All work is synchronous, and Task.FromResult only wraps the outcome. Order decides the
    /// reported result: a debuggable build reports DebugBuild even if its signature would also
    /// fail, and the environment probe runs only after the package and signature checks pass.
    /// </summary>
    public Task<IntegrityResult> ValidateAsync()
    {
        if (IsDebugBuild())
        {
            _logger.LogWarning("Validación de integridad fallida: Compilación Debug detectada.");
            return Task.FromResult(IntegrityResult.DebugBuild);
        }

        if (!IsPackageNameValid())
        {
            _logger.LogWarning("Validación de integridad fallida: Nombre de paquete incorrecto.");
            return Task.FromResult(IntegrityResult.InvalidPackageName);
        }

        // Passes if any candidate matches. An empty candidate list, including the one returned
        // after an exception, fails here as InvalidSignature.
        if (!GetSigningCertificateSha256Candidates()
            .Any(signature => string.Equals(signature, ProductionSignatureSha256, StringComparison.OrdinalIgnoreCase)))
        {
            _logger.LogWarning("Validación de integridad fallida: Huella digital de firma no coincide.");
            return Task.FromResult(IntegrityResult.InvalidSignature);
        }

        if (IsSuspiciousEnvironment())
        {
            _logger.LogWarning("Validación de integridad fallida: Entorno sospechoso detectado.");
            return Task.FromResult(IntegrityResult.SuspiciousEnvironment);
        }

        return Task.FromResult(IntegrityResult.Valid);
    }

    public string GetSigningCertificateSha256()
    {
        return GetSigningCertificateSha256Candidates().FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// Any exception is logged and yields an empty list, so a failed lookup makes the signature
    /// check fail instead of throwing.
    /// </summary>
    private IReadOnlyList<string> GetSigningCertificateSha256Candidates()
    {
        try
        {
            var context = global::Android.App.Application.Context;
            var pm = context.PackageManager;
            var packageName = context.PackageName;
            if (pm == null || string.IsNullOrEmpty(packageName)) return Array.Empty<string>();

            var hashes = new List<string>();

            if (OperatingSystem.IsAndroidVersionAtLeast(28))
            {
                var packageInfo = pm.GetPackageInfo(packageName, PackageInfoFlags.SigningCertificates);
                var signingInfo = packageInfo?.SigningInfo;
                if (signingInfo != null)
                {
                    // With several signers the current APK signers are hashed; otherwise the
                    // certificate history is used, which can also hold earlier certificates after
                    // key rotation.
                    var signatures = signingInfo.HasMultipleSigners
                        ? signingInfo.GetApkContentsSigners()
                        : signingInfo.GetSigningCertificateHistory();
                    AddSignatureHashes(hashes, signatures);
                }
            }

            // Queried on every API level, so on API 28+ both sources are merged; Distinct below
            // drops the duplicates.
            var legacyPackageInfo = pm.GetPackageInfo(packageName, PackageInfoFlags.Signatures);
            if (legacyPackageInfo?.Signatures != null && legacyPackageInfo.Signatures.Count > 0)
            {
                AddSignatureHashes(hashes, legacyPackageInfo.Signatures);
            }

            return hashes
                .Where(signature => !string.IsNullOrWhiteSpace(signature))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error al extraer la firma del APK.");
        }

        return Array.Empty<string>();
    }

    /// <summary>
    /// Any exception or missing ApplicationInfo counts as a non-debuggable build.
    /// </summary>
    public bool IsDebugBuild()
    {
        try
        {
            var appInfo = global::Android.App.Application.Context.ApplicationInfo;
            if (appInfo != null)
            {
                return (appInfo.Flags & ApplicationInfoFlags.Debuggable) != 0;
            }
        }
        catch { }

        return false;
    }

    public bool IsPackageNameValid()
    {
        var packageName = global::Android.App.Application.Context.PackageName;
        return string.Equals(packageName, OfficialPackageName, StringComparison.Ordinal);
    }

    /// <summary>
    /// Example: the 32-byte digest becomes 64 hex characters. Null input yields an empty string,
    /// which AddSignatureHashes then skips.
    /// </summary>
    private static string CalculateSha256(byte[] data)
    {
        if (data == null) return string.Empty;

        var hash = SHA256.HashData(data);
        var sb = new StringBuilder();
        foreach (var b in hash)
        {
            sb.Append(b.ToString("x2")); // Formato lowercase hex
        }
        return sb.ToString();
    }

    private static void AddSignatureHashes(ICollection<string> hashes, IEnumerable<Signature>? signatures)
    {
        if (signatures == null) return;

        foreach (var signature in signatures)
        {
            var hash = CalculateSha256(signature?.ToByteArray());
            if (!string.IsNullOrWhiteSpace(hash))
            {
                hashes.Add(hash);
            }
        }
    }

    /// <summary>
    /// Returns true at the first indicator found, in this order: a known su or Superuser file,
    /// test-keys in the build tags, then an attached debugger. Exceptions in the last two probes
    /// are swallowed and count as not suspicious.
    /// </summary>
    private bool IsSuspiciousEnvironment()
    {
        // Verificación nativa simple de Root sin dependencias de terceros
        var paths = new[]
        {
            "/system/app/Superuser.apk",
            "/sbin/su",
            "/system/bin/su",
            "/system/xbin/su",
            "/data/local/xbin/su",
            "/data/local/bin/su",
            "/system/sd/xbin/su",
            "/system/bin/failsafe/su",
            "/data/local/su"
        };

        foreach (var path in paths)
        {
            if (File.Exists(path))
            {
                _logger.LogWarning("Root detectado mediante archivo existente: {Path}", path);
                return true;
            }
        }

        // Comprobación de test-keys (usado frecuentemente en emuladores antiguos/ROMs custom)
        try
        {
            var tags = Build.Tags ?? string.Empty;
            // Contains here is case-sensitive, so only the lowercase tag matches.
            if (tags.Contains("test-keys"))
            {
                _logger.LogWarning("Root detectado mediante etiquetas de build: {Tags}", tags);
                return true;
            }
        }
        catch { }

        // Depuración mediante debugger conectado
        try
        {
            if (AndroidDebug.IsDebuggerConnected)
            {
                _logger.LogWarning("Depurador activo en tiempo de ejecución.");
                return true;
            }
        }
        catch { }

        return false;
    }
}
