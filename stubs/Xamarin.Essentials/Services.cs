// Stand-in for Xamarin.Essentials' device services (Browser, Vibration, MediaPicker, FileSystem, Geolocation):
// they say what the phone does, keep files under the device's data folder and report a fixed GPS position.
using System;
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

    public static class Vibration
    {
        public static void Vibrate() => Vibrate(TimeSpan.FromMilliseconds(500));
        public static void Vibrate(double duration) => Vibrate(TimeSpan.FromMilliseconds(duration));
        public static void Vibrate(TimeSpan duration) => Application.Say($"vibrates {duration.TotalMilliseconds:0} ms");
        /// <summary>
        /// Cancel does nothing here, whereas Xamarin.Essentials stops a vibration that is still
        /// running.
        /// </summary>
        public static void Cancel() { }
    }

    public class FileBase
    {
        public FileBase(string fullPath) { FullPath = fullPath; FileName = Path.GetFileName(fullPath); }
        public string FullPath { get; }
        public string FileName { get; set; }
        /// <summary>
        /// Only the media picker's image extensions get an image MIME type here, such as '.jpg'
        /// giving image/jpeg and '.webp' giving image/webp, and every other file gets
        /// application/octet-stream; Xamarin.Essentials looks the type up from the platform for any
        /// extension.
        /// </summary>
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

    /// <summary>The phone's gallery is &lt;data&gt;/sdcard/DCIM and /Pictures; its picker and camera hand out files in the app's cache.</summary>
    public static class MediaPicker
    {
        internal static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };
        // A 1x1 white PNG: what the camera of the text phone "sees" when the gallery has no picture to copy.
        private const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC";

        /// <summary>
        /// Always true here, whereas Xamarin.Essentials checks whether the device has a camera.
        /// </summary>
        public static bool IsCaptureSupported => true;

        private static string NewestPhoto() =>
            new[] { Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim), Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures) }
                .SelectMany(d => Directory.EnumerateFiles(d.Path, "*", SearchOption.AllDirectories))
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();

        /// <summary>The newest photo of the gallery, copied into the app's cache as a phone's picker hands it out; none (the user backs out) when the gallery is empty.</summary>
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
        {
            var photo = NewestPhoto();
            Application.Say(photo == null ? "gallery is empty: nothing picked" : "gallery: picked " + Path.GetFileName(photo));
            if (photo == null) return Task.FromResult<FileResult>(null);
            var copy = Path.Combine(Directory.CreateDirectory(Path.Combine(FileSystem.CacheDirectory, Guid.NewGuid().ToString("N"))).FullName, Path.GetFileName(photo));
            File.Copy(photo, copy);
            return Task.FromResult(new FileResult(copy));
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
            // The request's Timeout is ignored and no location permission is checked here;
            // Xamarin.Essentials waits for a device fix up to that timeout and throws
            // PermissionException when location access is denied.
            return Task.FromResult(Fix(request.DesiredAccuracy >= GeolocationAccuracy.High ? 5 : 50));
        }
    }
}
