using System.Net;
using Java.Lang;
using VelbeRa.Fennofen.Core.RestClient;

namespace VelbeRa.Fennofen.Android.Services
{
    /// <summary>
    /// The proxy of the phone's network settings, which Android publishes as the http.proxyHost and
    /// http.proxyPort system properties; null when none is set. Read on each access, so a changed
    /// network setting applies to the next HTTP client built.
    /// </summary>
    public class AndroidHttpClientSettings : IHttpClientSettings
    {
        private const int DefaultProxyPort = 80;

        public WebProxy ProxySettings
        {
            get
            {
                var host = JavaSystem.GetProperty("http.proxyHost");
                if (string.IsNullOrWhiteSpace(host))
                {
                    return null;
                }

                var port = int.TryParse(JavaSystem.GetProperty("http.proxyPort"), out var p) ? p : DefaultProxyPort;
                return new WebProxy(host, port) { BypassProxyOnLocal = true };
            }
        }
    }
}
