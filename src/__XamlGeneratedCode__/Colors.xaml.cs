/*
 * Builds a resource dictionary of fourteen colors: the constructor runs InitializeComponent, which
 * creates each Color from red, green, blue and alpha components between 0 and 1 and adds it under
 * its own string key.
 */
namespace __XamlGeneratedCode__ {
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Xaml;

    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Resources\\Styles\\Colors.xaml")]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public class __Type42ACAAF77E824942 : global::Microsoft.Maui.Controls.ResourceDictionary {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        public __Type42ACAAF77E824942() {
            // Until this call returns, the dictionary holds no entries.
            this.InitializeComponent();
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private void InitializeComponent() {
            global::Microsoft.Maui.Graphics.Color __color = new global::Microsoft.Maui.Graphics.Color(0.11764706F, 0.60784316F, 0.9490196F, 1F);
            global::Microsoft.Maui.Graphics.Color __color2 = new global::Microsoft.Maui.Graphics.Color(0F, 0.4F, 1F, 1F);
            global::Microsoft.Maui.Graphics.Color __color3 = new global::Microsoft.Maui.Graphics.Color(0F, 0.32156864F, 0.8F, 1F);
            global::Microsoft.Maui.Graphics.Color __color4 = new global::Microsoft.Maui.Graphics.Color(1F, 0.6F, 0F, 1F);
            global::Microsoft.Maui.Graphics.Color __color5 = new global::Microsoft.Maui.Graphics.Color(0.95686275F, 0.96862745F, 0.9882353F, 1F);
            global::Microsoft.Maui.Graphics.Color __color6 = new global::Microsoft.Maui.Graphics.Color(1F, 1F, 1F, 1F);
            global::Microsoft.Maui.Graphics.Color __color7 = new global::Microsoft.Maui.Graphics.Color(0.05882353F, 0.09019608F, 0.16470589F, 1F);
            global::Microsoft.Maui.Graphics.Color __color8 = new global::Microsoft.Maui.Graphics.Color(0.2784314F, 0.33333334F, 0.4117647F, 1F);
            global::Microsoft.Maui.Graphics.Color __color9 = new global::Microsoft.Maui.Graphics.Color(0.8862745F, 0.9098039F, 0.9411765F, 1F);
            global::Microsoft.Maui.Graphics.Color __color10 = new global::Microsoft.Maui.Graphics.Color(0.0627451F, 0.7254902F, 0.5058824F, 1F);
            global::Microsoft.Maui.Graphics.Color __color11 = new global::Microsoft.Maui.Graphics.Color(0.9607843F, 0.61960787F, 0.043137256F, 1F);
            global::Microsoft.Maui.Graphics.Color __color12 = new global::Microsoft.Maui.Graphics.Color(0.9372549F, 0.26666668F, 0.26666668F, 1F);
            global::Microsoft.Maui.Graphics.Color __color13 = new global::Microsoft.Maui.Graphics.Color(1F, 1F, 1F, 1F);
            global::Microsoft.Maui.Graphics.Color __color14 = new global::Microsoft.Maui.Graphics.Color(0F, 0F, 0F, 1F);
            __Type42ACAAF77E824942 __parentResourceDictionary = (__Type42ACAAF77E824942)this;
            global::Microsoft.Maui.Controls.Internals.NameScope __nameScope = new global::Microsoft.Maui.Controls.Internals.NameScope();
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("BarraNavegacion", ((object)(__color)));
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("Primario", ((object)(__color2)));
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("PrimarioOscuro", ((object)(__color3)));
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("Acento", ((object)(__color4)));
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("Fondo", ((object)(__color5)));
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("Superficie", ((object)(__color6)));
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("TextoPrimario", ((object)(__color7)));
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("TextoSecundario", ((object)(__color8)));
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("Borde", ((object)(__color9)));
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("Exito", ((object)(__color10)));
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("Advertencia", ((object)(__color11)));
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("Error", ((object)(__color12)));
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("Blanco", ((object)(__color13)));
            ((global::Microsoft.Maui.Controls.ResourceDictionary)__parentResourceDictionary).Add("Negro", ((object)(__color14)));
        }
    }
}
