/*
 * Code-behind for a content view whose layout comes from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepProgressControl.StepTabs.IndicatorTemplates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CurrentStepTemplate : ContentView
	{
		public CurrentStepTemplate()
		{
			// Builds the child elements from the XAML; without this call the view stays empty.
			InitializeComponent();
		}
	}
}
