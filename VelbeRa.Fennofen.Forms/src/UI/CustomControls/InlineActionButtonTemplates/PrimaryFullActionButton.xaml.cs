/*
 * Code-behind for a compiled XAML content view whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.InlineActionButtonTemplates {

	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class PrimaryFullActionButton : ContentView {

		public PrimaryFullActionButton ()
		{
			// Builds the elements declared in the paired XAML file.
			InitializeComponent ();
		}
	}
}
