// PLACEHOLDER until its screen issue lands (compiles only).
namespace TiemposMaui.Views;

public class MenuPage : ContentPage { }
public class VenderPage : ContentPage { }
public class VentasPage : ContentPage { }
public class JuegaFechaPage : ContentPage { }
public class ParleyTicaPage : ContentPage { }
public class ParleyHondurasPage : ContentPage { }
public class VentasTicaPage : ContentPage { }
public class VentasHondurasPage : ContentPage { }
public class VentasSalvadorPage : ContentPage { }
