// Stands in for the phone's screen and the user's hands: reads what the current page shows and acts on its views.
using System.Collections;
using System.Text;

namespace TiemposMaui.Host;

/// <summary>Every member runs on the main thread (<see cref="HiloPrincipal"/>).</summary>
public sealed class Pantalla
{
    private readonly IMauiContext _contexto;
    private readonly Alertas _alertas;
    private readonly Dictionary<(Element Lista, object Item), View> _filas = new();
    private readonly HashSet<(Element Lista, object Item)> _filasVistas = new();
    private readonly List<InputView> _entradas = new();
    private readonly List<Button> _botones = new();
    private readonly List<Picker> _selectores = new();
    private readonly List<Switch> _interruptores = new();
    private Page? _mostrada;

    /// <summary>Gives the app's windows (present and to come) and their pages handlers, so MAUI shows pages and dialogs.</summary>
    public Pantalla(IApplication app, IServiceProvider servicios, Alertas alertas)
    {
        _alertas = alertas;
        _contexto = new MauiContext(new ServiciosPantalla(servicios, alertas));
        var aplicacion = (Application)app;
        foreach (var ventana in aplicacion.Windows)
            Conectar(ventana);
        aplicacion.ChildAdded += (_, e) =>
        {
            if (e.Element is Window ventana) Conectar(ventana);
        };
    }

