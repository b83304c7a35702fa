/*
 * A cell, derived from the shared base cell, whose contents are defined in XAML that is compiled
 * at build time.
 */
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MultiSelectPropertyViewCell : FennofenBaseCell
	{
		public MultiSelectPropertyViewCell ()
		{
            // Builds the XAML-defined views; fields for named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
