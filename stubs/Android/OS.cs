// Stands in for Mono.Android's Android.OS, Android.Provider, Android.Telephony, Android.Speech, Android.Util and Android.Widget.
using Android.Runtime;

namespace Android.OS
{
    public sealed class Bundle { }

    /// <summary>The values of this machine.</summary>
    public static class Build
    {
        const string Fabricante = "/sys/class/dmi/id/sys_vendor";

        public static string? Manufacturer => File.Exists(Fabricante) ? File.ReadAllText(Fabricante).Trim() : null;
        public static string? Model => Environment.MachineName;
        /// <summary>
        /// Always null here, where Android reports the build's tags string.
        /// </summary>
        public static string? Tags => null;

        public static class VERSION
        {
            public static string? Release => Environment.OSVersion.Version.ToString();
        }
    }

    public static class Debug
    {
        public static bool IsDebuggerConnected => System.Diagnostics.Debugger.IsAttached;
    }
}

namespace Android.Provider
{
    public class Settings
    {
        public const string ActionManageUnknownAppSources = "android.settings.MANAGE_UNKNOWN_APP_SOURCES";

        public class Secure
        {
            public const string AndroidId = "android_id";

            public static string? GetString(Android.Content.ContentResolver? resolver, string? name) =>
                name == AndroidId ? AndroidEntorno.IdAndroid() : null;
        }
    }
}

namespace Android.Telephony
{
    public sealed class TelephonyManager : Java.Lang.Object
    {
        public string? Line1Number => null;
    }
}

namespace Android.Speech
{
    public sealed class SpeechRecognizer
    {
        // This machine has no speech recognition service.
        public static bool IsRecognitionAvailable(Android.Content.Context context) => false;
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine($"E/{tag}: {msg}");
            // Returns the message length, while Android's Log.e returns the number of bytes
            // written.
            return msg.Length;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public sealed class Toast
    {
        readonly string? _texto;
        Toast(string? texto) => _texto = texto;

        public static Toast? MakeText(Android.Content.Context? context, string? text, ToastLength duration) => new(text);

        public void Show() => Console.WriteLine($"[Toast] {_texto}");
    }
}
