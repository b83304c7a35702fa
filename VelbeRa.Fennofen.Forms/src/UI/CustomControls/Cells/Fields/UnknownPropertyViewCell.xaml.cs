/*
 * Code-behind for a cell whose XAML is compiled at build time; the constructor only loads that
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnknownPropertyViewCell : FennofenBaseCell
	{
		public UnknownPropertyViewCell()
		{
			// Builds the cell's views from its XAML; without this call the cell shows nothing.
			InitializeComponent();
		}
	}
}
