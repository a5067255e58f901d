namespace TiemposMaui.Views;

/// <summary>
/// Pantalla de tutorial opcional: guía al vendedor por el flujo de ventas.
/// </summary>
public partial class TutorialPage : ContentPage
{
    public TutorialPage()
    {
        // Loading throws unless app resources define the Tarjeta and EncabezadoPantalla styles.
        InitializeComponent();
    }
}
