/*
 * Attaches compiled XAML to a base-derived type; no logic beyond loading the markup is added here.
 */
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class IntegerPropertyViewCell : FennofenIntegerPropertyViewCell
    {
        public IntegerPropertyViewCell ()
        {
            InitializeComponent ();
        }
    }
}
