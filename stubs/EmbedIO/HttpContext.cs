// Stands in for EmbedIO 3.x IHttpContext/IHttpRequest/IHttpResponse and HttpContextExtensions, over HttpListenerContext.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace EmbedIO
{
    public interface IHttpRequest
    {
        Uri Url { get; }
        string HttpMethod { get; }
        HttpVerbs HttpVerb { get; }
        NameValueCollection Headers { get; }
        NameValueCollection QueryString { get; }
        string ContentType { get; }
        Encoding ContentEncoding { get; }
        bool HasEntityBody { get; }
        Stream InputStream { get; }
    }

    public interface IHttpResponse
    {
        int StatusCode { get; set; }
        string ContentType { get; set; }
        long ContentLength64 { get; set; }
        WebHeaderCollection Headers { get; }
        Stream OutputStream { get; }
    }

    /// <summary>
    /// This stub's context has only these members, while EmbedIO's IHttpContext also exposes
    /// endpoints, user, session, items and more.
    /// </summary>
    public interface IHttpContext
    {
        IHttpRequest Request { get; }
        IHttpResponse Response { get; }
        /// <summary>The URL path below the handling module's base route, unescaped, starting with '/'.</summary>
        string RequestedPath { get; }
        CancellationToken CancellationToken { get; }
        bool IsHandled { get; }
        void SetHandled();
    }

    internal sealed class ListenerHttpContext : IHttpContext, IHttpRequest, IHttpResponse
    {
        private readonly HttpListenerRequest _request;
        private readonly HttpListenerResponse _response;

        public ListenerHttpContext(HttpListenerContext context, CancellationToken cancellationToken)
        {
            _request = context.Request;
            _response = context.Response;
            CancellationToken = cancellationToken;
            RequestedPath = Uri.UnescapeDataString(_request.Url.AbsolutePath);
            Enum.TryParse(_request.HttpMethod, true, out HttpVerbs verb);
            HttpVerb = verb;
        }

        public IHttpRequest Request => this;
        public IHttpResponse Response => this;
        public string RequestedPath { get; set; }
        public CancellationToken CancellationToken { get; }
        public bool IsHandled { get; private set; }
        public void SetHandled() => IsHandled = true;

        public Uri Url => _request.Url;
        public string HttpMethod => _request.HttpMethod;
        public HttpVerbs HttpVerb { get; }
        NameValueCollection IHttpRequest.Headers => _request.Headers;
        public NameValueCollection QueryString => _request.QueryString;
        string IHttpRequest.ContentType => _request.ContentType;
        Encoding IHttpRequest.ContentEncoding => _request.ContentEncoding ?? Encoding.UTF8;
        public bool HasEntityBody => _request.HasEntityBody;
        public Stream InputStream => _request.InputStream;

        public int StatusCode { get => _response.StatusCode; set => _response.StatusCode = value; }
        string IHttpResponse.ContentType { get => _response.ContentType; set => _response.ContentType = value; }
        public long ContentLength64 { get => _response.ContentLength64; set => _response.ContentLength64 = value; }
        WebHeaderCollection IHttpResponse.Headers => _response.Headers;
        public Stream OutputStream => _response.OutputStream;
    }

    public static class HttpContextExtensions
    {
        /// <summary>The request body as text, decoded with the request's encoding (UTF-8 when none is given).</summary>
        public static async Task<string> GetRequestBodyAsStringAsync(this IHttpContext context)
        {
            if (!context.Request.HasEntityBody) return string.Empty;
            using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding ?? Encoding.UTF8))
                return await reader.ReadToEndAsync().ConfigureAwait(false);
        }

        /// <summary>The request body parsed as JSON; 400 when it is not valid JSON for T.</summary>
        public static async Task<T> GetRequestDataAsync<T>(this IHttpContext context)
        {
            var body = await context.GetRequestBodyAsStringAsync().ConfigureAwait(false);
            try
            {
                return JsonConvert.DeserializeObject<T>(body);
            }
            catch (JsonException e)
            {
                throw HttpException.BadRequest(e.Message);
            }
        }

        public static async Task SendStringAsync(this IHttpContext context, string content, string contentType, Encoding encoding)
        {
            var bytes = encoding.GetBytes(content ?? string.Empty);
            context.Response.ContentType = contentType + "; charset=" + encoding.WebName;
            await context.SendBytesAsync(bytes).ConfigureAwait(false);
        }

        /// <summary>Sends the data as JSON; property names stay as declared (PascalCase), a string becomes a JSON string.</summary>
        public static Task SendDataAsync(this IHttpContext context, object data)
            => context.SendStringAsync(JsonConvert.SerializeObject(data), "application/json", Encoding.UTF8);

        internal static async Task SendBytesAsync(this IHttpContext context, byte[] bytes)
        {
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length, context.CancellationToken).ConfigureAwait(false);
            context.SetHandled();
        }
    }
}
