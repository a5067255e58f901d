/*
 * Builds the login page's XAML view and binds it to the view model it receives.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class LoginPage : ContentPage
{
    // Pasar el ViewModel por constructor
    public LoginPage(LoginViewModel viewModel)
    {
        InitializeComponent();
        // Child elements inherit this context, so their XAML bindings read from this view model.
        BindingContext = viewModel;
    }
}
