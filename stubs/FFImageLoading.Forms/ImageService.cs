// Stands in for FFImageLoading's ImageService, Configuration and CacheType: loads image bytes from files, data URLs,
// streams and http(s) URLs into a memory cache, with downloads also kept in a disk cache folder.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Config;

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory, Disk, All, None }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public bool VerboseLogging { get; set; }
        public bool VerbosePerformanceLogging { get; set; }
        public bool VerboseMemoryCacheLogging { get; set; }
        public bool VerboseLoadingCancelledLogging { get; set; }
        public string DiskCachePath { get; set; } = Path.Combine(Path.GetTempPath(), "FFImageLoading");
        public HttpClient HttpClient { get; set; }
    }
}

namespace FFImageLoading
{
    /// <summary>No IImageService interface on purpose: the app has its own type of that name.</summary>
    public class ImageService
    {
        private static readonly Lazy<ImageService> _instance = new Lazy<ImageService>(() => new ImageService());
        /// <summary>
        /// The memory cache keeps every loaded byte array with no size limit or eviction, unlike
        /// FFImageLoading, whose memory cache evicts entries to stay within a set size.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte[]> _memory = new ConcurrentDictionary<string, byte[]>();

        public static ImageService Instance => _instance.Value;

        public Configuration Config { get; private set; } = new Configuration();

        public void Initialize(Configuration configuration)
        {
            Config = configuration ?? new Configuration();
            Log("Initialized");
        }

        /// <summary>
        /// The bytes behind key: a file path, a "data:…;base64," URL or an http(s) URL. Memory cache first, then (for URLs)
        /// the disk cache, then the source itself.
        /// </summary>
        public async Task<byte[]> LoadAsync(string key, Func<Task<Stream>> streamSource = null)
        {
            if (_memory.TryGetValue(key, out var cached)) return cached;

            byte[] bytes;
            if (streamSource != null)
            {
                using (var stream = await streamSource().ConfigureAwait(false))
                using (var buffer = new MemoryStream())
                {
                    await stream.CopyToAsync(buffer).ConfigureAwait(false);
                    bytes = buffer.ToArray();
                }
            }
            else if (key.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                bytes = Convert.FromBase64String(key.Substring(key.IndexOf(',') + 1));
            else if (Uri.TryCreate(key, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                var diskFile = DiskFile(key);
                // A disk copy is used however old it is, unlike FFImageLoading, whose disk cache
                // entries expire after a configured duration.
                if (File.Exists(diskFile))
                    bytes = File.ReadAllBytes(diskFile);
                else
                {
                    var client = Config.HttpClient ?? (Config.HttpClient = new HttpClient());
                    bytes = await client.GetByteArrayAsync(uri).ConfigureAwait(false);
                    Directory.CreateDirectory(Config.DiskCachePath);
                    File.WriteAllBytes(diskFile, bytes);
                }
            }
            else
                bytes = File.ReadAllBytes(key);

            _memory[key] = bytes;
            Log($"Loaded {key} ({bytes.Length} bytes)");
            return bytes;
        }

        /// <summary>Drops key from the given caches; removeSimilar also drops every entry whose key contains it.</summary>
        public Task InvalidateCacheEntryAsync(string key, CacheType cacheType, bool removeSimilar = false)
        {
            if (string.IsNullOrEmpty(key)) return Task.CompletedTask;
            var keys = removeSimilar ? _memory.Keys.Where(k => k.Contains(key)).ToList() : new[] { key }.ToList();
            foreach (var k in keys)
            {
                if (cacheType == CacheType.Memory || cacheType == CacheType.All)
                    _memory.TryRemove(k, out _);
                if ((cacheType == CacheType.Disk || cacheType == CacheType.All) && File.Exists(DiskFile(k)))
                    File.Delete(DiskFile(k));
            }
            Log($"Invalidated {key} ({cacheType})");
            return Task.CompletedTask;
        }

        public Task InvalidateCacheAsync(CacheType cacheType)
        {
            if (cacheType == CacheType.Memory || cacheType == CacheType.All) _memory.Clear();
            if ((cacheType == CacheType.Disk || cacheType == CacheType.All) && Directory.Exists(Config.DiskCachePath))
                Directory.Delete(Config.DiskCachePath, true);
            return Task.CompletedTask;
        }

        private string DiskFile(string key)
        {
            using (var md5 = MD5.Create())
                return Path.Combine(Config.DiskCachePath, string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(key)).Select(b => b.ToString("x2"))));
        }

        private void Log(string message)
        {
            if (Config.VerboseLogging) Console.WriteLine("[FFImageLoading] " + message);
        }
    }
}
