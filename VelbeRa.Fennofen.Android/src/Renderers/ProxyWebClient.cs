using Android.Graphics;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using VelbeRa.Fennofen.Core;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Services.ApplicationSettingsService;
using VelbeRa.Fennofen.Core.RestClient;

namespace VelbeRa.Fennofen.Android.Renderers
{
    /// <summary>
    /// Web view client that answers the HTTP authentication challenges of the phone's proxy with
    /// the proxy credentials stored in application settings.
    /// </summary>
    public class ProxyWebClient : FormsWebViewClient
    {
        public ProxyWebClient(WebViewRenderer renderer) : base(renderer)
        {

        }

        /// <summary>
        /// Settings are resolved on every challenge, so changed credentials apply without
        /// recreating the client.
        /// </summary>
        public override void OnReceivedHttpAuthRequest(global::Android.Webkit.WebView view, HttpAuthHandler handler, string host, string realm)
        {
            //Read in of stored proxy credentials to authenticate the web request with the proxy.
            IApplicationSettingsService settings = AppContainer.Resolve<IApplicationSettingsService>();

            // Only the phone's proxy gets the stored proxy credentials; without them, a handler or
            // a proxy, and for any other server, the base client handles the challenge.
            var proxy = AppContainer.Resolve<IHttpClientSettings>().ProxySettings;
            if (settings.HasProxyCredentials && handler != null && string.Equals(proxy?.Address?.Host, host, System.StringComparison.OrdinalIgnoreCase))
            {
                handler.Proceed(settings.ProxyUsername, settings.ProxyPassword);
            }
            else
            {
                //Cancel and show the default error page.
                base.OnReceivedHttpAuthRequest(view, handler, host, realm);
            }
        }
    }
}
