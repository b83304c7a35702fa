/*
 * Code-behind for a BasePopup specialized for PickerValueModelCore, with its layout built from
 * compiled XAML.
 */
namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups.PickersV2
{
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class SimplePickerPopup : global::VelbeRa.Fennofen.Forms.UI.CustomControls.Popups.BasePopup<global::VelbeRa.Fennofen.Core.Models.PickerValueModelCore>
	{
		public SimplePickerPopup ()
		{
			// Builds the controls declared in the paired XAML markup.
			InitializeComponent ();
		}
	}
}
