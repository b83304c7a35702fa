/*
 * Code-behind for a Xamarin.Forms view defined in XAML; its constructor just loads that markup.
 */
using Xamarin.Forms;
namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details.Answers
{
	public partial class TimeAnswerTemplate : ContentView
	{
		public TimeAnswerTemplate ()
		{
			InitializeComponent ();
		}
	}
}
