/*
 * Attaches compiled XAML to FennofenBaseCell directly, rather than to a type-specific base like
 * the other field views.
 */
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SignaturePropertyViewCell : FennofenBaseCell
    {
        
        public SignaturePropertyViewCell()
        {
            InitializeComponent();
        }
    }
}