    private void Conectar(Window ventana)
    {
        ventana.Handler ??= new VentanaHeadless(_contexto);
        ConectarPagina(ventana);
        ventana.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Window.Page)) ConectarPagina(ventana);
        };
    }

    private void ConectarPagina(Window ventana)
    {
        if (ventana.Page is not { } pagina) return;
        pagina.Handler ??= new VistaHeadless(_contexto);
        // Headless, Shell raises Navigated only once the page has appeared: its state changing is the cue to show the page.
        if (pagina is Shell shell)
            shell.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(Shell.CurrentState)) Actual();
            };
    }

    /// <summary>The page on screen; it is created, given a handler and sent Appearing the first time it shows.</summary>
    public Page? Actual()
    {
        var pagina = Application.Current?.Windows.FirstOrDefault()?.Page;
        if (pagina is Shell shell)
        {
            var seccion = shell.CurrentItem?.CurrentItem;
            pagina = shell.Navigation.ModalStack.LastOrDefault()
                ?? (seccion?.Stack.Count > 1 ? seccion.Stack[^1] : null)
                ?? (seccion?.CurrentItem as IShellContentController)?.GetOrCreateContent();
        }

        if (pagina is null) return null;
        pagina.Handler ??= new VistaHeadless(_contexto);
        // Appearing and Disappearing are sent here, the first time a different page is asked for,
        // rather than by the platform as the page comes on screen.
        if (pagina != _mostrada)
        {
            _mostrada?.SendDisappearing();
            _mostrada = pagina;
            pagina.SendAppearing();
        }
        return pagina;
    }

    public string Mostrar()
    {
        var pagina = Actual();
        var texto = new StringBuilder();
        texto.AppendLine($"ruta: {Shell.Current?.CurrentState?.Location}");
        texto.AppendLine($"título: {pagina?.Title}");
        foreach (var linea in Recorrer(pagina))
            texto.AppendLine(linea);
        if (Shell.Current is { } shell && MenuDisponible(shell))
            texto.AppendLine("[menú]");
        if (_alertas.Actual is { } alerta)
        {
            texto.AppendLine($"** {alerta.Tipo}: {alerta.Titulo}");
            if (!string.IsNullOrEmpty(alerta.Mensaje)) texto.AppendLine($"   {alerta.Mensaje}");
            foreach (var opcion in alerta.Opciones) texto.AppendLine($"   ({opcion})");
            texto.AppendLine($"   ok: {alerta.Aceptar ?? alerta.Cancelar}{(alerta.Aceptar is null ? "" : $" · cancel: {alerta.Cancelar}")}");
        }
        return texto.ToString().TrimEnd();
    }

    public string Escribir(int numero, string texto)
    {
        if (Bloqueada(out var aviso)) return aviso;
        Recorrer(Actual());
        if (Tomar(_entradas, numero) is not { } entrada) return $"no hay entrada {numero}";
        if (!entrada.IsEnabled || entrada.IsReadOnly) return $"la entrada {numero} no admite texto";
        // The whole text is set in one step, so TextChanged fires once and no Focused or Unfocused
        // events are raised, unlike typing on a device.
        entrada.Text = texto;
        return $"entrada {numero}: \"{entrada.Text}\"";
    }

    public string Tocar(string texto, int numero = 1)
    {
        if (Bloqueada(out var aviso)) return aviso;
        Recorrer(Actual());
        var boton = Tomar(_botones.Where(b => Igual(b.Text, texto)).ToList(), numero);
        if (boton is null) return $"no hay botón \"{texto}\"{(numero > 1 ? $" número {numero}" : "")}";
        if (!boton.IsEnabled) return $"el botón \"{texto}\" está inactivo";
        var rotulo = boton.Text;
        // Only Clicked and the button's command run here; a finger on a device would first raise
        // Pressed and Released.
        boton.SendClicked();
        return $"tocado [{rotulo}]";
    }

    public string Elegir(int numero, string opcion)
    {
        if (Bloqueada(out var aviso)) return aviso;
        Recorrer(Actual());
        if (Tomar(_selectores, numero) is not { } selector) return $"no hay selector {numero}";
        var indice = selector.Items.ToList().FindIndex(i => Igual(i, opcion));
        if (indice < 0 && int.TryParse(opcion, out var posicion) && posicion >= 1 && posicion <= selector.Items.Count)
            indice = posicion - 1;
        if (indice < 0) return $"el selector {numero} no tiene \"{opcion}\"";
        selector.SelectedIndex = indice;
        return $"selector {numero}: {selector.Items[indice]}";
    }

    public string Alternar(int numero)
    {
        if (Bloqueada(out var aviso)) return aviso;
        Recorrer(Actual());
        if (Tomar(_interruptores, numero) is not { } interruptor) return $"no hay interruptor {numero}";
        interruptor.IsToggled = !interruptor.IsToggled;
        return $"interruptor {numero}: {(interruptor.IsToggled ? "sí" : "no")}";
    }

    public async Task<string> Menu(string titulo)
    {
        if (Bloqueada(out var aviso)) return aviso;
        Actual();
        if (Shell.Current is not { } shell || !MenuDisponible(shell)) return "esta pantalla no tiene menú";
        if (titulo.Length == 0) return "menú: " + string.Join(" | ", ElementosMenu(shell).Select(Titulo));
        var elemento = ElementosMenu(shell).FirstOrDefault(e => Igual(Titulo(e), titulo));
        if (elemento is null) return $"el menú no tiene \"{titulo}\"";
        // The item is selected without the flyout ever being shown, whereas on a device the flyout
        // opens first and the user taps the item in it.
        await ((IShellController)shell).OnFlyoutItemSelectedAsync(elemento);
        Actual();
        return $"menú: {Titulo(elemento)}";
    }

    public string Responder(bool aceptar, string? texto = null) =>
        _alertas.Responder(aceptar, texto) ? (aceptar ? "aceptado" : "cancelado") : "no hay alerta";

    private bool Bloqueada(out string aviso)
    {
        aviso = _alertas.Actual is { } alerta ? $"hay una alerta en pantalla ({alerta.Titulo}): ok o cancel" : "";
        return aviso.Length > 0;
    }

    private static bool MenuDisponible(Shell shell) => ((IFlyoutView)shell).FlyoutBehavior != FlyoutBehavior.Disabled;

    private static IEnumerable<Element> ElementosMenu(Shell shell) =>
        ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(grupo => grupo);

    private static string? Titulo(Element elemento) => elemento switch
    {
        BaseShellItem item => item.Title,
        MenuItem menu => menu.Text,
        _ => null,
    };

    private static bool Igual(string? a, string? b) =>
        string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

    private static T? Tomar<T>(List<T> lista, int numero) where T : class =>
        numero >= 1 && numero <= lista.Count ? lista[numero - 1] : null;

    private List<string> Recorrer(Page? pagina)
    {
        _entradas.Clear();
        _botones.Clear();
        _selectores.Clear();
        _interruptores.Clear();
        _filasVistas.Clear();
        var lineas = new List<string>();
        if (pagina is not null) Visitar(pagina, lineas);
        // Views of items no longer listed are let go.
        foreach (var clave in _filas.Keys.Where(c => !_filasVistas.Contains(c)).ToList())
            _filas.Remove(clave);
        return lineas;
    }

    private void Visitar(Element elemento, List<string> salida)
    {
        if (elemento is VisualElement { IsVisible: false }) return;
        switch (elemento)
        {
            case Label etiqueta:
                var texto = etiqueta.FormattedText?.ToString() ?? etiqueta.Text;
                if (!string.IsNullOrWhiteSpace(texto)) salida.Add(texto.Trim());
                return;
            case InputView entrada:
                _entradas.Add(entrada);
                var valor = entrada is Entry { IsPassword: true } ? new string('•', entrada.Text?.Length ?? 0) : entrada.Text;
                salida.Add($"[entrada {_entradas.Count}{Nombre(entrada.Placeholder)}] \"{valor}\"");
                return;
            case Button boton:
                _botones.Add(boton);
                salida.Add(boton.IsEnabled ? $"[{boton.Text}]" : $"[{boton.Text} (inactivo)]");
                return;
            case Picker selector:
                _selectores.Add(selector);
                var elegido = selector.SelectedIndex >= 0 && selector.SelectedIndex < selector.Items.Count ? selector.Items[selector.SelectedIndex] : "";
                salida.Add($"[selector {_selectores.Count}{Nombre(selector.Title)}] \"{elegido}\" opciones: {string.Join(" | ", selector.Items)}");
                return;
            case Switch interruptor:
                _interruptores.Add(interruptor);
                salida.Add($"[interruptor {_interruptores.Count}] {(interruptor.IsToggled ? "sí" : "no")}");
                return;
            case ActivityIndicator indicador:
                if (indicador.IsRunning) salida.Add("[cargando…]");
                return;
            case ItemsView lista:
                VisitarLista(lista, salida);
                return;
            case ListView listView:
                VisitarElementos(listView, listView.ItemsSource, listView.ItemTemplate, salida);
                return;
            case Layout capa when BindableLayout.GetItemsSource(capa) is not null:
                var numero = 0;
                foreach (var hijo in capa.Children.OfType<Element>())
                    Fila(++numero, hijo, salida);
                return;
        }

        foreach (var hijo in ((IVisualTreeElement)elemento).GetVisualChildren().OfType<Element>())
            Visitar(hijo, salida);
    }

    private void VisitarLista(ItemsView lista, List<string> salida)
    {
        if (lista is StructuredItemsView { Header: { } cabecera }) Extra(lista, cabecera, salida);
        var items = lista.ItemsSource?.Cast<object>().ToList() ?? [];
        if (items.Count == 0 && lista.EmptyView is { } vacia) Extra(lista, vacia, salida);

        if (lista is GroupableItemsView { IsGrouped: true } agrupada)
        {
            var numero = 0;
            foreach (var grupo in items)
            {
                if (agrupada.GroupHeaderTemplate is { } plantilla)
                {
                    var partes = new List<string>();
                    Visitar(Vista(lista, plantilla, grupo, "cabecera"), partes);
                    salida.Add($"— {string.Join(" | ", partes)} —");
                }
                foreach (var item in (grupo as IEnumerable)?.Cast<object>() ?? [])
                    Fila(++numero, Vista(lista, agrupada.ItemTemplate, item), salida);
            }
        }
        else
        {
            VisitarElementos(lista, items, lista.ItemTemplate, salida);
        }

        if (lista is StructuredItemsView { Footer: { } pie }) Extra(lista, pie, salida);
    }

    private void VisitarElementos(Element lista, IEnumerable? items, DataTemplate? plantilla, List<string> salida)
    {
        var numero = 0;
        foreach (var item in items?.Cast<object>() ?? [])
            Fila(++numero, Vista(lista, plantilla, item), salida);
    }

    /// <summary>One list item on one line; lists inside it follow on their own lines.</summary>
    private void Fila(int numero, Element vista, List<string> salida)
    {
        var partes = new List<string>();
        Visitar(vista, partes);
        salida.Add($"  {numero}) {string.Join(" | ", partes.Where(p => !p.StartsWith("  ")))}");
        salida.AddRange(partes.Where(p => p.StartsWith("  ")).Select(p => "  " + p));
    }

    private void Extra(Element lista, object contenido, List<string> salida)
    {
        if (contenido is View vista)
        {
            vista.Parent ??= lista;
            Visitar(vista, salida);
        }
        else if (contenido.ToString() is { Length: > 0 } texto)
        {
            salida.Add(texto);
        }
    }

    /// <summary>The view of a list item, made from the list's template once per item and bound to it.</summary>
    private View Vista(Element lista, DataTemplate? plantilla, object item, string tipo = "")
    {
        // Every item listed gets a view of its own, kept for as long as the item stays listed, and
        // all items are visited, not only those that would fit on screen; a CollectionView on
        // Android makes views only for visible rows and recycles them as they scroll.
        _filasVistas.Add((lista, (tipo, item)));
        if (_filas.TryGetValue((lista, (tipo, item)), out var vista)) return vista;
        if (plantilla is DataTemplateSelector selector) plantilla = selector.SelectTemplate(item, lista);
        vista = plantilla?.CreateContent() switch
        {
            View v => v,
            ViewCell celda => celda.View,
            _ => new Label { Text = item.ToString() },
        };
        vista.BindingContext = item;
        vista.Parent = lista;
        _filas[(lista, (tipo, item))] = vista;
        return vista;
    }

    private static string Nombre(string? texto) => string.IsNullOrWhiteSpace(texto) ? "" : $": {texto}";
}
