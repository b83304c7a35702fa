/*
 * Supplies the code-behind of a XAML-defined ContentView with no logic of its own, so all content
 * and bindings come from the markup loaded when the view is constructed.
 */
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using VelbeRa.Controls.Localization;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Pickers;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details.Answers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details.Answers
{
	public partial class SingleSelectAnswerTemplate : ContentView
	{
		public SingleSelectAnswerTemplate()
		{
			InitializeComponent();
		}
	}
}
