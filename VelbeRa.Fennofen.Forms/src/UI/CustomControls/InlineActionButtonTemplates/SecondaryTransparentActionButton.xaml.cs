/*
 * Code-behind for a XAML view compiled at build time; the constructor loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.InlineActionButtonTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecondaryTransparentActionButton
    {
        public SecondaryTransparentActionButton()
        {
            // Fields for named XAML elements stay null until this call.
            InitializeComponent();
        }
    }
}
