/*
 * Sends JSON requests to the Fennofen server and turns every failure into a FennofenApiException
 * that names the kind of failure. RestClient takes full addresses; ProfileBasedRestClient builds
 * them from the active profile's API address, adds its token, and reports refused tokens to
 * subscribers. Both share one HttpClient, whose proxy comes from HttpClientSettings (read from the
 * environment) plus credentials stored in the application settings. Every request passes through
 * SendRequest, which maps transport errors; Send then maps error statuses and unreadable answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Services.ApplicationSettingsService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.RestClient
{
    /// <summary>
    /// HTTP client for the Fennofen server. Requests are written as the server's DTO versions and
    /// answers of any version are read into the latest DTO classes; failures become
    /// FennofenApiException with the kind of failure.
    /// </summary>
    public class RestClient : IRestClient
    {
        /// <summary>The API's path below an installation's address.</summary>
        public const string ApiPath = "fennofen/api/";

        /// <summary>
        /// Read again by InitializeHttpClient each time the client is rebuilt.
        /// </summary>
        private readonly IHttpClientSettings _httpClientSettings;
        private readonly IApplicationSettingsService _applicationSettings;
        /// <summary>
        /// Replaced by InitializeHttpClient, so requests started afterwards use the new proxy.
        /// </summary>
        private HttpClient _httpClient;

        public RestClient(IHttpClientSettings httpClientSettings, IApplicationSettingsService applicationSettings)
        {
            _httpClientSettings = httpClientSettings;
            _applicationSettings = applicationSettings;
            InitializeHttpClient();
        }

        /// <summary>
        /// Copied into each HttpClient when it is built, so a change applies only to clients built
        /// later.
        /// </summary>
        public static TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>The address of an API route of the installation at apiUrl.</summary>
        public static string ApiUrl(string apiUrl, string path) => apiUrl.TrimEnd('/') + "/" + ApiPath + path;

        /// <summary>The current proxy with its stored credentials, or null without one.</summary>
        public static WebProxy Proxy(IHttpClientSettings httpClientSettings, IApplicationSettingsService applicationSettings)
        {
            var proxy = httpClientSettings?.ProxySettings;
            // Credentials are attached only when a username is stored; otherwise the proxy is used
            // without them.
            if (proxy != null && applicationSettings.HasProxyCredentials)
            {
                proxy.Credentials = new NetworkCredential(applicationSettings.ProxyUsername, applicationSettings.ProxyPassword);
            }

            return proxy;
        }

        /// <summary>Builds a new client with the current proxy and its stored credentials.</summary>
        public void InitializeHttpClient()
        {
            var proxy = Proxy(_httpClientSettings, _applicationSettings);
            // UseCookies is off so that cookies go only through the Cookie header Send writes, and
            // no container keeps them between calls.
            var handler = new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null, UseCookies = false };
            _httpClient = new HttpClient(handler) { Timeout = Timeout };
        }

        public Task<T> Get<T>(string url, string token = null, IEnumerable<Cookie> cookies = null, CancellationToken cancellationToken = default) where T : class =>
            Send<T>(HttpMethod.Get, url, null, token, cookies, cancellationToken);

        public Task<T> Post<T>(string url, object body, string token = null, CancellationToken cancellationToken = default) where T : class =>
            Send<T>(HttpMethod.Post, url, body, token, null, cancellationToken);

        public async Task<T> Send<T>(HttpMethod method, string url, object body, string token, IEnumerable<Cookie> cookies, CancellationToken cancellationToken) where T : class
        {
            // The body goes through the DTO converter rather than plain Json.NET, so it is written
            // in the server's DTO shape.
            var request = new HttpRequestMessage(method, url);
            if (body != null)
            {
                request.Content = new StringContent(DtoConfigurator.DtoConverter.DtoToJson(body), Encoding.UTF8, "application/json");
            }

            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.TryAddWithoutValidation("Authorization", Config.Oauth2HeaderPrefix + token);
            }

            // Cookies a=1 and b=2 become the single header "a=1; b=2".
            if (cookies != null && cookies.Any())
            {
                request.Headers.TryAddWithoutValidation("Cookie", string.Join("; ", cookies.Select(c => $"{c.Name}={c.Value}")));
            }

            using (var response = await SendRequest(request, cancellationToken).ConfigureAwait(false))
            {
                // The body is read before the status check so that Failure can take the server's
                // error message from it.
                var json = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw Failure((int)response.StatusCode, json);
                }

                try
                {
                    // An empty or whitespace body gives null rather than an error, so callers must
                    // allow a null result.
                    return string.IsNullOrWhiteSpace(json) ? null : DtoConfigurator.DtoConverter.JsonToDto<T>(json);
                }
                catch (JsonException e)
                {
                    throw new FennofenApiException(FennofenApiException.ErrorEnum.GenericWebApiException, null, e);
                }
            }
        }

        /// <summary>True when the address gives any HTTP answer in time (a refusal counts: the server is there).</summary>
        public async Task<bool> IsReachable(string url, TimeSpan timeout)
        {
            using (var cancellation = new CancellationTokenSource(timeout))
            {
                try
                {
                    // Any status, error codes included, returns true here, because SendRequest
                    // throws only when no answer arrives.
                    using (await SendRequest(new HttpRequestMessage(HttpMethod.Get, url), cancellation.Token).ConfigureAwait(false))
                    {
                        return true;
                    }
                }
                catch (FennofenApiException e)
                {
                    // A proxy demanding authentication counts as reachable; timeouts and network
                    // errors do not.
                    return e.ErrorType == FennofenApiException.ErrorEnum.ProxyAuthenticationRequired;
                }
                catch (Exception e) when (e is OperationCanceledException || e is ArgumentException || e is InvalidOperationException)
                {
                    // When this method's own timeout fires, the token is cancelled, so the
                    // cancellation passes through SendRequest and ends here as false.
                    return false;
                }
            }
        }

        private async Task<HttpResponseMessage> SendRequest(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                return await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException e) when (!cancellationToken.IsCancellationRequested)
            {
                throw new FennofenApiException(FennofenApiException.ErrorEnum.Timeout, null, e);
            }
            catch (HttpRequestException e)
            {
                // A proxy that refuses the tunnel reports its 407 only in the message.
                throw new FennofenApiException(e.Message.Contains("407")
                    ? FennofenApiException.ErrorEnum.ProxyAuthenticationRequired
                    : FennofenApiException.ErrorEnum.NetworkConnection, null, e);
            }
        }

        /// <summary>The error of a refused request, with the server's message when it sent one.</summary>
        private static FennofenApiException Failure(int statusCode, string json)
        {
            string message = null;
            try
            {
                // An error body that is not valid JSON leaves the message null; the status code
                // still decides the error kind.
                message = string.IsNullOrWhiteSpace(json) ? null : DtoConfigurator.DtoConverter.JsonToDto<ErrorResponse>(json)?.ErrorMessage;
            }
            catch (JsonException)
            {
            }

            return new FennofenApiException(FennofenApiException.FromStatusCode(statusCode), message) { StatusCode = statusCode };
        }
    }

    /// <summary>
    /// The client of the active profile: its server's API, its bearer token. A refused token is
    /// reported through OnTokenExpired and fails the call with the message "Unauthorized".
    /// </summary>
    public class ProfileBasedRestClient : RestClient, IProfileBasedRestClient
    {
        private readonly IProfileService _profileService;
        /// <summary>
        /// Published only through AsObservable, so subscribers can listen but cannot push profiles
        /// into it.
        /// </summary>
        private readonly Subject<Profile> _tokenExpired = new Subject<Profile>();

        public ProfileBasedRestClient(IHttpClientSettings httpClientSettings, IApplicationSettingsService applicationSettings, IProfileService profileService)
            : base(httpClientSettings, applicationSettings)
        {
            _profileService = profileService;
        }

        public IObservable<Profile> OnTokenExpired => _tokenExpired.AsObservable();

        /// <summary>path is below the API, e.g. "user/setup".</summary>
        public Task<T> Get<T>(string path, CancellationToken cancellationToken = default) where T : class =>
            Send<T>(HttpMethod.Get, path, null, cancellationToken);

        public Task<T> Post<T>(string path, object body, CancellationToken cancellationToken = default) where T : class =>
            Send<T>(HttpMethod.Post, path, body, cancellationToken);

        /// <summary>
        /// Cookies are never sent on this path, and the path must be relative to the API root.
        /// </summary>
        public async Task<T> Send<T>(HttpMethod method, string path, object body, CancellationToken cancellationToken = default) where T : class
        {
            // The profile is captured once, so the subscriber hears about the profile whose token
            // was refused even if the current profile changes during the call.
            var profile = _profileService.CurrentProfile ?? throw new NoActiveProfileException();
            try
            {
                return await Send<T>(method, ApiUrl(profile.ApiInfo.ApiUrl, path), body, profile.ProfileInfo.Token, null, cancellationToken).ConfigureAwait(false);
            }
            catch (FennofenApiException e) when (e.ErrorType == FennofenApiException.ErrorEnum.Unauthorized)
            {
                // Subject delivers synchronously, so subscribers run on the request's thread
                // before the caller sees the exception.
                _tokenExpired.OnNext(profile);
                throw new FennofenApiException(FennofenApiException.ErrorEnum.Unauthorized, "Unauthorized", e) { StatusCode = e.StatusCode };
            }
        }
    }

    /// <summary>The proxy of the environment (HTTPS_PROXY or HTTP_PROXY); null when there is none.</summary>
    public class HttpClientSettings : IHttpClientSettings
    {
        public WebProxy ProxySettings
        {
            get
            {
                // HTTPS_PROXY wins when both are set, and a new WebProxy is built on every read,
                // so credentials set on one do not carry over to the next.
                var address = Environment.GetEnvironmentVariable("HTTPS_PROXY") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
                return string.IsNullOrWhiteSpace(address) ? null : new WebProxy(address) { BypassProxyOnLocal = true };
            }
        }
    }
}
