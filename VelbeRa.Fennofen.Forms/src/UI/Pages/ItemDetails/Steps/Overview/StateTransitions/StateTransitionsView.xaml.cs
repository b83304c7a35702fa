/*
 * Code-behind for a view deriving from FlowControlView, with its XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Overview.StateTransitions
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StateTransitionsView : VelbeRa.Fennofen.Forms.UI.CustomControls.FlowControlView
	{
		public StateTransitionsView()
		{
			// Creates the children declared in the XAML; they do not exist until this call runs.
			InitializeComponent();
		}
	}
}
