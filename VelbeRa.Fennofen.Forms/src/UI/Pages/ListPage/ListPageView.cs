/*
 * Hosts a HybridWebView that fills the view and binds its source URL, outgoing message and command
 * by name to ListPageViewModel properties on the binding context. The view model therefore drives
 * the web list by changing ListPageUrl and WebMessage, and it supplies NavigatedCommand.
 */
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage
{
    /// <summary>The list panel of the list page: the embedded web app showing the list's records as cards.</summary>
    public class ListPageView : ContentView
    {
        public ListPageView()
        {
            var webView = new CustomControls.HybridWebView.HybridWebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "AutomationId_ListPageView"
            };
            webView.SetBinding(CustomControls.HybridWebView.HybridWebView.SourceUrlProperty, nameof(ListPageViewModel.ListPageUrl));
            webView.SetBinding(CustomControls.HybridWebView.HybridWebView.MessageProperty, nameof(ListPageViewModel.WebMessage));
            webView.SetBinding(CustomControls.HybridWebView.HybridWebView.CommandProperty, nameof(ListPageViewModel.NavigatedCommand));
            Content = webView;
        }
    }
}
