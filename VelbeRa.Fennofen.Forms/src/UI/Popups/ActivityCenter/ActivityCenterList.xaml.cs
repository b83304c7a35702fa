/*
 * Code-behind for a view whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.ActivityCenter
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActivityCenterList : ContentView
	{
		public ActivityCenterList()
		{
			// Builds the children declared in the XAML; without it the view stays empty.
			InitializeComponent();
		}
	}
}
