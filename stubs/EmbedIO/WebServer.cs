// Stands in for EmbedIO 3.x (WebServer, options, modules, state): a real HTTP server on System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace EmbedIO
{
    public enum HttpVerbs { Any, Delete, Get, Head, Options, Patch, Post, Put }

    /// <summary>Both modes run on System.Net.HttpListener here.</summary>
    public enum HttpListenerMode { EmbedIO, Microsoft }

    public enum WebServerState { Created, Loading, Listening, Stopped }

    public class WebServerStateChangedEventArgs : EventArgs
    {
        public WebServerStateChangedEventArgs(WebServerState oldState, WebServerState newState) { OldState = oldState; NewState = newState; }
        public WebServerState OldState { get; }
        public WebServerState NewState { get; }
    }

    public delegate void WebServerStateChangedEventHandler(object sender, WebServerStateChangedEventArgs e);

    public class WebServerOptions
    {
        public List<string> UrlPrefixes { get; } = new List<string>();
        public HttpListenerMode Mode { get; set; }

        public WebServerOptions WithUrlPrefix(string urlPrefix) { UrlPrefixes.Add(urlPrefix.EndsWith("/") ? urlPrefix : urlPrefix + "/"); return this; }
        public WebServerOptions WithUrlPrefixes(params string[] urlPrefixes) { foreach (var p in urlPrefixes) WithUrlPrefix(p); return this; }
        public WebServerOptions WithMode(HttpListenerMode mode) { Mode = mode; return this; }
    }

    /// <summary>
    /// Serves each request through its modules in the order they were added: the first module whose
    /// base route covers the path and that handles the request answers; otherwise 404.
    /// </summary>
    public class WebServer : IDisposable
    {
        private readonly List<IWebModule> _modules = new List<IWebModule>();
        private readonly HttpListener _listener = new HttpListener();
        private WebServerState _state = WebServerState.Created;

        public WebServer(Action<WebServerOptions> configure)
        {
            Options = new WebServerOptions();
            configure(Options);
        }

        public WebServerOptions Options { get; }

        public event WebServerStateChangedEventHandler StateChanged;

        public WebServerState State
        {
            get => _state;
            private set
            {
                if (_state == value) return;
                var old = _state;
                _state = value;
                StateChanged?.Invoke(this, new WebServerStateChangedEventArgs(old, value));
            }
        }

        public WebServer WithModule(IWebModule module)
        {
            if (State != WebServerState.Created) throw new InvalidOperationException("Modules can only be added before the server starts.");
            _modules.Add(module);
            return this;
        }

        /// <summary>Starts serving without waiting; Dispose stops it.</summary>
        public void Start(CancellationToken cancellationToken = default) => _ = RunAsync(cancellationToken);

        public async Task RunAsync(CancellationToken cancellationToken = default)
        {
            State = WebServerState.Loading;
            foreach (var prefix in Options.UrlPrefixes) _listener.Prefixes.Add(prefix);
            _listener.Start();
            State = WebServerState.Listening;
            using (cancellationToken.Register(Stop))
            {
                try
                {
                    while (_listener.IsListening)
                    {
                        var listenerContext = await _listener.GetContextAsync().ConfigureAwait(false);
                        _ = Task.Run(() => HandleContextAsync(new ListenerHttpContext(listenerContext, cancellationToken)));
                    }
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    // Stop() ends the pending GetContextAsync with an exception; that is the normal way out.
                }
                finally
                {
                    State = WebServerState.Stopped;
                }
            }
        }

        private async Task HandleContextAsync(ListenerHttpContext context)
        {
            try
            {
                var path = context.RequestedPath;
                foreach (var module in _modules)
                {
                    var subPath = Routing.RouteMatcher.SubPath(module.BaseRoute, path);
                    if (subPath == null) continue;
                    context.RequestedPath = subPath;
                    await module.HandleRequestAsync(context).ConfigureAwait(false);
                    if (context.IsHandled) break;
                }

                if (!context.IsHandled)
                    throw HttpException.NotFound();
            }
            catch (HttpException e)
            {
                // HTTP errors, including the 404 above, go out as plain text holding only the
                // exception message, unlike EmbedIO, whose default HTTP exception handler answers
                // with an HTML page.
                await SendErrorAsync(context, e.StatusCode, e.Message);
            }
            catch (Exception e)
            {
                // Any other exception becomes a plain-text 500 carrying its message, unlike
                // EmbedIO, whose default exception handler sends an HTML error page.
                await SendErrorAsync(context, 500, e.Message);
            }
            finally
            {
                try { context.Response.OutputStream.Close(); } catch (Exception) { }
            }
        }

        private static async Task SendErrorAsync(ListenerHttpContext context, int statusCode, string message)
        {
            try
            {
                context.Response.StatusCode = statusCode;
                await context.SendStringAsync(message ?? string.Empty, "text/plain", System.Text.Encoding.UTF8);
            }
            catch (Exception)
            {
                // The response may already be under way; nothing more can be sent.
            }
        }

        private void Stop()
        {
            if (_listener.IsListening) _listener.Stop();
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
            State = WebServerState.Stopped;
        }
    }

    public class HttpException : Exception
    {
        public HttpException(int statusCode, string message = null) : base(message ?? ((HttpStatusCode)statusCode).ToString()) { StatusCode = statusCode; }

        public int StatusCode { get; }

        public static HttpException NotFound(string message = null) => new HttpException(404, message);
        public static HttpException BadRequest(string message = null) => new HttpException(400, message);
    }
}
