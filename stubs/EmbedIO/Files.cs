// Stands in for EmbedIO 3.x file serving: FileModule over an IFileProvider, with ResourceFileProvider for embedded resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace EmbedIO.Files
{
    public interface IFileProvider
    {
        /// <summary>The content at urlPath ("/dir/file.ext"), or null when there is none.</summary>
        Stream OpenFile(string urlPath);
    }

    /// <summary>
    /// Maps "/dir/file.ext" to the embedded resource "pathPrefix.dir.file.ext", as the build names embedded files
    /// (folder separators become dots).
    /// </summary>
    public class ResourceFileProvider : IFileProvider
    {
        private readonly Dictionary<string, string> _names;

        public ResourceFileProvider(Assembly assembly, string pathPrefix)
        {
            Assembly = assembly;
            PathPrefix = pathPrefix.TrimEnd('.');
            _names = assembly.GetManifestResourceNames()
                .Where(n => n.StartsWith(PathPrefix + ".", StringComparison.Ordinal))
                .ToDictionary(n => n.Substring(PathPrefix.Length + 1), StringComparer.OrdinalIgnoreCase);
        }

        public Assembly Assembly { get; }
        public string PathPrefix { get; }

        /// <summary>Tries the path as is, then with folder names made identifiers as the build does ("1-x" → "_1_x").</summary>
        public Stream OpenFile(string urlPath)
        {
            var parts = urlPath.Trim('/').Split('/');
            var mangled = parts.Take(parts.Length - 1).Select(f => Regex.Replace(f, @"[^\p{L}\p{Nd}_]", "_"))
                .Select(f => f.Length > 0 && char.IsDigit(f[0]) ? "_" + f : f).Concat(new[] { parts[parts.Length - 1] });
            return _names.TryGetValue(string.Join(".", parts), out var name) || _names.TryGetValue(string.Join(".", mangled), out name)
                ? Assembly.GetManifestResourceStream(name)
                : null;
        }
    }

    /// <summary>Answers GET/HEAD requests with the provider's files; a folder path gets its DefaultDocument.</summary>
    public class FileModule : WebModuleBase
    {
        /// <summary>
        /// Only these extensions get a MIME type in this stub, and every other file goes out as
        /// application/octet-stream, unlike EmbedIO, whose MIME table covers far more extensions.
        /// </summary>
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".html"] = "text/html", [".htm"] = "text/html", [".js"] = "application/javascript", [".mjs"] = "application/javascript",
            [".css"] = "text/css", [".json"] = "application/json", [".map"] = "application/json", [".txt"] = "text/plain",
            [".svg"] = "image/svg+xml", [".png"] = "image/png", [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg",
            [".gif"] = "image/gif", [".ico"] = "image/x-icon", [".webp"] = "image/webp", [".woff"] = "font/woff",
            [".woff2"] = "font/woff2", [".ttf"] = "font/ttf", [".otf"] = "font/otf",
        };

        public FileModule(string baseRoute, IFileProvider provider) : base(baseRoute) { Provider = provider; }

        public IFileProvider Provider { get; }
        public string DefaultDocument { get; set; } = "index.html";

        protected override async Task OnRequestAsync(IHttpContext context)
        {
            var verb = context.Request.HttpVerb;
            if (verb != HttpVerbs.Get && verb != HttpVerbs.Head) return;

            var path = context.RequestedPath;
            var stream = Provider.OpenFile(path);
            if (stream == null && DefaultDocument != null)
            {
                path = path.TrimEnd('/') + "/" + DefaultDocument;
                stream = Provider.OpenFile(path);
            }
            if (stream == null) return;

            using (stream)
            {
                context.Response.ContentType = MimeTypes.TryGetValue(Path.GetExtension(path), out var type) ? type : "application/octet-stream";
                if (verb == HttpVerbs.Head)
                {
                    context.SetHandled();
                    return;
                }
                // The whole file is buffered and sent in one piece, with no ETag, Last-Modified,
                // caching or range handling, unlike EmbedIO's FileModule, which also answers
                // conditional and range requests.
                using (var buffer = new MemoryStream())
                {
                    await stream.CopyToAsync(buffer).ConfigureAwait(false);
                    await context.SendBytesAsync(buffer.ToArray()).ConfigureAwait(false);
                }
            }
        }
    }
}
