using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.UI.Layouts.PartialView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CardTextProperty : Grid
	{
		public CardTextProperty()
		{
			// Builds the XAML tree and assigns CellLabel.
			InitializeComponent();
		}

		/// <summary>
		/// Performed when the BindingContext of the UI element are changed.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			// Let the base pass the context to child bindings first; a null context hides the
			// whole row.
			base.OnBindingContextChanged();
			// if the binding context is not null, show the element
			IsVisible = BindingContext != null;
		}
	}
}
