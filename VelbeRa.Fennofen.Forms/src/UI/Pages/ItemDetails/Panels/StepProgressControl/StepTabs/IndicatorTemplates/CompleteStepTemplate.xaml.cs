/*
 * Code-behind for a Xamarin.Forms ContentView whose layout is compiled from its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepProgressControl.StepTabs.IndicatorTemplates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CompleteStepTemplate : ContentView
	{
		public CompleteStepTemplate ()
		{
			// Builds the view's children from the markup; without this call the view stays empty.
			InitializeComponent ();
		}
	}
}
