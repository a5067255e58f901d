using Android.Content;
using Android.Speech;

namespace TiemposMaui.Services;

public sealed partial class SpeechInputService : ISpeechInputService
{
#if ANDROID
    /// <summary>
    /// Android half of the partial class; returns false when no application context exists, other
    /// platforms always return false.
    /// </summary>
    public Task<bool> IsAvailableAsync()
    {
        var context = Android.App.Application.Context;
        if (context is null)
            return Task.FromResult(false);

        return Task.FromResult(SpeechRecognizer.IsRecognitionAvailable(context));
    }
#else
    public Task<bool> IsAvailableAsync() => Task.FromResult(false);
#endif
}
