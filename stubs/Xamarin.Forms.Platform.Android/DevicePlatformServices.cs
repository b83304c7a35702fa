// Stand-in for the Android platform services Forms.Init installs (Forms.AndroidPlatformServices, AndroidTicker,
// AndroidDeviceInfo, ResourcesProvider): they run Forms pages, bindings, timers and animations on the text device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class DevicePlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !DeviceHost.MainThread.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is fixed at Light in this stub, while on Android Forms reads the night-mode
        /// bits of the current configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => DeviceHost.MainThread.Enqueue(action);

        public Ticker CreateTicker() => new DeviceTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        // Android's sizes in sp, as the Android platform gives them.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default:
                    return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType)
                        || typeof(SearchBar).IsAssignableFrom(targetElementType) ? 18 : 14;
            }
        }

        public Color GetNamedColor(string name) => name == NamedPlatformColor.ControlAccent ? Color.FromHex("#FF4081") : Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new DeviceStorage();

        /// <summary>
        /// Nothing is opened in this stub: the URI is only reported through DeviceHost.Report. On
        /// Android, Forms starts an activity to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => DeviceHost.Report?.Invoke($"opens {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => DeviceHost.MainThread.Enqueue(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => DeviceHost.QuitRequested?.Invoke();

        // No renderer measures text here: a line of the text at about half the font size per character.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as InputView)?.GetValue(InputView.TextProperty) as string ?? "";
            var fontSize = (view as IFontElement)?.FontSize ?? 14;
            var width = Math.Min(widthConstraint, Math.Max(1, text.Length) * fontSize * 0.55);
            var lines = Math.Ceiling(Math.Max(1, text.Length) * fontSize * 0.55 / Math.Max(1, width));
            return new SizeRequest(new Size(width, Math.Min(heightConstraint, lines * fontSize * 1.4)));
        }
    }

    /// <summary>Animation frames at 60 Hz, delivered on the main thread.</summary>
    public class DeviceTicker : Ticker
    {
        Timer _timer;

        // A ticker no longer the default (an app that ran before on the device) stops.
        protected override void EnableTimer() =>
            _timer = new Timer(_ => { if (Default == this) DeviceHost.MainThread.Enqueue(() => SendSignals()); else DisableTimer(); }, null, 0, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>A 1080x1920 phone at 2.625 pixels per unit.</summary>
    public class DeviceScreenInfo : DeviceInfo
    {
        /// <summary>
        /// These are fixed numbers in this stub, so ScaledScreenSize is always about 411 by 731.
        /// Android's DeviceInfo reads its sizes from the display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);
        public override double ScalingFactor => 2.625;
    }

    /// <summary>Device.Styles as the Android resources give them.</summary>
    public class DeviceResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var styles = new ResourceDictionary();
            void Add(string key, double size) =>
                styles[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            Add(Device.Styles.TitleStyleKey, 24);
            Add(Device.Styles.SubtitleStyleKey, 16);
            Add(Device.Styles.BodyStyleKey, 16);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 16);
            Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return styles;
        }
    }

    /// <summary>The application's private storage, under the device's data folder.</summary>
    public class DeviceStorage : IIsolatedStorageFile
    {
        static string Full(string path) =>
            Path.Combine(DeviceHost.DataDirectory ?? Path.GetTempPath(), "isolated", path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
