// Stands in for Xam.Plugin.Media (CrossMedia, IMedia, StoreCameraMediaOptions, MediaFile, Location): a plain device
// stand-in. There is no camera UI or gallery: TakePhotoAsync and PickPhotoAsync use the file the device's user
// "chose", set through CrossMedia.Device.NextPhotoPath (each call uses it once); with none set they return null, which
// the plugin's callers read as "cancelled". A taken photo is copied to Directory/Name under MediaFolder, as the plugin
// stores camera shots.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double HorizontalAccuracy { get; set; }
        public double Speed { get; set; }
        public double Direction { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class StoreMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : StoreMediaOptions
    {
        public bool SaveToAlbum { get; set; }
        public Location Location { get; set; }
    }

    public class PickMediaOptions
    {
        public int MaxWidthHeight { get; set; }
    }

    public class MediaFile : IDisposable
    {
        private readonly Func<Stream> _streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter, string albumPath = null)
        {
            Path = path;
            AlbumPath = albumPath;
            _streamGetter = streamGetter;
        }

        public string Path { get; }
        public string AlbumPath { get; }
        public Stream GetStream() => _streamGetter();
        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
    }
}

namespace Plugin.Media
{
    public class MediaImplementation : IMedia
    {
        /// <summary>The photo the user will take or pick next; cleared when used.</summary>
        public string NextPhotoPath { get; set; }

        /// <summary>Where taken photos are stored.</summary>
        public string MediaFolder { get; set; } = Path.Combine(Path.GetTempPath(), "Pictures");

        public bool IsCameraAvailable { get; set; } = true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default)
        {
            if (!IsCameraAvailable) throw new NotSupportedException("No camera available.");
            var source = TakeNext();
            if (source == null) return Task.FromResult<MediaFile>(null);

            var folder = Path.Combine(MediaFolder, options?.Directory ?? string.Empty);
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, string.IsNullOrEmpty(options?.Name) ? $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}.jpg" : options.Name);
            File.Copy(source, target, true);
            return Task.FromResult(new MediaFile(target, () => File.OpenRead(target)));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default)
        {
            var source = TakeNext();
            return Task.FromResult(source == null ? null : new MediaFile(source, () => File.OpenRead(source), source));
        }

        private string TakeNext()
        {
            var path = NextPhotoPath;
            NextPhotoPath = null;
            if (path != null && !File.Exists(path)) throw new FileNotFoundException("The chosen photo does not exist.", path);
            return path;
        }
    }

    public static class CrossMedia
    {
        private static readonly Lazy<MediaImplementation> _current = new Lazy<MediaImplementation>(() => new MediaImplementation());

        public static bool IsSupported => true;

        public static IMedia Current => _current.Value;

        /// <summary>The device side of Current, to hand it the photo the user takes or picks.</summary>
        public static MediaImplementation Device => _current.Value;
    }
}
