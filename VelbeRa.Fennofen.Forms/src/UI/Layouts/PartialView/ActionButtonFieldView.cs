/*
 * Code-behind for a content view whose XAML layout is compiled at build time.
 */
using VelbeRa.Controls.Layouts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Layouts.PartialView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActionButtonFieldView : ContentView
	{
		public ActionButtonFieldView()
		{
			// Builds the elements declared in the paired XAML; without this call the view stays
			// empty.
			InitializeComponent();
		}
	}
}
