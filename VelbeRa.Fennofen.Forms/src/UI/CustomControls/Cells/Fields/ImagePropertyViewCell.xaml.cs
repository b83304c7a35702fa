/*
 * Pairs compiled XAML with a base type; the constructor only loads the markup, so behaviour comes
 * from the base.
 */
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ImagePropertyViewCell : FennofenImagePropertyViewCell
    {
        public ImagePropertyViewCell ()
        {
            // Loads the XAML-declared content; bindings written in that markup apply only after
            // this call.
            InitializeComponent ();
        }
    }
}
