// Stands in for MAUI's Android handlers: the window and pages get a handler with no platform view, so MAUI treats them as shown.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace TiemposMaui.Host;

public sealed class VentanaHeadless : ElementHandler<IWindow, object>
{
    public VentanaHeadless(IMauiContext contexto) : base(new PropertyMapper<IWindow, VentanaHeadless>()) => SetMauiContext(contexto);

    protected override object CreatePlatformElement() => new();
}

public sealed class VistaHeadless : ViewHandler<IView, object>
{
    public VistaHeadless(IMauiContext contexto) : base(new PropertyMapper<IView, VistaHeadless>()) => SetMauiContext(contexto);

    protected override object CreatePlatformView() => new();
}

/// <summary>The app's services, plus the dialog delegates MAUI's AlertManager looks up by key: the host answers dialogs.</summary>
public sealed class ServiciosPantalla(IServiceProvider app, Alertas alertas) : IKeyedServiceProvider
{
    public object? GetService(Type serviceType) => app.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
    {
        Alertas.ClaveAlerta => new Func<Page, AlertArguments, Task<bool>>(alertas.MostrarAlerta),
        Alertas.ClaveHoja => new Func<Page, ActionSheetArguments, Task<string>>(alertas.MostrarHoja),
        Alertas.ClavePregunta => new Func<Page, PromptArguments, Task<string>>(alertas.MostrarPregunta),
        _ => (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
    };

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No hay servicio {serviceType} con clave {serviceKey}.");
}
