/*
 * Tests of the draw screens. The winning-number pages load the official result from the backend,
 * find the winning tickets and close the draw until tomorrow. Juega 3 and Juega Fecha winners are
 * found the same way. Each country's draw list is checked, along with adding and editing draws in
 * the catalogue with its validation. The tests use official draws that the app from
 * AppPrueba.CrearAsync already holds, such as "Nicaragua 11am" and "Tica 1pm". They store tickets
 * directly in ICompraRepository and publish results with PublicarResultadoAsync.
 */
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Services;
using TiemposMaui.ViewModels;
using TiemposMaui.Views;

namespace TiemposMaui.Tests;

public sealed class SorteosTests
{
    /// <summary>
    /// Each row gives the page, the backend's country and game names, the local draw name, the
    /// result hour, and whether the draw is Tica.
    /// </summary>
    [Theory]
    [InlineData(typeof(NumeroPremiadoPage), "nicaragua", "diaria", "Nicaragua 11am", "11:00", false)]
    [InlineData(typeof(NumeroPremiadoTicaPage), "costarica", "juegatica", "Tica 1pm", "13:00", true)]
    public async Task NumeroPremiado_CargaElResultadoOficialCalculaPremiosYCierraElSorteo(
        Type pagina, string pais, string juego, string sorteo, string hora, bool esTica)
    {
        var app = await AppPrueba.CrearAsync();
        // Invoice 1 is 100 on 45 and invoice 2 is 50 on 12, both for the page's country.
        await app.Get<ICompraRepository>().AgregarAsync(new CompraEntity { NumFactura = "1", Sorteo = sorteo, Ventas = "100 x 45;", EsTica = esTica });
        await app.Get<ICompraRepository>().AgregarAsync(new CompraEntity { NumFactura = "2", Sorteo = sorteo, Ventas = "50 x 12;", EsTica = esTica });
        // The same number on another country's ticket of that name does not win here.
        await app.Get<ICompraRepository>().AgregarAsync(new CompraEntity { NumFactura = "3", Sorteo = sorteo, Ventas = "10 x 45;", EsTica = !esTica });
        await app.PublicarResultadoAsync(pais, juego, new { hora, resultado = "45" });
        var vm = app.Modelo<NumeroPremiadoViewModel>(pagina);

        // Appearing selects the draw and fills the number from the official result published for
        // that hour.
        await vm.AparecerCommand.ExecuteAsync(null);
        Assert.Equal((sorteo, "45"), (vm.SorteoActual, vm.Numero1));
        await vm.CalcularCommand.ExecuteAsync(null);

        // Only invoice 1 wins: the other country's 10 on 45 and the 50 on 12 are left out.
        Assert.Equal("1", Assert.Single(vm.Ganadores).NumFactura);
        Assert.Equal("8000", vm.PremioTotal); // 100 x 80
        // Calculating closes the draw until tomorrow's date.
        Assert.Equal(DateTime.Today.AddDays(1), (await app.Get<ISorteoRepository>().ObtenerPorNombreAsync(sorteo))!.CerradoHasta);
    }

    [Fact]
    public async Task NumeroPremiado_SinResultadoPublicadoLoDiceYNoCalculaSinNumero()
    {
        var app = await AppPrueba.CrearAsync();
        var vm = app.Modelo<NumeroPremiadoViewModel>(typeof(NumeroPremiadoSalvadorPage));

        // No Salvador result is published, so the draw is chosen but the number stays empty and
        // the message explains why.
        await app.En(() => vm.AparecerCommand.ExecuteAsync(null));
        Assert.Equal(("Salvador 11am", ""), (vm.SorteoActual, vm.Numero1));
        Assert.Equal("El resultado oficial de este sorteo todavía no está publicado.", vm.Mensaje);

        // Calculating with an empty number is refused with its own message.
        await vm.CalcularCommand.ExecuteAsync(null);
        Assert.Equal("Debe digitar el número premiado.", vm.Mensaje);
        // A mistyped number is refused, not calculated as 0.
        vm.Numero1 = "4x";
        await vm.CalcularCommand.ExecuteAsync(null);
        Assert.Equal("Digite un número de 00 a 99.", vm.Mensaje);
        // The refused attempts leave the draw open.
        Assert.Null((await app.Get<ISorteoRepository>().ObtenerPorNombreAsync("Salvador 11am"))!.CerradoHasta);
    }

