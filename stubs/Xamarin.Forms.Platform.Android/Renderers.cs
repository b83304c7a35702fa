// Stand-in for the renderer base classes of Xamarin.Forms.Platform.Android (VisualElementRenderer, ViewRenderer,
// WebViewRenderer + FormsWebViewClient, ListViewRenderer, CellRenderer/ViewCellRenderer, AppCompat.NavigationPageRenderer,
// ColorExtensions): they tie a Forms element to a native stand-in view and pass its changes on, without drawing.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Content;
using Android.Webkit;
using Xamarin.Forms.Internals;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) => self.IsDefault ? AColor.Transparent
            : new AColor((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));

        public static Color ToColor(this AColor color) => Color.FromRgba(color.R, color.G, color.B, color.A);
    }

    public class FormsViewGroup : AViewGroup
    {
        public FormsViewGroup(Context context) : base(context) { }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        AView IVisualElementRenderer.View => this;
        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        public void SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            // In this stub only the PropertyChanged handler moves and ElementChanged is raised.
            // Android's VisualElementRenderer also sets up a tracker and a packager for layout and
            // child renderers.
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        /// <summary>Makes the native view this renderer shows (its only child).</summary>
        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            if (control != null) AddView(control);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected virtual AWebView CreateNativeControl() => new AWebView(Context);
        protected internal IWebViewController ElementController => Element;

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement is IWebViewController old)
            {
                old.EvaluateJavaScriptRequested -= OnEvaluateJavaScriptRequested;
                old.ReloadRequested -= OnReloadRequested;
            }
            if (e.NewElement == null) return;
            if (Control == null)
            {
                var webView = CreateNativeControl();
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                webView.SetWebViewClient(new FormsWebViewClient(this));
                SetNativeControl(webView);
            }
            // This stub wires only script and reload requests. Android's renderer also answers the
            // element's Eval, GoBack and GoForward requests.
            ElementController.EvaluateJavaScriptRequested += OnEvaluateJavaScriptRequested;
            ElementController.ReloadRequested += OnReloadRequested;
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName) Load();
        }

        private void Load()
        {
            switch (Element?.Source)
            {
                case UrlWebViewSource url when !string.IsNullOrEmpty(url.Url):
                    Control.LoadUrl(url.Url);
                    break;
                case HtmlWebViewSource html:
                    // HTML goes in here as an escaped data: URL, and the source's BaseUrl is
                    // ignored. Android's renderer loads it with LoadDataWithBaseURL, so relative
                    // links resolve against that base.
                    Control.LoadUrl("data:text/html," + Uri.EscapeDataString(html.Html ?? ""));
                    break;
            }
        }

        private void OnReloadRequested(object sender, EventArgs e) => Control?.Reload();

        private Task<string> OnEvaluateJavaScriptRequested(string script)
        {
            var result = new TaskCompletionSource<string>();
            Control.EvaluateJavascript(script, new JavascriptResult(result));
            return result.Task;
        }

        private sealed class JavascriptResult : Java.Lang.Object, IValueCallback
        {
            private readonly TaskCompletionSource<string> _source;
            public JavascriptResult(TaskCompletionSource<string> source) { _source = source; }
            public void OnReceiveValue(Java.Lang.Object value) => _source.TrySetResult(value?.ToString());
        }
    }

    /// <summary>Tells the Forms WebView where its native page goes (Navigating/Navigated).</summary>
    public class FormsWebViewClient : WebViewClient
    {
        private readonly WebViewRenderer _renderer;

        public FormsWebViewClient(WebViewRenderer renderer) { _renderer = renderer ?? throw new ArgumentNullException(nameof(renderer)); }

        public override bool ShouldOverrideUrlLoading(AWebView view, string url)
        {
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            _renderer.ElementController?.SendNavigating(args);
            return args.Cancel;
        }

        public override void OnPageFinished(AWebView view, string url)
        {
            // This stub always reports Success and leaves the element's Source as it was.
            // Android's client reports Failure after a load error and sets Source to the finished
            // URL.
            _renderer.ElementController?.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success));
            base.OnPageFinished(view, url);
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null) SetNativeControl(new global::Android.Widget.ListView(Context));
        }
    }

    /// <summary>Makes the native row of a Forms cell and passes the cell's property changes on.</summary>
    public class CellRenderer : IRegisterable
    {
        public Cell Cell { get; private set; }

        public AView GetCell(Cell item, AView convertView, AViewGroup parent, Context context)
        {
            if (Cell != null) Cell.PropertyChanged -= OnCellPropertyChanged;
            Cell = item;
            item.PropertyChanged += OnCellPropertyChanged;
            return GetCellCore(item, convertView, parent, context);
        }

        protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context) =>
            convertView ?? new global::Android.Widget.LinearLayout(context) { ContentDescription = item.AutomationId };

        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class ViewCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context)
        {
            var row = base.GetCellCore(item, convertView, parent, context);
            row.ContentDescription = (item as ViewCell)?.View?.AutomationId ?? item.AutomationId;
            return row;
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// This renderer is empty, so no page stack or toolbar is shown, unlike Android's AppCompat
    /// renderer.
    /// </summary>
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer(Context context) : base(context) { }
    }
}
