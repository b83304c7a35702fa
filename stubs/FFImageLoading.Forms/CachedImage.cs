// Stands in for FFImageLoading.Forms CachedImage, CachedImageEvents and CachedImageRenderer: an Image that loads its
// source through ImageService (with cache), honours LoadingDelay and reports the end of loading through Finish/FinishCommand.
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        public class FinishEventArgs : EventArgs
        {
            public FinishEventArgs(Exception error = null) { Error = error; }
            /// <summary>Why loading failed, or null when it succeeded.</summary>
            public Exception Error { get; }
        }
    }

    /// <summary>
    /// Derives from Xamarin.Forms Image and reuses its Source, unlike FFImageLoading, whose
    /// CachedImage is a View with a Source property of its own.
    /// </summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty DownsampleUseDipUnitsProperty = BindableProperty.Create(nameof(DownsampleUseDipUnits), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty DownsampleWidthProperty = BindableProperty.Create(nameof(DownsampleWidth), typeof(double), typeof(CachedImage), 0d);
        public static readonly BindableProperty DownsampleHeightProperty = BindableProperty.Create(nameof(DownsampleHeight), typeof(double), typeof(CachedImage), 0d);
        public static readonly BindableProperty LoadingDelayProperty = BindableProperty.Create(nameof(LoadingDelay), typeof(int?), typeof(CachedImage), null);
        public static readonly BindableProperty FadeAnimationEnabledProperty = BindableProperty.Create(nameof(FadeAnimationEnabled), typeof(bool?), typeof(CachedImage), null);
        public static readonly BindableProperty FinishCommandProperty = BindableProperty.Create(nameof(FinishCommand), typeof(ICommand), typeof(CachedImage));

        private int _loadVersion;

        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
        public bool DownsampleUseDipUnits { get => (bool)GetValue(DownsampleUseDipUnitsProperty); set => SetValue(DownsampleUseDipUnitsProperty, value); }
        public double DownsampleWidth { get => (double)GetValue(DownsampleWidthProperty); set => SetValue(DownsampleWidthProperty, value); }
        public double DownsampleHeight { get => (double)GetValue(DownsampleHeightProperty); set => SetValue(DownsampleHeightProperty, value); }
        public int? LoadingDelay { get => (int?)GetValue(LoadingDelayProperty); set => SetValue(LoadingDelayProperty, value); }
        public bool? FadeAnimationEnabled { get => (bool?)GetValue(FadeAnimationEnabledProperty); set => SetValue(FadeAnimationEnabledProperty, value); }
        public ICommand FinishCommand { get => (ICommand)GetValue(FinishCommandProperty); set => SetValue(FinishCommandProperty, value); }

        /// <summary>The loaded image bytes (null while loading, when empty or after a failure).</summary>
        public byte[] ImageData { get; private set; }

        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == SourceProperty.PropertyName)
                _ = ReloadAsync();
        }

        private async Task ReloadAsync()
        {
            var version = ++_loadVersion;
            var source = Source;
            ImageData = null;
            if (source == null || source.IsEmpty) return;

            ((IImageController)this).SetIsLoading(true);
            Exception error = null;
            byte[] data = null;
            try
            {
                if (LoadingDelay > 0) await Task.Delay(LoadingDelay.Value);
                // The downsample and fade settings are stored but never read during loading, so
                // images keep their full size and get no fade, unlike FFImageLoading, which
                // applies them.
                switch (source)
                {
                    case FileImageSource file:
                        data = await ImageService.Instance.LoadAsync(file.File);
                        break;
                    case UriImageSource uri:
                        data = await ImageService.Instance.LoadAsync(uri.Uri.ToString());
                        break;
                    case StreamImageSource stream:
                        data = await ImageService.Instance.LoadAsync("stream:" + stream.GetHashCode(), () => stream.Stream(default));
                        break;
                    default:
                        throw new NotSupportedException(source.GetType().Name);
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            if (version != _loadVersion) return;

            ImageData = data;
            ((IImageController)this).SetIsLoading(false);
            var args = new CachedImageEvents.FinishEventArgs(error);
            Finish?.Invoke(this, args);
            if (FinishCommand?.CanExecute(args) == true) FinishCommand.Execute(args);
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>There is no native renderer here; CachedImage loads by itself.</summary>
        public static void Init(bool? enableFastRenderer) => IsInitialized = true;
    }
}