    [Fact]
    public async Task Juega3_GanadoresDelResultadoOficialTica()
    {
        var app = await AppPrueba.CrearAsync();
        // Invoice 1 has 10 on 123 and 20 on 321 and invoice 2 has 5 on 124; with result 123, the
        // digits must match in order.
        await app.Get<ICompraRepository>().AgregarAsync(new CompraEntity { NumFactura = "1", Sorteo = "Juega 3 Tica 1pm", Ventas = "10 x 123;20 x 321;", EsParley = true, EsTica = true });
        await app.Get<ICompraRepository>().AgregarAsync(new CompraEntity { NumFactura = "2", Sorteo = "Juega 3 Tica 1pm", Ventas = "5 x 124;", EsParley = true, EsTica = true });
        // For Costa Rica, Juega 3 results come from the backend game "monazos3".
        await app.PublicarResultadoAsync("costarica", "monazos3", new { hora = "13:00", resultado = "123" });
        var vm = app.Modelo<ParleyGanadoresViewModel>(typeof(ParleyGanadoresTicaPage));

        // On the main thread, as the page appears, so the draw picker follows the list at once.
        await app.En(() => vm.AparecerCommand.ExecuteAsync(null));
        Assert.Equal(("Juega 3 Tica · Ganadores", "Juega 3 Tica 1pm", "123"), (vm.Titulo, vm.SorteoActual, vm.Numero1));
        // A mistyped number is refused, not calculated as 000.
        vm.Numero1 = "12e";
        await vm.CalcularCommand.ExecuteAsync(null);
        // The refused number also leaves no winners listed.
        Assert.Equal(("Digite un número de 3 dígitos (000-999).", 0), (vm.Mensaje, vm.Ganadores.Count));
        vm.Numero1 = "123";
        await vm.CalcularCommand.ExecuteAsync(null);

        Assert.Equal("1", Assert.Single(vm.Ganadores).NumFactura);
        Assert.Equal("6000", vm.PremioTotal); // 10 x 600
        // After calculating, the session holds no current Juega 3 Tica draw.
        Assert.Null(app.Get<ISessionState>().SorteoActualParleyTica);
    }

    [Fact]
    public async Task JuegaFecha_GanadoresDelResultadoOficial()
    {
        var app = await AppPrueba.CrearAsync();
        await app.Get<ICompraRepository>().AgregarAsync(new CompraEntity { NumFactura = "1", Sorteo = "Juega Fecha Nicaragua 11am", Ventas = "20 x 07/Marzo;", EsJuegaFecha = true });
        await app.Get<ICompraRepository>().AgregarAsync(new CompraEntity { NumFactura = "2", Sorteo = "Juega Fecha Nicaragua 11am", Ventas = "20 x 07/Abril;", EsJuegaFecha = true });
        // The result carries day 7 and month 3, which the page shows as "07" and "Marzo". Only the
        // 07/Marzo ticket wins, not 07/Abril.
        await app.PublicarResultadoAsync("nicaragua", "fechas", new { hora = "11:00", resultado = "07-MAR", dia = 7, mes = 3 });
        var vm = app.Modelo<JuegaFechaGanadoresViewModel>(typeof(JuegaFechaGanadoresPage));

        await vm.AparecerCommand.ExecuteAsync(null);
        Assert.Equal(("07", "Marzo"), (vm.Dia1, vm.Mes1));
        await vm.CalcularCommand.ExecuteAsync(null);

        Assert.Equal("1", Assert.Single(vm.Ganadores).NumFactura);
        Assert.Equal("4000", vm.PremioTotal); // 20 x 200
    }

