/*
 * Code-behind for an answer view whose XAML is compiled at build time.
 */
using VelbeRa.Controls.Localization;

using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details.Answers
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MultiSelectAnswerTemplate
	{
		public MultiSelectAnswerTemplate()
		{
			// Creates the controls declared in XAML.
			InitializeComponent();
		}
	}
}
