/*
 * Two WebView subclasses. CustomWebView only carries a PDFUri string for a platform renderer to
 * read, while SamAuthView drives a SAML sign-in. Setting SamlUrl loads it as the page source, and
 * OnNavigated checks each finished navigation. Every successful one whose URL starts with
 * SamlSessionUrl collects the cookies stored for that URL in the view's own CookieContainer. It
 * passes them to AuthComplitedCommand together with the first cookie's name.
 */
using System.Linq;
using System.Net;
using System.Windows.Input;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls
{
    /// <summary>Web view of a rich-text field; when the field holds a PDF, PDFUri points at it (the platform renderer shows it).</summary>
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty PDFUriProperty =
            BindableProperty.Create(nameof(PDFUri), typeof(string), typeof(CustomWebView));

        public string PDFUri
        {
            get => (string)GetValue(PDFUriProperty);
            set => SetValue(PDFUriProperty, value);
        }
    }

    /// <summary>
    /// Web view for SAML sign-in: opens SamlUrl and, once the identity provider sends the browser
    /// back to SamlSessionUrl, hands the session cookies to AuthComplitedCommand.
    /// </summary>
    public class SamAuthView : WebView
    {
        /// <summary>
        /// A null or empty SamlUrl clears Source instead of building a UrlWebViewSource from it.
        /// </summary>
        public static readonly BindableProperty SamlUrlProperty =
            BindableProperty.Create(nameof(SamlUrl), typeof(string), typeof(SamAuthView), null,
                propertyChanged: (b, o, n) => ((SamAuthView)b).Source = string.IsNullOrEmpty((string)n) ? null : new UrlWebViewSource { Url = (string)n });

        public static readonly BindableProperty SamlSessionUrlProperty =
            BindableProperty.Create(nameof(SamlSessionUrl), typeof(string), typeof(SamAuthView));

        public static readonly BindableProperty AuthComplitedCommandProperty =
            BindableProperty.Create(nameof(AuthComplitedCommand), typeof(ICommand), typeof(SamAuthView));

        public SamAuthView()
        {
            // Created before any navigation, so OnNavigated always has a container to read from.
            Cookies = new CookieContainer();
            Navigated += OnNavigated;
        }

        public string SamlUrl { get => (string)GetValue(SamlUrlProperty); set => SetValue(SamlUrlProperty, value); }
        public string SamlSessionUrl { get => (string)GetValue(SamlSessionUrlProperty); set => SetValue(SamlSessionUrlProperty, value); }
        public ICommand AuthComplitedCommand { get => (ICommand)GetValue(AuthComplitedCommandProperty); set => SetValue(AuthComplitedCommandProperty, value); }

        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Returns early when no session URL is set, when the load failed, or when the URL lies
            // elsewhere. The prefix match ignores case, so a URL that differs from SamlSessionUrl
            // only in letter case still counts.
            if (string.IsNullOrEmpty(SamlSessionUrl) || e.Result != WebNavigationResult.Success ||
                !e.Url.StartsWith(SamlSessionUrl, System.StringComparison.OrdinalIgnoreCase))
                return;

            var cookies = Cookies.GetCookies(new System.Uri(SamlSessionUrl)).Cast<Cookie>().ToArray();
            // With no stored cookies the array is empty and the name is null; CanExecute decides
            // whether the command still runs with that.
            var args = new SamlAuthEventArgs(cookies, cookies.FirstOrDefault()?.Name);
            if (AuthComplitedCommand?.CanExecute(args) == true)
                AuthComplitedCommand.Execute(args);
        }
    }
}
