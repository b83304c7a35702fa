/*
 * Shows a web page in a popup and hands links inside that page to the system browser. Once the
 * first page load finishes, the body markup is read through JavaScript and kept. Each later
 * navigation to a different URL is cancelled and opened externally only if that URL sits inside an
 * anchor tag of the kept markup. Event handlers are added in OnAppearing and removed in
 * OnDisappearing, and on UWP a focus button is shown and refocused on each size change.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.RtfWebView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RtfWebPopupView : Popups.BasePopup
    {
        private bool _isFirstLoad = true;
        /// <summary>
        /// Stays null until the first capture succeeds, and also when it fails; IsLink then returns
        /// false, so navigation continues inside the web view.
        /// </summary>
        private string _html;
        public RtfWebPopupView()
        {
            InitializeComponent();
        }

        private async void WebView_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            if (_isFirstLoad)
            {
                _isFirstLoad = false;
                _html = await GetHtml();
            }
        }

        private async void WebView_OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Navigating also fires for the page's own source, and comparing against it keeps the
            // initial load from being diverted.
            var currentUrl = (InnerWebView.Source as UrlWebViewSource)?.Url;
            if (e.Url != currentUrl && IsLink(e.Url, _html))
            {
                e.Cancel = true;
                await Browser.OpenAsync(e.Url);
            }
        }

        protected override void OnAppearing()
        {
            InnerWebView.Navigating += WebView_OnNavigating;
            InnerWebView.Navigated += WebView_OnNavigated;

            if (Device.RuntimePlatform == Device.UWP)
            {
                FocusButton.IsVisible = true;
                SizeChanged += RtfWebPopup_SizeChanged;
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            InnerWebView.Navigating -= WebView_OnNavigating;
            InnerWebView.Navigated -= WebView_OnNavigated;
            if (Device.RuntimePlatform == Device.UWP)
            {
                SizeChanged -= RtfWebPopup_SizeChanged;
            }
            base.OnDisappearing();
        }

        private void RtfWebPopup_SizeChanged(object sender, EventArgs e)
        {
            FocusButton.Focus();
        }

        private async Task<string> GetHtml()
        {
            try
            {
                var result = await InnerWebView.EvaluateJavaScriptAsync("document.body.innerHTML");
                return Regex.Unescape(Regex.Replace(result,
            @"\\[Uu]([0-9A-Fa-f]{4})", m => char.ToString(
            (char)ushort.Parse(m.Groups[1].Value, NumberStyles.AllowHexSpecifier))));
            }
            catch
            {
                return null;
            }
        }

        private static bool IsLink(string url, string html)
        {
            if (html == null)
            {
                return false;
            }

            // Inside HTML attributes an '&' is written as "&amp;", so the URL is escaped the same
            // way before searching.
            var urlEsc = url.Replace("&", "&amp;");
            var urlPos = html.IndexOf(urlEsc, StringComparison.Ordinal);
            bool urlPosResult = false;
            // Walks back from the first match to the nearest '<', skips spaces and tests whether
            // the tag name starts with 'a'. For <a href="x?a=1&amp;b=2"> and url x?a=1&b=2 the
            // result is true, and for < img src="..."> it is false. When the URL is absent, urlPos
            // is -1 and the loop never runs.
            for (var i = urlPos; i >= 0; i--)
            {
                if (html[i] == '<')
                {
                    while (html[i + 1] == ' ')
                    {
                        i++;
                    }
                    urlPosResult = html[i + 1] == 'a';
                    break;
                }
            }

            return urlPosResult;
        }
    }
}
