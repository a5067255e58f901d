// Stands in for Mono.Android's Android.App (Application, Activity and their manifest attributes).
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string? Theme { get; set; }
    public bool MainLauncher { get; set; }
    public LaunchMode LaunchMode { get; set; }
    public ConfigChanges ConfigurationChanges { get; set; }
}

public class Application : Android.Content.Context
{
    static Application? _actual;

    public Application() => _actual = this;

    protected Application(IntPtr javaReference, JniHandleOwnership transfer) => _actual = this;

    /// <summary>
    /// With no Application constructed yet, this stub makes a new one; Mono.Android returns the
    /// process's existing application context instead.
    /// </summary>
    public static Android.Content.Context Context => _actual ?? new Application();

    public virtual void OnCreate() { }
}

public class Activity : Android.Content.Context
{
    internal static Activity? Actual { get; private set; }

    protected virtual void OnCreate(Bundle? savedInstanceState) { }

    /// <summary>OnPostCreate and OnResume.</summary>
    internal virtual void Mostrar() { }

    internal void Iniciar(Bundle? estado)
    {
        Actual = this;
        OnCreate(estado);
        Mostrar();
    }
}
