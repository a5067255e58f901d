// Stands in for MAUI's Android hosting (MauiApplication, MauiAppCompatActivity, Platform.CurrentActivity) and the Android resource designer.
using Android.App;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : global::Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            Current = this;
            IPlatformApplication.Current = this;
        }

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }

        public static MauiApplication Current { get; private set; } = null!;
        public IServiceProvider Services { get; protected set; } = null!;
        public IApplication Application { get; protected set; } = null!;
    }

    public class MauiAppCompatActivity : Activity
    {
        /// <summary>The MAUI window this activity shows.</summary>
        public IWindow? Ventana { get; private set; }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Passes a null activation state, whereas MAUI builds one from the activity's context
            // and saved bundle before creating the window.
            if (IPlatformApplication.Current?.Application is { } app)
                Ventana = app.CreateWindow(null);
        }

        internal override void Mostrar()
        {
            Ventana?.Created();   // OnPostCreate: runs App.OnStart
            Ventana?.Activated(); // OnResume
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class PlatformAndroid
    {
        extension(Platform)
        {
            public static Activity? CurrentActivity => Activity.Actual;
        }
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant { }
}
