/*
 * Code-behind for a compiled XAML ContentView whose layout is declared in the paired XAML markup.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.InlineActionButtonTemplates
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PrimaryTransparentActionButton : global::Xamarin.Forms.ContentView
    {
        public PrimaryTransparentActionButton()
        {
            // Loads the XAML-declared content; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
