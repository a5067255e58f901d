// PLACEHOLDER until its screen issue lands (compiles only).
namespace TiemposMaui.Views;

public class ParametrosPage : ContentPage { }
public class RestriccionesPage : ContentPage { }
public class FondoCuentasPage : ContentPage { }
public class BitacoraPage : ContentPage { }
public class ResumenDiarioPage : ContentPage { }
public class ResumenPorSorteoPage : ContentPage { }
