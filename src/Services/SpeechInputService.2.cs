namespace TiemposMaui.Services;

public sealed partial class SpeechInputService : ISpeechInputService
{
#if !ANDROID
    public Task<bool> IsAvailableAsync() => Task.FromResult(false);
#endif
}