    [Theory]
    [InlineData(typeof(SorteosPage), "Sorteos", "Nicaragua 11am|Nicaragua 3pm|Nicaragua Sábado 6pm|Nicaragua 9pm")]
    [InlineData(typeof(SorteosTicaPage), "Sorteos Tica 🇨🇷", "Tica 1pm|Tica 4:30pm|Tica noche")]
    [InlineData(typeof(SorteosSalvadorPage), "Sorteos Salvador 🇸🇻", "Salvador 11am|Salvador 9pm")]
    [InlineData(typeof(SorteosJuega3HondurasPage), "Juega 3 Honduras · Sorteos", "Juega 3 Honduras 11am|Juega 3 Honduras 3pm|Juega 3 Honduras 9pm")]
    [InlineData(typeof(SorteosJuegaFechaPage), "Juega Fecha · Sorteos",
        "Juega Fecha Nicaragua 11am|Juega Fecha Nicaragua 3pm|Juega Fecha Nicaragua Sábado 6pm|Juega Fecha Nicaragua 9pm")]
    public async Task PantallaDeSorteos_ListaSoloLosSuyos(Type pagina, string titulo, string nombres)
    {
        var app = await AppPrueba.CrearAsync();
        var vm = app.Modelo<SorteosListaViewModel>(pagina);

        // Sequence equality also checks the order of the listed draws.
        await vm.CargarCommand.ExecuteAsync(null);

        Assert.Equal(titulo, vm.Titulo);
        Assert.Equal(nombres.Split('|'), vm.Sorteos.Select(s => s.Nombre));
    }

    [Fact]
    public async Task Sorteos_AgregaYEditaUnSorteoDelPais()
    {
        var app = await AppPrueba.CrearAsync();
        var vm = app.Modelo<SorteosViewModel>(typeof(SorteosHondurasPage));
        await vm.CargarCommand.ExecuteAsync(null);
        (vm.Nombre, vm.Primero, vm.Comision) = ("Honduras Especial", "70", "10");

        await vm.AgregarCommand.ExecuteAsync(null);
        // Adding appends the draw, clears the name field, and stores it as Honduras because of the
        // page it came from.
        Assert.Equal(("Honduras Especial", ""), (vm.Sorteos.Last().Nombre, vm.Nombre));
        var nuevo = (await app.Get<ISorteoRepository>().ObtenerPorNombreAsync("Honduras Especial"))!;
        Assert.Equal((true, 70, 10m), (nuevo.EsHonduras, nuevo.Primero, nuevo.Comision));

        (vm.Nombre, vm.Primero, vm.Segundo) = ("Honduras Especial", "75", "20");
        await vm.AgregarCommand.ExecuteAsync(null);
        Assert.True(vm.Editando);
        await vm.GuardarCambiosCommand.ExecuteAsync(null);

        Assert.Equal((false, "Sorteo Honduras Especial actualizado."), (vm.Editando, vm.Mensaje));
        var editado = (await app.Get<ISorteoRepository>().ObtenerPorNombreAsync("Honduras Especial"))!;
        // Commission was not entered again before saving and is stored as 0. The Consecutivo of
        // the draw is kept.
        Assert.Equal((75, 20, 0m, nuevo.Consecutivo), (editado.Primero, editado.Segundo, editado.Comision, editado.Consecutivo));
        Assert.Equal((75, 20), (vm.Sorteos.Last().Primero, vm.Sorteos.Last().Segundo));
    }

    [Fact]
    public async Task Sorteos_RechazaNombresRepetidosOficialesYValoresInvalidos()
    {
        var app = await AppPrueba.CrearAsync();
        var vm = app.Modelo<SorteosViewModel>(typeof(SorteosTicaPage));
        await vm.CargarCommand.ExecuteAsync(null);

        // Names are unique across countries: prizes and sales find a draw by name alone.
        (vm.Nombre, vm.Primero) = ("Honduras 11am", "80");
        // The repeated name is refused without entering edit mode.
        await vm.AgregarCommand.ExecuteAsync(null);
        Assert.Equal((false, "Ya existe un sorteo con ese nombre."), (vm.Editando, vm.Mensaje));

        // The catalog keeps the official draws: they are not edited here.
        vm.Nombre = "Tica 1pm";
        await vm.GuardarCambiosCommand.ExecuteAsync(null);
        Assert.Equal("No hay un sorteo editable con ese nombre.", vm.Mensaje);

        (vm.Nombre, vm.Primero, vm.Comision) = ("Tica Especial", "80", "150");
        await vm.AgregarCommand.ExecuteAsync(null);
        Assert.StartsWith("Los multiplicadores deben ser enteros", vm.Mensaje);
        Assert.Null(await app.Get<ISorteoRepository>().ObtenerPorNombreAsync("Tica Especial"));
        Assert.Equal(80, (await app.Get<ISorteoRepository>().ObtenerPorNombreAsync("Tica 1pm"))!.Primero);
    }
}
