/*
 * Configures the native Android WebView behind a Forms WebView: pinch zoom without on-screen
 * buttons, no extra windows, no universal access from file URLs. Page events are routed through
 * ProxyWebClient. When a CustomWebView's PDFUri changes, the PDF opens in an online document
 * viewer, and the page reloads once two seconds later.
 */
using Android.Content;
using Android.Graphics;
using AFWebView = Android.Webkit.WebView;
using VelbeRa.Fennofen.Forms.UI.CustomControls;
using Xamarin.Forms.Platform.Android;
using FormsWebView = Xamarin.Forms.WebView;
using System.Net;
using VelbeRa.Fennofen.Android.Renderers.WebView;
using System.Threading.Tasks;

namespace VelbeRa.Fennofen.Android.Renderers
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<FormsWebView> e)
        {
            base.OnElementChanged(e);

            // Nothing is configured when the element is being detached or the native view exposes
            // no settings.
            if (e.NewElement == null || Control.Settings == null)
            {
                return;
            }

            Control.Settings.AllowUniversalAccessFromFileURLs = false;

            // BuiltInZoomControls enables pinch gestures, and turning DisplayZoomControls off
            // hides the overlay zoom buttons that would otherwise come with it.
            Control.Settings.SetSupportZoom(true);
            Control.Settings.BuiltInZoomControls = true;
            Control.Settings.DisplayZoomControls = false;
            Control.Settings.SetSupportMultipleWindows(false);

            Control.SetWebViewClient(new ProxyWebClient(this));
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var customWebView = Element as CustomWebView;

            if(e.PropertyName == "PDFUri")
            {
                
                //The preferred way to open a PDF would be the native way, but this seems to be broken in the 6.x versions.
                var url = "https://docs.google.com/viewer?url=" + WebUtility.UrlEncode(customWebView.PDFUri) + "&embedded=true";
                Control.LoadUrl(url);
                // The reload runs on the synchronization context captured here, the UI thread that
                // WebView calls need, 2000 ms after the load starts, whether or not the first load
                // has finished.
                Task.Delay(2000).ContinueWith(task => { Control.Reload(); }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }
    }
}
