/*
 * Supplies the code-behind of another XAML-defined ContentView with no logic of its own; the
 * attribute has its markup compiled at build time instead of parsed at run time.
 */
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using VelbeRa.Controls.Localization;
using VelbeRa.UIFramework.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details.Answers
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class TagsAnswerTemplate : ContentView
	{
		public TagsAnswerTemplate()
		{
			InitializeComponent ();
		}
	}
}
