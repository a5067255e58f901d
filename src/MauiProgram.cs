/*
 * Builds the MAUI app object for Android by setting the root application type and toolkit,
 * registering fonts, and then filling the dependency container in fixed groups, from
 * infrastructure and repositories through services, migration, view models and pages. Registration
 * only records types and lifetimes, and nothing is constructed until something is resolved after
 * Build, so a group may depend on types registered in a later group. Shared machinery is
 * registered as singletons, while nearly every view model and page is transient, so each
 * navigation gets a fresh page with its own view model.
 */
using CommunityToolkit.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using TiemposMaui.Data;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Migration;
using TiemposMaui.Services;
using TiemposMaui.Services.Dominio;
using TiemposMaui.ViewModels;
using TiemposMaui.Views;

namespace TiemposMaui;

public static class MauiProgram
{
    /// <summary>
    /// Construye la app MAUI de BetTix. Incluye inyección de dependencias completa:
    /// base de datos, repositorios, servicios, ViewModels y páginas.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        // UseMauiApp makes App the root object the platform starts, and RegistrarFuentes is passed
        // as a callback that receives the font collection.
        var builder = MauiApp.CreateBuilder()
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(RegistrarFuentes);

        // ---- Infraestructura ----
        RegistrarInfraestructura(builder.Services);

        // ---- Repositorios ----
        RegistrarRepositorios(builder.Services);

        // ---- Servicios ----
        RegistrarServicios(builder.Services);

        // ---- Servicios de dominio ----
        RegistrarServiciosDominio(builder.Services);

        // ---- Migración ----
        RegistrarMigracion(builder.Services);

        // ---- ViewModels ----
        RegistrarViewModels(builder.Services);

        // ---- Páginas ----
        RegistrarPaginas(builder.Services);

