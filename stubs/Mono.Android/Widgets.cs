// Stand-in for Android.Widget and Android.Webkit of Mono.Android: text views that keep their text, and a web view
// that says which page it would show and which script it would run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context) { }
        protected TextView(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Text
        {
            get => _text;
            set
            {
                var old = _text;
                _text = value ?? "";
                if (old != _text) TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, old.Length, _text.Length));
            }
        }

        public string Hint { get; set; }
        public Color CurrentTextColor { get; private set; } = Color.Black;
        public float TextSize { get; set; } = 14;
        public Typeface Typeface { get; set; } = Typeface.Default;
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public void SetTextColor(Color color) => CurrentTextColor = color;
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = TypedValue.ApplyDimension(unit, size, Context.Resources.DisplayMetrics);
        /// <summary>
        /// The style argument is ignored here, while Android applies bold or italic on top of the
        /// typeface.
        /// </summary>
        public void SetTypeface(Typeface typeface, TypefaceStyle style = TypefaceStyle.Normal) => Typeface = typeface;
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2 }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Clickable = true; }
        public EditText(Context context, IAttributeSet attrs) : this(context) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }
        protected EditText(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int SelectionStart { get; private set; }
        /// <summary>
        /// Android throws Java.Lang.IndexOutOfBoundsException for an index outside the text; this
        /// stub throws the .NET IndexOutOfRangeException.
        /// </summary>
        public void SetSelection(int index) => SelectionStart = index >= 0 && index <= Text.Length ? index : throw new IndexOutOfRangeException("setSelection " + index + " out of range");
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : this(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ScaleType Scale { get; set; }
        public enum ScaleType { Center, CenterCrop, CenterInside, FitCenter, FitXy }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context) { }
        public Orientation Orientation { get; set; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public float Weight { get; set; }
        }
    }

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class AbsListView : ViewGroup
    {
        public AbsListView(Context context) : base(context) { }
        public event EventHandler<RecyclerEventArgs> Recycler;

        /// <summary>What the list does when a row scrolls off and its view is kept for reuse.</summary>
        protected void OnMovedToScrapHeap(View view) => Recycler?.Invoke(this, new RecyclerEventArgs(view));

        public class RecyclerEventArgs : EventArgs
        {
            public RecyclerEventArgs(View view) { View = view; }
            public View View { get; }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
    }

    public class NumberPicker : LinearLayout
    {
        public NumberPicker(Context context) : base(context) { }
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context) { }
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public interface IValueCallback { void OnReceiveValue(Java.Lang.Object value); }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool AllowFileAccess { get; set; } = true;
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool SupportZoom { get; private set; } = true;
        public bool SupportMultipleWindows { get; private set; }
        public void SetSupportZoom(bool support) => SupportZoom = support;
        public void SetSupportMultipleWindows(bool support) => SupportMultipleWindows = support;
    }

    public class HttpAuthHandler : Java.Lang.Object
    {
        public string Answer { get; private set; }
        public void Proceed(string username, string password) => Answer = "proceed as " + username;
        public void Cancel() => Answer = "cancel";
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnPageStarted(WebView view, string url, Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm) => handler?.Cancel();
    }

    public class WebChromeClient : Java.Lang.Object { }

    /// <summary>
    /// A web view on the text phone: it says which page it opens and which script it runs (whose result is the
    /// JavaScript "null", no page running here), and keeps the objects exposed to page script so a caller can
    /// play the page's side through <see cref="InvokeFromPage"/>.
    /// </summary>
    public class WebView : ViewGroup
    {
        private WebViewClient _client = new WebViewClient();
        private readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();

        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context) { }
        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }
        protected WebView(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public static bool WebContentsDebuggingEnabled { get; private set; }
        public static void SetWebContentsDebuggingEnabled(bool enabled) => WebContentsDebuggingEnabled = enabled;

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public bool IsDestroyed { get; private set; }
        public WebViewClient WebViewClient => _client;

        public void SetWebViewClient(WebViewClient client) => _client = client ?? new WebViewClient();
        /// <summary>
        /// The chrome client is dropped in this stub, while Android keeps it and calls it for page
        /// events.
        /// </summary>
        public void SetWebChromeClient(WebChromeClient client) { }

        public void LoadUrl(string url)
        {
            // Android does not call ShouldOverrideUrlLoading for a LoadUrl made by the app, and it
            // reports page start and finish later and asynchronously; this stub asks the client
            // first and calls both callbacks before returning.
            if (_client.ShouldOverrideUrlLoading(this, url)) return;
            Url = url;
            App.Application.Say("web view opens " + url);
            _client.OnPageStarted(this, url, null);
            _client.OnPageFinished(this, url);
        }

        public void Reload() { if (Url != null) LoadUrl(Url); }
        /// <summary>
        /// No history is kept here, so CanGoBack is always false and GoBack does nothing.
        /// </summary>
        public bool CanGoBack() => false;
        public void GoBack() { }
        public void StopLoading() { }
        public virtual void Destroy() => IsDestroyed = true;

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            App.Application.Say("web view runs script: " + script);
            resultCallback?.OnReceiveValue(new Java.Lang.String("null"));
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => _interfaces[interfaceName] = obj;
        public void RemoveJavascriptInterface(string interfaceName) => _interfaces.Remove(interfaceName);

        /// <summary>What page script does with window.&lt;name&gt;.&lt;method&gt;(arg): calls the exported method.</summary>
        public bool InvokeFromPage(string interfaceName, string method, string argument)
        {
            if (!_interfaces.TryGetValue(interfaceName, out var target)) return false;
            var m = target.GetType().GetMethods().FirstOrDefault(x => x.GetCustomAttribute<JavascriptInterfaceAttribute>() != null
                && (x.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? x.Name) == method);
            if (m == null) return false;
            m.Invoke(target, new object[] { argument });
            return true;
        }
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object { }
}

namespace Java.Lang
{
    public sealed class String : Object
    {
        private readonly string _value;
        public String(string value) { _value = value; }
        public override string ToString() => _value;
    }
}
