// Stand-in for Xamarin.Essentials' device services (Browser, Launcher, Vibration, MediaPicker, Geolocation,
// Connectivity, FileSystem, Preferences, SecureStorage): they say what the phone does, keep files under the
// device's data folder, and report a working Wi-Fi network and a fixed GPS position.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred = 0, External = 1 }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri), BrowserLaunchMode.SystemPreferred);
        public static Task OpenAsync(Uri uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);

        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Application.Say("browser opens " + uri.AbsoluteUri);
            return Task.FromResult(true);
        }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public OpenFileRequest() { }
        public OpenFileRequest(string title, ReadOnlyFile file) { Title = title; File = file; }
        public string Title { get; set; }
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out _));

        public static Task OpenAsync(string uri) { Application.Say("opens " + uri); return Task.CompletedTask; }
        public static Task OpenAsync(Uri uri) => OpenAsync(uri.AbsoluteUri);

        public static Task OpenAsync(OpenFileRequest request)
        {
            if (!File.Exists(request.File.FullPath)) throw new FileNotFoundException("No file to open.", request.File.FullPath);
            Application.Say("opens file " + Path.GetFileName(request.File.FullPath));
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        public static void Vibrate() => Vibrate(TimeSpan.FromMilliseconds(500));
        public static void Vibrate(double duration) => Vibrate(TimeSpan.FromMilliseconds(duration));
        public static void Vibrate(TimeSpan duration) => Application.Say($"vibrates {duration.TotalMilliseconds:0} ms");
        public static void Cancel() { }
    }

    public class FileBase
    {
        public FileBase(string fullPath) { FullPath = fullPath; FileName = Path.GetFileName(fullPath); }
        public string FullPath { get; }
        public string FileName { get; set; }
        public string ContentType => MediaPicker.ImageExtensions.Contains(Path.GetExtension(FullPath).ToLowerInvariant())
            ? "image/" + Path.GetExtension(FullPath).TrimStart('.').ToLowerInvariant().Replace("jpg", "jpeg") : "application/octet-stream";
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    /// <summary>The phone's gallery is &lt;data&gt;/sdcard/DCIM and /Pictures; its camera saves into the app's cache.</summary>
    public static class MediaPicker
    {
        internal static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };
        // A 1x1 white PNG: what the camera of the text phone "sees" when the gallery has no picture to copy.
        private const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC";

        public static bool IsCaptureSupported => true;

        private static string NewestPhoto() =>
            new[] { Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim), Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures) }
                .SelectMany(d => Directory.EnumerateFiles(d.Path, "*", SearchOption.AllDirectories))
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();

        /// <summary>The newest photo of the gallery; none (the user backs out) when the gallery is empty.</summary>
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
        {
            var photo = NewestPhoto();
            Application.Say(photo == null ? "gallery is empty: nothing picked" : "gallery: picked " + Path.GetFileName(photo));
            return Task.FromResult(photo == null ? null : new FileResult(photo));
        }

        /// <summary>Takes a photo: a new file in the cache (a copy of the gallery's newest photo, else a blank image).</summary>
        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
        {
            var source = NewestPhoto();
            var path = Path.Combine(FileSystem.CacheDirectory, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + (source == null ? ".png" : Path.GetExtension(source)));
            if (source == null) File.WriteAllBytes(path, Convert.FromBase64String(BlankPng));
            else File.Copy(source, path);
            Application.Say("camera took photo " + Path.GetFileName(path));
            return Task.FromResult(new FileResult(path));
        }
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Application.Context.FilesDir.AbsolutePath;
        public static string CacheDirectory => Application.Context.CacheDir.AbsolutePath;
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }
    public enum ConnectionProfile { Unknown = 0, Bluetooth = 1, Cellular = 2, Ethernet = 3, WiFi = 4 }

    public static class Connectivity
    {
        /// <summary>From the phone's connectivity service: its active network.</summary>
        public static NetworkAccess NetworkAccess => Manager?.ActiveNetwork == null ? NetworkAccess.None : NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                var caps = Manager?.GetNetworkCapabilities(Manager.ActiveNetwork);
                if (caps == null) yield break;
                if (caps.HasTransport(Android.Net.TransportType.Wifi)) yield return ConnectionProfile.WiFi;
                if (caps.HasTransport(Android.Net.TransportType.Cellular)) yield return ConnectionProfile.Cellular;
            }
        }

        private static Android.Net.ConnectivityManager Manager =>
            Application.Context.GetSystemService(Android.Content.Context.ConnectivityService) as Android.Net.ConnectivityManager;
    }

    public enum DistanceUnits { Kilometers, Miles }
    public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

    public class Location
    {
        public Location() { }
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; Timestamp = DateTimeOffset.UtcNow; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        public static double CalculateDistance(Location a, Location b, DistanceUnits units) =>
            CalculateDistance(a.Latitude, a.Longitude, b.Latitude, b.Longitude, units);

        /// <summary>Great-circle (haversine) distance.</summary>
        public static double CalculateDistance(double lat1, double lon1, double lat2, double lon2, DistanceUnits units)
        {
            double Rad(double d) => d * Math.PI / 180;
            var h = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
            var km = 2 * 6371.0 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }

        public override string ToString() => $"Latitude: {Latitude}, Longitude: {Longitude}";
    }

    public class GeolocationRequest
    {
        public GeolocationRequest() { }
        public GeolocationRequest(GeolocationAccuracy accuracy) { DesiredAccuracy = accuracy; }
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) : this(accuracy) { Timeout = timeout; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    /// <summary>The phone's GPS: it stands in Helsinki (60.1699 N, 24.9384 E).</summary>
    public static class Geolocation
    {
        private static Location Fix(double accuracy) => new Location(60.1699, 24.9384) { Accuracy = accuracy, Altitude = 15 };
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Fix(100));
        public static Task<Location> GetLocationAsync() => GetLocationAsync(new GeolocationRequest());
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => GetLocationAsync(request, CancellationToken.None);

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            return Task.FromResult(Fix(request.DesiredAccuracy >= GeolocationAccuracy.High ? 5 : 50));
        }
    }

    /// <summary>Key/value files of the app (&lt;data&gt;/shared_prefs/&lt;name&gt;), one "key=value" line each, values escaped.</summary>
    internal sealed class KeyValueFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        private KeyValueFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            foreach (var line in File.ReadAllLines(path))
            {
                var eq = line.IndexOf('=');
                if (eq > 0) _values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
            }
        }

        private static readonly Dictionary<string, KeyValueFile> Open = new Dictionary<string, KeyValueFile>();

        public static KeyValueFile Get(string name)
        {
            var path = Path.Combine(Application.DataRoot, "shared_prefs", name);
            lock (Open)
            {
                if (!Open.TryGetValue(path, out var file)) Open[path] = file = new KeyValueFile(path);
                return file;
            }
        }

        public string this[string key]
        {
            get { lock (_values) return _values.TryGetValue(key, out var v) ? v : null; }
            set { lock (_values) { if (value == null) _values.Remove(key); else _values[key] = value; Save(); } }
        }

        public void Clear() { lock (_values) { _values.Clear(); Save(); } }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, _values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
        }
    }

    public static class Preferences
    {
        private const string DefaultName = "xamarin_essentials";
        private static KeyValueFile File(string sharedName) => KeyValueFile.Get(sharedName ?? DefaultName);
        private static T Read<T>(string key, T defaultValue, string sharedName, Func<string, T> parse) { var v = File(sharedName)[key]; return v == null ? defaultValue : parse(v); }
        private static void Write(string key, IFormattable value, string sharedName) => File(sharedName)[key] = value.ToString(null, CultureInfo.InvariantCulture);

        public static bool ContainsKey(string key, string sharedName = null) => File(sharedName)[key] != null;
        public static void Remove(string key, string sharedName = null) => File(sharedName)[key] = null;
        public static void Clear(string sharedName = null) => File(sharedName).Clear();

        public static string Get(string key, string defaultValue, string sharedName = null) => File(sharedName)[key] ?? defaultValue;
        public static bool Get(string key, bool defaultValue, string sharedName = null) => Read(key, defaultValue, sharedName, bool.Parse);
        public static int Get(string key, int defaultValue, string sharedName = null) => Read(key, defaultValue, sharedName, v => int.Parse(v, CultureInfo.InvariantCulture));
        public static long Get(string key, long defaultValue, string sharedName = null) => Read(key, defaultValue, sharedName, v => long.Parse(v, CultureInfo.InvariantCulture));
        public static double Get(string key, double defaultValue, string sharedName = null) => Read(key, defaultValue, sharedName, v => double.Parse(v, CultureInfo.InvariantCulture));
        public static DateTime Get(string key, DateTime defaultValue, string sharedName = null) => Read(key, defaultValue, sharedName, v => DateTime.FromBinary(long.Parse(v, CultureInfo.InvariantCulture)));

        public static void Set(string key, string value, string sharedName = null) => File(sharedName)[key] = value;
        public static void Set(string key, bool value, string sharedName = null) => File(sharedName)[key] = value.ToString();
        public static void Set(string key, int value, string sharedName = null) => Write(key, value, sharedName);
        public static void Set(string key, long value, string sharedName = null) => Write(key, value, sharedName);
        public static void Set(string key, double value, string sharedName = null) => Write(key, value, sharedName);
        public static void Set(string key, DateTime value, string sharedName = null) => Write(key, value.ToBinary(), sharedName);
    }

    /// <summary>Secure storage of the phone: a private key/value file of the app (the keystore's encryption is the phone's).</summary>
    public static class SecureStorage
    {
        private static KeyValueFile Store => KeyValueFile.Get("xamarin_essentials_secure");
        public static Task<string> GetAsync(string key) => Task.FromResult(Store[key]);
        public static Task SetAsync(string key, string value) { Store[key] = value ?? throw new ArgumentNullException(nameof(value)); return Task.CompletedTask; }
        public static bool Remove(string key) { var had = Store[key] != null; Store[key] = null; return had; }
        public static void RemoveAll() => Store.Clear();
    }
}
