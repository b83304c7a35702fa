/*
 * Loads the compiled XAML, turns debug colouring on or off from an app setting, counts references
 * to itself and to each non-null binding context, and on UWP animates a hosted child list to fill
 * the view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepWiseControl
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StepWiseControlView
	{
		public StepWiseControlView()
		{
			InitializeComponent();

			Xamarin.Forms.DebugRainbows.DebugRainbow.SetIsDebug(this, Common.PersistentAppContext.EnableDebugRainbow);

			MemoryDiagnostics.ReferenceCounter.Add(this);
		}


		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (this.childcontent.Content is VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList.ChildListView)
			{
				if (Device.RuntimePlatform == Device.UWP)
				{
					// Each time a new size is allocated, this animates the child over 250 ms to
					// this view's bounds.
					this.childcontent.Content.LayoutTo(this.Bounds, 250);
				}
			}
		}


		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			if (this.BindingContext != null)
				MemoryDiagnostics.ReferenceCounter.Add(this.BindingContext);
		}
	}
}
