/*
 * Code-behind for a Xamarin.Forms cell whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class NumberPropertyViewCell : FennofenBaseCell {
        public NumberPropertyViewCell () {
            // Builds the XAML-declared elements; any XAML-named fields stay null until this call
            // runs.
            InitializeComponent ();
        }
    }
}
