using System.Windows.Input;
using Newtonsoft.Json;
using VelbeRa.Fennofen.Forms.Data.Models;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.HybridWebView
{
    /// <summary>
    /// Web view hosting a page of the embedded web app. SourceUrl loads the page; each Message set
    /// is posted to the page (window.onAppMessage), those set while it loads once it has loaded.
    /// Command runs when the page has loaded and when the page calls back through the platform's
    /// JavaScript bridge (with the data it sends).
    /// </summary>
    public class HybridWebView : WebView
    {
        public static readonly BindableProperty SourceUrlProperty =
            BindableProperty.Create(nameof(SourceUrl), typeof(string), typeof(HybridWebView), null,
                propertyChanged: (b, o, n) => ((HybridWebView)b).Source = string.IsNullOrEmpty((string)n) ? null : new UrlWebViewSource { Url = (string)n });

        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(WebViewMessage), typeof(HybridWebView), null,
                propertyChanged: (b, o, n) => ((HybridWebView)b).PostMessage((WebViewMessage)n));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(HybridWebView));

        private readonly System.Collections.Generic.List<WebViewMessage> _pending = new System.Collections.Generic.List<WebViewMessage>();
        private bool _isLoaded;

        public HybridWebView()
        {
            Navigated += (s, e) =>
            {
                _isLoaded = e.Result == WebNavigationResult.Success;
                if (_isLoaded)
                {
                    // Messages set while the page was loading are delivered in their order.
                    var pending = _pending.ToArray();
                    _pending.Clear();
                    foreach (var message in pending)
                        PostMessage(message);
                }

                InvokeAction(null);
            };
        }

        public string SourceUrl
        {
            get => (string)GetValue(SourceUrlProperty);
            set => SetValue(SourceUrlProperty, value);
        }

        public WebViewMessage Message
        {
            get => (WebViewMessage)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>Called by the page (through the platform bridge) or when it has loaded.</summary>
        public void InvokeAction(string data)
        {
            if (Command?.CanExecute(data) == true)
                Command.Execute(data);
        }

        private void PostMessage(WebViewMessage message)
        {
            if (message == null)
                return;
            if (!_isLoaded)
            {
                _pending.Add(message);
                return;
            }

            var json = JsonConvert.SerializeObject(message);
            Device.BeginInvokeOnMainThread(() => EvaluateJavaScriptAsync($"window.onAppMessage && window.onAppMessage({json});"));
        }
    }
}
