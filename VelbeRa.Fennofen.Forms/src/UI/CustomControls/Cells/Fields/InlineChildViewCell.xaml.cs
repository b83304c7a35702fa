/*
 * Declares a cell type based on FennofenBaseCell, whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InlineChildViewCell : FennofenBaseCell
    {
        public InlineChildViewCell()
        {
            // Builds the controls declared in the paired XAML markup, so it must run first.
            InitializeComponent();
        }
    }
}
