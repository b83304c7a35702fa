using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups
{
public partial class InlineChildPopup : BasePopup
{
public InlineChildPopup()
{
	InitializeComponent();
	ReferenceCounter.Add(this);
}

/// <summary>
/// The new context is tracked alongside the popup; a null context is skipped.
/// </summary>
protected override void OnBindingContextChanged()
{
	base.OnBindingContextChanged();

	if (BindingContext != null)
	{
		ReferenceCounter.Add(BindingContext);
	}
}

/// <summary>
/// Sizes the web view to the popup only once: while HeightRequest is still -1, the unset default,
/// it takes the first allocated width and height, and later allocations leave it unchanged.
/// </summary>
protected override void OnSizeAllocated(double width, double height)
{
	base.OnSizeAllocated(width, height);
	if (HybridWebView.HeightRequest == -1)
	{
		HybridWebView.HeightRequest = height;
		HybridWebView.WidthRequest = width;
	}
}

/// <summary>
/// Tells the view model before the base close runs, whatever setNullResult is.
/// </summary>
public override bool OnClosePopup(bool setNullResult = true)
{
	(BindingContext as InlineChildListViewModel)?.OnClose();
	return base.OnClosePopup(setNullResult);
}
protected override void OnAppearing()
{
	/*
	 * The focus button is used in UWP to enforce DOM focus on the js app
	 * but without leaving the current fields the Xamarin popups don't close properly.
	 *
	 * On iOS this causes a permanent gray overlay and on Android the child popup crashes.
	 */
	if (Device.RuntimePlatform == Device.UWP)
	{
		FocusButton.IsVisible = true;
		// Each resize refocuses the hidden button; the handler is removed in OnDisappearing so a
		// closed popup stops reacting.
		SizeChanged += InlineChildPopup_SizeChanged;
	}
	base.OnAppearing();
}

protected override void OnDisappearing()
{
	if (Device.RuntimePlatform == Device.UWP)
	{
		SizeChanged -= InlineChildPopup_SizeChanged;
	}
	base.OnDisappearing();
}

private void InlineChildPopup_SizeChanged(object sender, System.EventArgs e)
{
	FocusButton.Focus();
}

}
}