        // Build freezes the collection, so types added to builder.Services afterwards are not
        // available to the built app.
        return builder.Build();
    }

    /// <summary>
    /// FontAwesome is added unconditionally, while each OpenSans file is added only if it is found
    /// under BaseDirectory/Resources/Fonts. One try covers everything, so if the first AddFont
    /// throws, the OpenSans checks are skipped too and startup continues with the default fonts.
    /// </summary>
    private static void RegistrarFuentes(IFontCollection fuentes)
    {
        try
        {
            fuentes.AddFont("fa-solid-900.ttf", "FontAwesomeSolid");

            // Registrar OpenSans si existe localmente.
            var pathFonts = Path.Combine(AppContext.BaseDirectory, "Resources", "Fonts");
            // Each alias is the family name a style must use to refer to that file, and a missing
            // file leaves its alias unregistered rather than causing a failure.
            if (File.Exists(Path.Combine(pathFonts, "OpenSans-Regular.ttf")))
            {
                fuentes.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            }
            if (File.Exists(Path.Combine(pathFonts, "OpenSans-Semibold.ttf")))
            {
                fuentes.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            }
        }
        catch (Exception)
        {
            // Fuentes opcionales: si falla, MAUI usa las default.
        }
    }

    private static void RegistrarInfraestructura(IServiceCollection servicios)
    {
        // AddHttpClient registers IHttpClientFactory so services can obtain HttpClient instances
        // from the container.
        servicios.AddHttpClient();
        // The factory runs once, on first resolution, so every consumer shares whatever
        // ApiConfiguration.Default returned at that moment.
        servicios.AddSingleton(_ => ApiConfiguration.Default);
        servicios.AddSingleton<ITiemposDatabase, TiemposDatabase>();
        // As a singleton, the session state is one instance shared by every service, view model
        // and page that receives it.
        servicios.AddSingleton<ISessionState, SessionState>();
    }

    private static void RegistrarRepositorios(IServiceCollection servicios)
    {
        // Repositories are singletons, so each one is constructed once and reused by all services
        // that depend on it.
        servicios.AddSingleton<ICompraRepository, CompraRepository>();
        servicios.AddSingleton<ISorteoRepository, SorteoRepository>();
        servicios.AddSingleton<IAcumuladoRepository, AcumuladoRepository>();
        servicios.AddSingleton<IRestriccionRepository, RestriccionRepository>();
        servicios.AddSingleton<IGanadorRepository, GanadorRepository>();
        servicios.AddSingleton<IConfiguracionRepository, ConfiguracionRepository>();
        servicios.AddSingleton<IMovimientoFondoRepository, MovimientoFondoRepository>();
    }

    private static void RegistrarServicios(IServiceCollection servicios)
    {
        // Every service here lives for the whole app, so any transient dependency one of them
        // receives is kept for the app's lifetime.
        servicios.AddSingleton<ISeguridadService, SeguridadAes>();
        servicios.AddSingleton<IConfiguracionService, ConfiguracionService>();
        servicios.AddSingleton<IAuthService, AuthService>();
        servicios.AddSingleton<IResultadoLotoService, ResultadoLotoService>();
        servicios.AddSingleton<IOnlineGuardService, OnlineGuardService>();
        servicios.AddSingleton<IDailySessionService, DailySessionService>();
        servicios.AddSingleton<IRepeticionFacturaService, RepeticionFacturaService>();
        servicios.AddSingleton<IAppUpdateService, AppUpdateService>();
        servicios.AddSingleton<IResumenOnlineService, ResumenOnlineService>();
        // Hardware- and install-related interfaces bind directly to Android implementations, so
        // these services resolve only to the Android classes.
        servicios.AddSingleton<IImpresoraService, TiemposMaui.Platforms.Android.Servicios.ImpresoraServiceAndroid>();
        servicios.AddSingleton<IDispositivoService, TiemposMaui.Platforms.Android.Servicios.DispositivoServiceAndroid>();
        servicios.AddSingleton<IAppIntegrityService, TiemposMaui.Platforms.Android.Servicios.AppIntegrityServiceAndroid>();
        servicios.AddSingleton<IApkInstallerService, TiemposMaui.Platforms.Android.Servicios.ApkInstallerServiceAndroid>();
    }

    private static void RegistrarServiciosDominio(IServiceCollection servicios)
    {
        servicios.AddSingleton<IVentaService, VentaService>();
        servicios.AddSingleton<IPremioService, PremioService>();
        servicios.AddSingleton<IListaGrillaService, ListaGrillaService>();
        // SyncService is registered by its concrete type rather than an interface, so consumers
        // must ask for SyncService itself.
        servicios.AddSingleton<SyncService>();
    }

    private static void RegistrarMigracion(IServiceCollection servicios)
    {
        servicios.AddSingleton<IBitacoraMigracion, BitacoraMigracion>();
        // LegacyFileFormats is likewise registered by its concrete type, and LegacyTxtMigrator is
        // the ILegacyMigrator implementation.
        servicios.AddSingleton<LegacyFileFormats>();
        servicios.AddSingleton<ILegacyMigrator, LegacyTxtMigrator>();
    }

    private static void RegistrarViewModels(IServiceCollection servicios)
    {
        // MenuViewModel is the only singleton view model, so its state survives leaving and
        // returning to the menu.
        servicios.AddSingleton<MenuViewModel>();

        // VenderViewModel and the rest are transient, so every page that receives one gets a new
        // instance, and state does not carry between visits unless it is stored in a singleton
        // such as the session state.
        servicios.AddTransient<VenderViewModel>();
        servicios.AddTransient<VentasViewModel>();
        servicios.AddTransient<NumeroPremiadoViewModel>();
        servicios.AddTransient<ParametrosViewModel>();
        servicios.AddTransient<ParleyViewModel>();
        servicios.AddTransient<ParleyListaViewModel>();
        servicios.AddTransient<ParleyGanadoresViewModel>();
        servicios.AddTransient<JuegaFechaViewModel>();
        servicios.AddTransient<JuegaFechaListaViewModel>();
        servicios.AddTransient<JuegaFechaGanadoresViewModel>();
        servicios.AddTransient<ListaViewModel>();
        servicios.AddTransient<CompradoresViewModel>();
        servicios.AddTransient<AnuladosViewModel>();
        servicios.AddTransient<RestriccionesViewModel>();
        servicios.AddTransient<FondoCuentasViewModel>();
        servicios.AddTransient<SorteosViewModel>();
        servicios.AddTransient<SorteosJuega3ViewModel>();
        servicios.AddTransient<SorteosJuegaFechaViewModel>();
        servicios.AddTransient<LoginViewModel>();
        servicios.AddTransient<ChangePasswordViewModel>();
        servicios.AddTransient<AboutViewModel>();
        servicios.AddTransient<BitacoraViewModel>();
        servicios.AddTransient<ResumenDiarioViewModel>();
        servicios.AddTransient<ResumenPorSorteoViewModel>();
    }

    private static void RegistrarPaginas(IServiceCollection servicios)
    {
        // One AppShell instance is shared for the app's lifetime, while pages are transient, so
        // resolving the same page type twice yields two instances.
        servicios.AddSingleton<AppShell>();
        servicios.AddTransient<MenuPage>();
        servicios.AddTransient<VenderPage>();
        servicios.AddTransient<VentasPage>();
        servicios.AddTransient<NumeroPremiadoPage>();
        servicios.AddTransient<ParametrosPage>();
        servicios.AddTransient<ParleyPage>();
        servicios.AddTransient<ParleyListaPage>();
        servicios.AddTransient<ParleyGanadoresPage>();
        servicios.AddTransient<JuegaFechaPage>();
        servicios.AddTransient<JuegaFechaListaPage>();
        servicios.AddTransient<JuegaFechaGanadoresPage>();
        servicios.AddTransient<ListasPage>();
        servicios.AddTransient<ExportarListaPage>();
        servicios.AddTransient<CompradoresPage>();
        servicios.AddTransient<AnuladosPage>();
        servicios.AddTransient<RestriccionesPage>();
        servicios.AddTransient<FondoCuentasPage>();
        servicios.AddTransient<SorteosPage>();
        servicios.AddTransient<SorteosJuega3Page>();

        // Tica (CostaRica)
        servicios.AddTransient<ParleyTicaPage>();
        servicios.AddTransient<ParleyListaTicaPage>();
        servicios.AddTransient<ParleyGanadoresTicaPage>();
        servicios.AddTransient<SorteosJuega3TicaPage>();

        // Honduras
        servicios.AddTransient<ParleyHondurasPage>();
        servicios.AddTransient<ParleyListaHondurasPage>();
        servicios.AddTransient<ParleyGanadoresHondurasPage>();
        servicios.AddTransient<SorteosJuega3HondurasPage>();

        servicios.AddTransient<SorteosJuegaFechaPage>();
        servicios.AddTransient<LoginPage>();
        servicios.AddTransient<ChangePasswordPage>();
        servicios.AddTransient<AboutPage>();
        servicios.AddTransient<BitacoraPage>();
        servicios.AddTransient<ResumenDiarioPage>();
        servicios.AddTransient<ResumenPorSorteoPage>();

        // Nuevas páginas
        servicios.AddTransient<TutorialPage>();
        servicios.AddTransient<VentasTicaPage>();
        servicios.AddTransient<VentasHondurasPage>();

        servicios.AddTransient<VentasSalvadorPage>();

        servicios.AddTransient<NumeroPremiadoTicaPage>();
        servicios.AddTransient<NumeroPremiadoHondurasPage>();

        servicios.AddTransient<NumeroPremiadoSalvadorPage>();


        // Regional variants are separate page types, each registered on its own, so requesting one
        // never resolves another country's page.
        servicios.AddTransient<CompradoresTicaPage>();
        servicios.AddTransient<CompradoresHondurasPage>();
        servicios.AddTransient<CompradoresSalvadorPage>();

        servicios.AddTransient<ListasTicaPage>();
        servicios.AddTransient<ListasHondurasPage>();

        servicios.AddTransient<ListasSalvadorPage>();

        servicios.AddTransient<AnuladosTicaPage>();
        servicios.AddTransient<AnuladosHondurasPage>();

        servicios.AddTransient<AnuladosSalvadorPage>();

        servicios.AddTransient<ExportarListaTicaPage>();
        servicios.AddTransient<ExportarListaHondurasPage>();

        servicios.AddTransient<ExportarListaSalvadorPage>();

        servicios.AddTransient<SorteosTicaPage>();
        servicios.AddTransient<SorteosHondurasPage>();

        servicios.AddTransient<SorteosSalvadorPage>();
    }
}
