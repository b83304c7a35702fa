using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Trace.View
{
    /// <summary>
    /// A web view that loads a page shipped with the app (Uri, relative to the platform's asset folder) and takes
    /// "Method|data" messages back from it; the platform renderer hands each one to InvokeAction.
    /// </summary>
    public class HybridWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(HybridWebView), default(string));

        // Scripts for platforms that pass them as messages instead of evaluating them (UWP).
        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(string), typeof(HybridWebView), default(string));

        private readonly Dictionary<string, Action<string>> _actions = new Dictionary<string, Action<string>>();

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public void RegisterAction(string name, Action<string> action)
        {
            _actions[name] = action;
        }

        /// <summary>
        /// Runs the action the page names in its "Method|data" message on the main thread; messages naming no
        /// registered action are dropped.
        /// </summary>
        public void InvokeAction(string message)
        {
            if (string.IsNullOrEmpty(message) || message.IndexOf('|') < 0)
            {
                return;
            }

            message.Decode(out var method, out var data);
            if (_actions.TryGetValue(method, out var action))
            {
                Device.BeginInvokeOnMainThread(() => action(data));
            }
        }

        public void Cleanup()
        {
            _actions.Clear();
        }
    }
}
