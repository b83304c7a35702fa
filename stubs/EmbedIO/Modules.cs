// Stands in for EmbedIO 3.x modules: IWebModule, WebModuleBase, the routing attribute and matcher, and the
// WithWebApi/WithEmbeddedResources builders.
using System;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using EmbedIO.Files;
using EmbedIO.WebApi;

namespace EmbedIO
{
    public interface IWebModule
    {
        /// <summary>The URL path this module serves, e.g. "/" or "/api".</summary>
        string BaseRoute { get; }
        Task HandleRequestAsync(IHttpContext context);
    }

    public abstract class WebModuleBase : IWebModule
    {
        protected WebModuleBase(string baseRoute) { BaseRoute = Routing.RouteMatcher.NormalizeBase(baseRoute); }

        public string BaseRoute { get; }

        public Task HandleRequestAsync(IHttpContext context) => OnRequestAsync(context);

        protected abstract Task OnRequestAsync(IHttpContext context);
    }

    public static class WebServerExtensions
    {
        public static WebServer WithWebApi(this WebServer server, string baseRoute, Action<WebApiModule> configure)
        {
            var module = new WebApiModule(baseRoute);
            configure(module);
            return server.WithModule(module);
        }

        /// <summary>Serves the assembly's embedded resources whose names start with pathPrefix (see ResourceFileProvider).</summary>
        public static WebServer WithEmbeddedResources(this WebServer server, string baseRoute, Assembly assembly, string pathPrefix, Action<FileModule> configure = null)
        {
            var module = new FileModule(baseRoute, new ResourceFileProvider(assembly, pathPrefix));
            configure?.Invoke(module);
            return server.WithModule(module);
        }
    }
}

namespace EmbedIO.Routing
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class RouteAttribute : Attribute
    {
        public RouteAttribute(HttpVerbs verb, string route)
        {
            Verb = verb;
            Route = route;
        }

        public HttpVerbs Verb { get; }
        public string Route { get; }
    }

    internal static class RouteMatcher
    {
        public static string NormalizeBase(string route)
        {
            route = "/" + (route ?? string.Empty).Trim('/');
            return route;
        }

        /// <summary>The part of path below baseRoute ("/" for the base itself), or null when baseRoute does not cover path.</summary>
        public static string SubPath(string baseRoute, string path)
        {
            if (baseRoute == "/") return path;
            if (path.Equals(baseRoute, StringComparison.OrdinalIgnoreCase)) return "/";
            return path.StartsWith(baseRoute + "/", StringComparison.OrdinalIgnoreCase) ? path.Substring(baseRoute.Length) : null;
        }

        /// <summary>
        /// Turns "/item/{id}/{name?}" into a regex with one named group per parameter; a parameter matches one
        /// path segment, a "?" makes it optional.
        /// </summary>
        public static Regex Compile(string template)
        {
            var pattern = new StringBuilder("^");
            foreach (var segment in template.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parameter = Regex.Match(segment, @"^\{(\w+)(\?)?\}$");
                if (!parameter.Success)
                    pattern.Append('/').Append(Regex.Escape(segment));
                else if (parameter.Groups[2].Success)
                    pattern.Append($"(?:/(?<{parameter.Groups[1].Value}>[^/]+))?");
                else
                    pattern.Append($"/(?<{parameter.Groups[1].Value}>[^/]+)");
            }
            return new Regex(pattern.Append("/?$").ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
    }
}
