// PLACEHOLDER until its screen issue lands (compiles only).
namespace TiemposMaui.Views;

public class ParleyGanadoresPage : ContentPage { }
public class JuegaFechaGanadoresPage : ContentPage { }
public class SorteosJuega3Page : ContentPage { }
public class ParleyGanadoresTicaPage : ContentPage { }
public class SorteosJuega3TicaPage : ContentPage { }
public class ParleyGanadoresHondurasPage : ContentPage { }
public class SorteosJuega3HondurasPage : ContentPage { }
public class SorteosJuegaFechaPage : ContentPage { }
public class NumeroPremiadoTicaPage : ContentPage { }
public class NumeroPremiadoHondurasPage : ContentPage { }
public class NumeroPremiadoSalvadorPage : ContentPage { }
public class SorteosTicaPage : ContentPage { }
public class SorteosHondurasPage : ContentPage { }
public class SorteosSalvadorPage : ContentPage { }
