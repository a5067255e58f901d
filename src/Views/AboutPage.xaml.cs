/*
 * Builds the About page and binds its markup to an injected view model.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class AboutPage : ContentPage
{
    public AboutPage(AboutViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
