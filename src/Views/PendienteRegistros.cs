// PLACEHOLDER until its screen issue lands (compiles only).
namespace TiemposMaui.Views;

public class ParleyListaPage : ContentPage { }
public class JuegaFechaListaPage : ContentPage { }
public class ParleyListaTicaPage : ContentPage { }
public class ParleyListaHondurasPage : ContentPage { }
public class CompradoresTicaPage : ContentPage { }
public class CompradoresHondurasPage : ContentPage { }
public class CompradoresSalvadorPage : ContentPage { }
public class ListasTicaPage : ContentPage { }
public class ListasHondurasPage : ContentPage { }
public class ListasSalvadorPage : ContentPage { }
public class AnuladosTicaPage : ContentPage { }
public class AnuladosHondurasPage : ContentPage { }
public class AnuladosSalvadorPage : ContentPage { }
public class ExportarListaTicaPage : ContentPage { }
public class ExportarListaHondurasPage : ContentPage { }
public class ExportarListaSalvadorPage : ContentPage { }
