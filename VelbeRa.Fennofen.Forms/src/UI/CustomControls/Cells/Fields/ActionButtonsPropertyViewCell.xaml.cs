/*
 * Restyles the cell when its binding context becomes an ActionButtonsProperty: padded when the
 * property has a value, unpadded otherwise, and on Android shows inline buttons only when a value
 * exists.
 */
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActionButtonsPropertyViewCell : FennofenBaseCell
	{
		public ActionButtonsPropertyViewCell()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Any other context, including null, leaves the previous styling and visibility as
			// they were.
			if (!(BindingContext is ActionButtonsProperty property)) return;

			stackLayout.StyleClass = property.IsHasValue
				? new[]
				{
					"px-2",
					"py-1",
					"bg-white",
				}
				: new[]
				{
					"p-0",
					"bg-white",
				};

			if (Device.RuntimePlatform == "Android")
			{
				inlineActionButtonsStack.IsVisible = property.IsHasValue;
			}
		}
	}
}
