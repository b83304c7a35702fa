/*
 * Code-behind for a cell whose layout is declared in the paired XAML, which is compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TagPropertyViewCell : FennofenBaseCell {
        public TagPropertyViewCell() {
            // Builds the views from the paired XAML, so elements named there stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
