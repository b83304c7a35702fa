using Android.Graphics;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using VelbeRa.Fennofen.Core;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Services.ApplicationSettingsService;

namespace VelbeRa.Fennofen.Android.Renderers
{
    /// <summary>
    /// Web view client that answers HTTP authentication challenges, such as a proxy's, with
    /// credentials stored in application settings.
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

            // Without stored credentials or a handler, the base client handles the challenge.
            if (settings.HasProxyCredentials && handler != null)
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
