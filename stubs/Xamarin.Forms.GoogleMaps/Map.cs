// Stands in for Xamarin.Forms.GoogleMaps Map (and FormsGoogleMaps.Init): no tiles are drawn, but the map keeps its pins,
// camera and visible region, works out the region from the camera with Web-Mercator maths for its size, and raises the
// camera events when moved by code as the native map does.
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
        public static readonly BindableProperty MyLocationEnabledProperty = BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);
        public static readonly BindableProperty SelectedPinProperty = BindableProperty.Create(nameof(SelectedPin), typeof(Pin), typeof(Map), null, BindingMode.TwoWay);
        private static readonly BindablePropertyKey VisibleRegionPropertyKey = BindableProperty.CreateReadOnly(nameof(VisibleRegion), typeof(MapSpan), typeof(Map), null);
        public static readonly BindableProperty VisibleRegionProperty = VisibleRegionPropertyKey.BindableProperty;
        private static readonly BindablePropertyKey CameraPositionPropertyKey = BindableProperty.CreateReadOnly(nameof(CameraPosition), typeof(CameraPosition), typeof(Map), null);
        public static readonly BindableProperty CameraPositionProperty = CameraPositionPropertyKey.BindableProperty;

        /// <summary>Used for the region maths while the map has not been laid out.</summary>
        private const double DefaultWidth = 360, DefaultHeight = 640, TileSize = 256, MaxZoom = 21;

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public UiSettings UiSettings { get; } = new UiSettings();

        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
        public bool MyLocationEnabled { get => (bool)GetValue(MyLocationEnabledProperty); set => SetValue(MyLocationEnabledProperty, value); }
        public Pin SelectedPin { get => (Pin)GetValue(SelectedPinProperty); set => SetValue(SelectedPinProperty, value); }
        /// <summary>Null until the camera has first been placed.</summary>
        public MapSpan VisibleRegion => (MapSpan)GetValue(VisibleRegionProperty);
        public CameraPosition CameraPosition => (CameraPosition)GetValue(CameraPositionProperty);

        public event EventHandler<PinClickedEventArgs> PinClicked;
        public event EventHandler<PinDragEventArgs> PinDragStart;
        public event EventHandler<PinDragEventArgs> PinDragging;
        public event EventHandler<PinDragEventArgs> PinDragEnd;
        public event EventHandler<MyLocationButtonClickedEventArgs> MyLocationButtonClicked;
        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;
        public event EventHandler<CameraChangedEventArgs> CameraChanged;
        public event EventHandler<CameraIdledEventArgs> CameraIdled;

        public void MoveToRegion(MapSpan region, bool animate = true)
            => MoveTo(region.Center, Math.Min(ZoomForWidth(region.LongitudeDegrees, ViewWidth), ZoomForHeight(region.ToBounds(), ViewHeight)));

        public Task<AnimationStatus> MoveCamera(CameraUpdate update)
        {
            if (update.Bounds != null)
            {
                var padding = 2 * update.Padding;
                var zoom = Math.Min(ZoomForWidth(update.Bounds.Width, Math.Max(ViewWidth - padding, 1)),
                    ZoomForHeight(update.Bounds, Math.Max(ViewHeight - padding, 1)));
                MoveTo(update.Bounds.Center, zoom);
            }
            else
                MoveTo(update.Position, update.Zoom ?? CameraPosition?.Zoom ?? 10);
            return Task.FromResult(AnimationStatus.Finished);
        }

        public Task<AnimationStatus> AnimateCamera(CameraUpdate update, TimeSpan? duration = null) => MoveCamera(update);

        /// <summary>What a tap on a pin raises; without a handler that sets Handled the pin becomes selected.</summary>
        public bool SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            if (!args.Handled) SelectedPin = pin;
            return args.Handled;
        }

        /// <summary>What dragging a draggable pin to a new position raises.</summary>
        public void SendPinDragged(Pin pin, Position to)
        {
            if (!pin.IsDraggable) return;
            PinDragStart?.Invoke(this, new PinDragEventArgs(pin));
            pin.Position = to;
            PinDragging?.Invoke(this, new PinDragEventArgs(pin));
            PinDragEnd?.Invoke(this, new PinDragEventArgs(pin));
        }

        public bool SendMyLocationClicked()
        {
            var args = new MyLocationButtonClickedEventArgs();
            MyLocationButtonClicked?.Invoke(this, args);
            return args.Handled;
        }

        private double ViewWidth => Width > 0 ? Width : DefaultWidth;
        private double ViewHeight => Height > 0 ? Height : DefaultHeight;

        /// <summary>
        /// Moves as the native map does: later on the main thread (a map being built finishes its bindings first),
        /// then move started, new camera and region, camera changed, idle.
        /// </summary>
        private void MoveTo(Position target, double zoom) => Device.BeginInvokeOnMainThread(() =>
        {
            zoom = Math.Max(0, Math.Min(MaxZoom, zoom));
            CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs(false));
            var camera = new CameraPosition(target, zoom);
            SetValue(CameraPositionPropertyKey, camera);
            SetValue(VisibleRegionPropertyKey, RegionFor(camera));
            CameraChanged?.Invoke(this, new CameraChangedEventArgs(camera));
            CameraIdled?.Invoke(this, new CameraIdledEventArgs(camera));
        });

        private MapSpan RegionFor(CameraPosition camera)
        {
            var world = TileSize * Math.Pow(2, camera.Zoom);
            var centerY = MercatorY(camera.Target.Latitude) * world;
            var north = LatitudeAt((centerY - ViewHeight / 2) / world);
            var south = LatitudeAt((centerY + ViewHeight / 2) / world);
            return new MapSpan(camera.Target, north - south, ViewWidth / world * 360);
        }

        private static double ZoomForWidth(double longitudeDegrees, double width)
            => Math.Log(360 * width / (TileSize * Math.Max(longitudeDegrees, 1e-9)), 2);

        private static double ZoomForHeight(Bounds bounds, double height)
            => Math.Log(height / (TileSize * Math.Max(MercatorY(bounds.SouthWest.Latitude) - MercatorY(bounds.NorthEast.Latitude), 1e-12)), 2);

        /// <summary>0 at the top of the world map, 1 at the bottom.</summary>
        private static double MercatorY(double latitude)
        {
            var sin = Math.Sin(Math.Max(-85.05112878, Math.Min(85.05112878, latitude)) * Math.PI / 180);
            return 0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI);
        }

        private static double LatitudeAt(double mercatorY)
            => Math.Atan(Math.Sinh(Math.PI * (1 - 2 * Math.Max(0, Math.Min(1, mercatorY))))) * 180 / Math.PI;
    }
}

namespace Xamarin
{
    /// <summary>Stands in for the Android-side Xamarin.FormsGoogleMaps.Init: there is no native map SDK to start.</summary>
    public static class FormsGoogleMaps
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(object activity, object bundle) => IsInitialized = true;
    }
}
