/*
 * Code-behind for a content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HeaderView : ContentView
	{
		public HeaderView()
		{
			// Builds the XAML-declared children; named elements stay null until this call.
			InitializeComponent();
		}
	}
}
