/*
 * Code-behind that only loads its compiled XAML layout on top of the inherited base-class
 * behaviour.
 */
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class PhonePropertyViewCell : FennofenPhonePropertyViewCell
    {
        public PhonePropertyViewCell ()
        {
            InitializeComponent ();
        }
    }
}
