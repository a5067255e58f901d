/*
 * Builds the app's whole navigation tree in the constructor. Each call to Agregar wraps one page
 * type in a ShellContent inside its own FlyoutItem, so the order of the calls is the order of the
 * flyout entries. Pages are not created up front: each ShellContent's template asks the injected
 * service provider for its page only when Shell needs it. Entries added with enMenu false can
 * still be reached by route, but they are hidden from the flyout and their pages turn the flyout
 * off.
 */
using TiemposMaui.Views;

namespace TiemposMaui;

/// <summary>
/// The app's shell: one route per page registered in MauiProgram, each page made by the container when it
/// is first shown. Login and password change show no flyout; every other screen is in the flyout and in
/// the menu. The country pages' routes end in tica, honduras or salvador, which their view models read.
/// </summary>
public partial class AppShell : Shell
{
    /// <summary>
    /// The container is kept for the shell's lifetime because the page templates resolve through it
    /// long after the constructor has returned.
    /// </summary>
    private readonly IServiceProvider _servicios;

    public AppShell(IServiceProvider servicios)
    {
        _servicios = servicios;

        // Login first: it is what shows until the start checks send the user elsewhere.
        Agregar<LoginPage>("login", "Iniciar sesión", enMenu: false);
        Agregar<ChangePasswordPage>("cambiar-password", "Cambiar contraseña", enMenu: false);

        // From here on, every entry uses the default enMenu true and is listed in the flyout under
        // its title.
        Agregar<MenuPage>("menu", "Menú");
        Agregar<VenderPage>("vender", "Vender");

        // Each country group follows the same pattern: Nicaragua's route has no suffix. Juega 3
        // below has only Nicaragua, Tica and Honduras entries, and Juega Fecha has no country
        // variants.
        Agregar<VentasPage>("ventas", "Ventas Nicaragua");
        Agregar<VentasTicaPage>("ventastica", "Ventas Tica");
        Agregar<VentasHondurasPage>("ventashonduras", "Ventas Honduras");
        Agregar<VentasSalvadorPage>("ventassalvador", "Ventas Salvador");
        Agregar<ListasPage>("listas", "Listas Nicaragua");
        Agregar<ListasTicaPage>("listastica", "Listas Tica");
        Agregar<ListasHondurasPage>("listashonduras", "Listas Honduras");
        Agregar<ListasSalvadorPage>("listassalvador", "Listas Salvador");
        Agregar<ExportarListaPage>("exportarlista", "Exportar lista Nicaragua");
        Agregar<ExportarListaTicaPage>("exportarlistatica", "Exportar lista Tica");
        Agregar<ExportarListaHondurasPage>("exportarlistahonduras", "Exportar lista Honduras");
        Agregar<ExportarListaSalvadorPage>("exportarlistasalvador", "Exportar lista Salvador");
        Agregar<CompradoresPage>("compradores", "Compradores Nicaragua");
        Agregar<CompradoresTicaPage>("compradorestica", "Compradores Tica");
        Agregar<CompradoresHondurasPage>("compradoreshonduras", "Compradores Honduras");
        Agregar<CompradoresSalvadorPage>("compradoressalvador", "Compradores Salvador");
        Agregar<AnuladosPage>("anulados", "Anulados Nicaragua");
        Agregar<AnuladosTicaPage>("anuladostica", "Anulados Tica");
        Agregar<AnuladosHondurasPage>("anuladoshonduras", "Anulados Honduras");
        Agregar<AnuladosSalvadorPage>("anuladossalvador", "Anulados Salvador");
        Agregar<NumeroPremiadoPage>("numeropremiado", "Número premiado Nicaragua");
        Agregar<NumeroPremiadoTicaPage>("numeropremiadotica", "Número premiado Tica");
        Agregar<NumeroPremiadoHondurasPage>("numeropremiadohonduras", "Número premiado Honduras");
        Agregar<NumeroPremiadoSalvadorPage>("numeropremiadosalvador", "Número premiado Salvador");
        Agregar<SorteosPage>("sorteos", "Sorteos Nicaragua");
        Agregar<SorteosTicaPage>("sorteostica", "Sorteos Tica");
        Agregar<SorteosHondurasPage>("sorteoshonduras", "Sorteos Honduras");
        Agregar<SorteosSalvadorPage>("sorteossalvador", "Sorteos Salvador");

        Agregar<ParleyPage>("parley", "Juega 3 Nicaragua");
        Agregar<ParleyTicaPage>("parleytica", "Juega 3 Tica");
        Agregar<ParleyHondurasPage>("parleyhonduras", "Juega 3 Honduras");
        Agregar<ParleyListaPage>("parleylista", "Juega 3 · Lista Nicaragua");
        Agregar<ParleyListaTicaPage>("parleylistatica", "Juega 3 · Lista Tica");
        Agregar<ParleyListaHondurasPage>("parleylistahonduras", "Juega 3 · Lista Honduras");
        Agregar<ParleyGanadoresPage>("parleyganadores", "Juega 3 · Ganadores Nicaragua");
        Agregar<ParleyGanadoresTicaPage>("parleyganadorestica", "Juega 3 · Ganadores Tica");
        Agregar<ParleyGanadoresHondurasPage>("parleyganadoreshonduras", "Juega 3 · Ganadores Honduras");
        Agregar<SorteosJuega3Page>("sorteosjuega3", "Sorteos Juega 3 Nicaragua");
        Agregar<SorteosJuega3TicaPage>("sorteosjuega3tica", "Sorteos Juega 3 Tica");
        Agregar<SorteosJuega3HondurasPage>("sorteosjuega3honduras", "Sorteos Juega 3 Honduras");

        Agregar<JuegaFechaPage>("juegafecha", "Juega Fecha");
        Agregar<JuegaFechaListaPage>("juegafechalista", "Juega Fecha · Lista");
        Agregar<JuegaFechaGanadoresPage>("juegafechaganadores", "Juega Fecha · Ganadores");
        Agregar<SorteosJuegaFechaPage>("sorteosjuegafecha", "Sorteos Juega Fecha");

        Agregar<RestriccionesPage>("restricciones", "Restricciones");
        Agregar<FondoCuentasPage>("fondocuentas", "Fondo de cuentas");
        Agregar<ParametrosPage>("parametros", "Parámetros");
        Agregar<BitacoraPage>("bitacora", "Bitácora");
        Agregar<ResumenDiarioPage>("resumendiario", "Resumen diario");
        Agregar<ResumenPorSorteoPage>("resumenporsorteo", "Resumen por sorteo");
        Agregar<TutorialPage>("tutorial", "Tutorial");
        Agregar<AboutPage>("about", "Acerca de");
    }

    /// <summary>A flyout entry whose page the container makes; off the menu, its page shows no flyout either.</summary>
    private void Agregar<TPagina>(string ruta, string titulo, bool enMenu = true) where TPagina : Page
    {
        // Route is what Shell navigation targets, so every string passed to Agregar must stay
        // distinct. The DataTemplate lambda runs when Shell builds the page, not here.
        // GetRequiredService throws if TPagina was never registered, so a missing registration
        // only shows up when that entry is first opened.
        var contenido = new ShellContent
        {
            Route = ruta,
            Title = titulo,
            ContentTemplate = new DataTemplate(() => _servicios.GetRequiredService<TPagina>()),
        };
        // This disables the flyout on the page itself, so the flyout cannot be opened while that
        // page is showing.
        if (!enMenu)
            SetFlyoutBehavior(contenido, FlyoutBehavior.Disabled);
        // FlyoutItemIsVisible false only hides the entry from the list; the route stays registered
        // and navigable. The same title is used for the flyout item and for its content.
        Items.Add(new FlyoutItem { Title = titulo, FlyoutItemIsVisible = enMenu, Items = { contenido } });
    }
}
