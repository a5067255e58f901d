/*
 * Builds the page from its XAML and binds it to the supplied view model.
 */
using TiemposMaui.ViewModels;

namespace TiemposMaui.Views;

public partial class ChangePasswordPage : ContentPage
{
    public ChangePasswordPage(ChangePasswordViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
