/*
 * Code-behind for a Xamarin.Forms view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details.Answers
{
	
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ToggleButtonAnswerTemplate : ContentView
	{
		public ToggleButtonAnswerTemplate ()
		{
			// Controls declared in the XAML exist only after this call.
			InitializeComponent ();
		}
	}
}
