// Stands in for the platform's dialogs (DisplayAlert, DisplayActionSheet, DisplayPromptAsync): the user of the host or a test answers them.
using Microsoft.Maui.Controls.Internals;

namespace TiemposMaui.Host;

public sealed class Alertas
{
    public const string ClaveAlerta = "Microsoft.Maui.Controls.DisplayAlert";
    public const string ClaveHoja = "Microsoft.Maui.Controls.DisplayActionSheet";
    public const string ClavePregunta = "Microsoft.Maui.Controls.DisplayPrompt";

    private readonly List<Alerta> _pendientes = new();

    /// <summary>The dialog on screen (the oldest unanswered one), or null.</summary>
    public Alerta? Actual
    {
        get { lock (_pendientes) return _pendientes.FirstOrDefault(); }
    }

    /// <summary>Every dialog shown, in order (for tests).</summary>
    public List<Alerta> Historial { get; } = new();

    public Task<bool> MostrarAlerta(Page pagina, AlertArguments a) =>
        Mostrar(new Alerta("alerta", a.Title, a.Message, a.Accept, a.Cancel, []))
            .ContinueWith(t => a.Accept is not null && t.Result == a.Accept, TaskScheduler.Default);

    public Task<string> MostrarHoja(Page pagina, ActionSheetArguments a) =>
        Mostrar(new Alerta("opciones", a.Title, null, a.Destruction, a.Cancel, a.Buttons?.ToList() ?? []))!;

    public Task<string> MostrarPregunta(Page pagina, PromptArguments a) =>
        Mostrar(new Alerta("pregunta", a.Title, a.Message, a.Accept, a.Cancel, [], a.InitialValue))!;

    /// <summary>Answers the dialog on screen: accept (with the text typed or the option chosen) or cancel.</summary>
    public bool Responder(bool aceptar, string? texto = null)
    {
        Alerta? alerta;
        lock (_pendientes)
        {
            alerta = _pendientes.FirstOrDefault();
            if (alerta is null) return false;
            _pendientes.RemoveAt(0);
        }

        string? resultado = alerta.Tipo switch
        {
            "alerta" => aceptar && alerta.Aceptar is not null ? alerta.Aceptar : alerta.Cancelar,
            "pregunta" => aceptar ? texto ?? alerta.Texto ?? "" : null,
            _ => aceptar ? texto ?? alerta.Aceptar : alerta.Cancelar,
        };
        alerta.Respuesta.SetResult(resultado);
        return true;
    }

    private Task<string?> Mostrar(Alerta alerta)
    {
        lock (_pendientes)
        {
            _pendientes.Add(alerta);
            Historial.Add(alerta);
        }
        return alerta.Respuesta.Task;
    }
}

public sealed record Alerta(string Tipo, string? Titulo, string? Mensaje, string? Aceptar, string? Cancelar, List<string> Opciones, string? Texto = null)
{
    public TaskCompletionSource<string?> Respuesta { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
}
