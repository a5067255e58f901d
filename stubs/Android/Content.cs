// Stands in for Mono.Android's Android.Content, Android.Content.PM and Android.Net, and AndroidX.Core.Content.
using Android.Runtime;

namespace Android.Content
{
    using Android.Content.PM;

    public class Context
    {
        public const string TelephonyService = "phone";

        public string PackageName => AndroidEntorno.Paquete;
        public PackageManager? PackageManager { get; } = new();
        public ContentResolver? ContentResolver { get; } = new();
        // No Debuggable flag: the build is a release one.
        public ApplicationInfo? ApplicationInfo { get; } = new();

        public Java.IO.File? GetExternalFilesDir(string? type) =>
            new(AndroidEntorno.Carpeta("externo", type ?? ""));

        // This machine has no telephony or other system service.
        public Java.Lang.Object? GetSystemService(string name) => null;

        /// <summary>
        /// Only appends the intent's text to intents.log; Android starts the matching activity and
        /// throws ActivityNotFoundException when nothing handles the intent.
        /// </summary>
        public void StartActivity(Intent? intent) => AndroidEntorno.Registrar("intents.log", $"StartActivity {intent}");
    }

    public sealed class ContentResolver { }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 0x1, NewTask = 0x10000000 }

    public class Intent(string? action)
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraReturnResult = "android.intent.extra.RETURN_RESULT";

        Android.Net.Uri? _datos;
        string? _tipo;
        ActivityFlags _banderas;
        readonly Dictionary<string, object?> _extras = new();

        public Intent SetData(Android.Net.Uri? data) { _datos = data; return this; }
        public Intent SetDataAndType(Android.Net.Uri? data, string? type) { _datos = data; _tipo = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { _banderas |= flags; return this; }
        public Intent PutExtra(string? name, bool value) { _extras[name ?? ""] = value; return this; }

        public override string ToString() =>
            $"{{ act={action} dat={_datos} typ={_tipo} flg={_banderas} extras={string.Join(",", _extras.Select(e => $"{e.Key}={e.Value}"))} }}";
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1 }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000
    }

    [Flags]
    public enum PackageInfoFlags { Signatures = 0x40, SigningCertificates = 0x8000000 }

    [Flags]
    public enum ApplicationInfoFlags { Debuggable = 0x2 }

    public sealed class ApplicationInfo
    {
        public ApplicationInfoFlags Flags { get; set; }
    }

    public sealed class PackageManager
    {
        // The stand-in's own signing certificate; the production one is never here.
        static readonly Signature Firma = new(System.Text.Encoding.UTF8.GetBytes("CN=BetTix Android stand-in, not the production certificate"));

        public PackageInfo? GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != AndroidEntorno.Paquete)
                throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                VersionName = AndroidEntorno.VersionNombre,
                LongVersionCode = AndroidEntorno.VersionCodigo,
                VersionCode = (int)AndroidEntorno.VersionCodigo,
                Signatures = flags.HasFlag(PackageInfoFlags.Signatures) ? [Firma] : null,
                SigningInfo = flags.HasFlag(PackageInfoFlags.SigningCertificates) ? new SigningInfo([Firma]) : null,
            };
        }

        // Nobody has granted this app the right to install packages.
        public bool CanRequestPackageInstalls() => false;

        public sealed class NameNotFoundException(string nombre) : Exception(nombre);
    }

    public sealed class PackageInfo
    {
        public string? VersionName { get; set; }
        public long LongVersionCode { get; set; }
        public int VersionCode { get; set; }
        public IList<Signature>? Signatures { get; set; }
        public SigningInfo? SigningInfo { get; set; }
    }

    public sealed class SigningInfo(Signature[] firmas)
    {
        public bool HasMultipleSigners => firmas.Length > 1;
        public Signature[]? GetApkContentsSigners() => firmas;
        public Signature[]? GetSigningCertificateHistory() => firmas;
    }

    public sealed class Signature(byte[] bytes)
    {
        public byte[] ToByteArray() => (byte[])bytes.Clone();
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        readonly string _texto;
        Uri(string texto) => _texto = texto;

        public static Uri Parse(string texto) => new(texto);
        public static Uri FromFile(Java.IO.File file) => new("file://" + file.AbsolutePath);
        public override string ToString() => _texto;
    }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            if (!AndroidEntorno.AutoridadesProveedor.Contains(authority))
                throw new ArgumentException($"Couldn't find meta-data for provider with authority {authority}");
            // Resolves the file against the single root AndroidEntorno.CarpetaDatos and puts that
            // relative path straight after the authority; the AndroidX FileProvider reads its
            // roots from the provider's paths XML and inserts the matching root's name as the
            // first path segment.
            var relativa = Path.GetRelativePath(AndroidEntorno.CarpetaDatos, file.AbsolutePath);
            if (relativa.StartsWith("..") || Path.IsPathRooted(relativa))
                throw new ArgumentException($"Failed to find configured root that contains {file.AbsolutePath}");
            return Android.Net.Uri.Parse($"content://{authority}/{relativa.Replace('\\', '/')}");
        }
    }
}
