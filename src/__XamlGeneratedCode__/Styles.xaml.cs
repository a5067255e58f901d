/*
 * Declares a resource dictionary tied to the Resources\Styles\Styles.xaml path, with its XAML
 * compiled rather than parsed at run time, and hidden from editor browsing.
 */
namespace __XamlGeneratedCode__ {
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Xaml;

    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Resources\\Styles\\Styles.xaml")]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public partial class __Type7515000F681CFDDC : global::Microsoft.Maui.Controls.ResourceDictionary {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        public __Type7515000F681CFDDC() {
            // Any setup InitializeComponent performs runs here, so it has finished before the
            // constructed dictionary is used.
            this.InitializeComponent();
        }
    }
}
