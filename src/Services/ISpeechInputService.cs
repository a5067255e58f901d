/*
 * Declares a single asynchronous yes-or-no check for whether speech input is available.
 */
namespace TiemposMaui.Services;

public interface ISpeechInputService
{
    Task<bool> IsAvailableAsync();
}
