/*
 * Wraps a Google Maps control for Xamarin.Forms so a view model can drive its pins, camera, map
 * type and pin events through bindable properties. A newly bound pin list replaces the map's pins
 * in full. A newly bound list of positions moves the camera to fit those positions. When the
 * camera goes idle, and once when a visible region and a positive zoom are first both known, the
 * zoom and visible span are sent to UpdatePinsOnMapCommand so pins can be reloaded for that area.
 * Taps on cluster pins zoom in, other pin taps and drag ends go to commands, and location display
 * is switched on only if the permission check reports it granted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using VelbeRa.Fennofen.Core;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Maps
{
    public class VelbeRaMapView : Map
    {
        /// <summary>
        /// The callback runs only when a different value is set, so changing the same list instance
        /// in place does not redraw; a new list must be assigned.
        /// </summary>
        public static BindableProperty MapPinsProperty =
            BindableProperty.Create("MapPins",
                typeof(List<Pin>),
                typeof(VelbeRaMapView),
                null,
                BindingMode.OneWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                    var map = (VelbeRaMapView)bindable;
                    // The `as` cast turns any non-List value into null, and DrawPins treats null
                    // as clearing every pin.
                    map.DrawPins(newValue as List<Pin>);
                });

        public static BindableProperty VisibleAreaOnMapProperty =
            BindableProperty.Create("VisibleAreaOnMap",
                typeof(List<Position>),
                typeof(VelbeRaMapView),
                null,
                propertyChanged: (bindable, value, newValue) =>
                {
                    var map = (VelbeRaMapView)bindable;
                    // Any new VisibleAreaOnMap value moves the camera.
                    map.MoveToCurrentPosition();
                });

        public static BindableProperty MapLayerProperty =
            BindableProperty.Create("MapLayer",
                typeof(MapType),
                typeof(VelbeRaMapView),
                null,
                BindingMode.OneWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                    var map = (VelbeRaMapView)bindable;
                    // Forwards the bound value to the base map's MapType, which is what actually
                    // switches the displayed layer.
                    map.MapType = (MapType) newValue;
                });

        public static readonly BindableProperty PinClickedCommandProperty =
            BindableProperty.Create(nameof(PinClickedCommand),
                typeof(ICommand),
                typeof(VelbeRaMapView),
                null, BindingMode.OneWay);

        public static readonly BindableProperty PinDragStartCommandProperty =
            BindableProperty.Create(nameof(PinDragStartCommand),
                typeof(ICommand),
                typeof(VelbeRaMapView),
                null, BindingMode.OneWay);

        public static readonly BindableProperty PinDraggingCommandProperty =
            BindableProperty.Create(nameof(PinDraggingCommand),
                typeof(ICommand),
                typeof(VelbeRaMapView),
                null, BindingMode.OneWay);

        public static readonly BindableProperty PinDragEndCommandProperty =
            BindableProperty.Create(nameof(PinDragEndCommand),
                typeof(ICommand),
                typeof(VelbeRaMapView),
                null, BindingMode.OneWay);

        /// <summary>
        /// Receives a RegionProperty holding a camera zoom and a visible span. It runs on camera
        /// idle, from UpdatePins, and once from OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty UpdatePinsOnMapCommandProperty =
            BindableProperty.Create(nameof(UpdatePinsOnMapCommand),
                typeof(ICommand),
                typeof(VelbeRaMapView),
                null, BindingMode.OneWay);

        /// <summary>
        /// Executed with a null parameter each time a camera move starts.
        /// </summary>
        public static readonly BindableProperty UpdateLastTimeStampCommandProperty =
            BindableProperty.Create(nameof(UpdateLastTimeStampCommand),
                typeof(ICommand),
                typeof(VelbeRaMapView),
                null, BindingMode.OneWay);

        /// <summary>
        /// Maps a string holding a cluster size to a marker icon. GetDescriptor returns null when
        /// nothing is bound.
        /// </summary>
        public static readonly BindableProperty DescriptorProviderProperty =
            BindableProperty.Create(nameof(DescriptorProvider),
                typeof(Func<string, BitmapDescriptor>),
                typeof(VelbeRaMapView),
                null, BindingMode.OneWay);

        public static readonly BindableProperty HasPinPopupProperty =
            BindableProperty.Create(nameof(HasPinPopup),
                typeof(bool),
                typeof(VelbeRaMapView),
                true,BindingMode.OneWay);

        /// <summary>
        /// DateTime.Now is evaluated once, when the static field is initialized, so every instance
        /// shares that same default moment.
        /// </summary>
        public static readonly BindableProperty LastTimeStampProperty =
            BindableProperty.Create(nameof(LastTimeStamp),
                typeof(DateTime),
                typeof(VelbeRaMapView),
                DateTime.Now,
                BindingMode.OneWay);

        /// <summary>
        /// Mirrors the base map's VisibleRegion and is updated from OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty CurrentVisibleRegionProperty =
            BindableProperty.Create(nameof(CurrentVisibleRegion),
                typeof(MapSpan),
                typeof(VelbeRaMapView),
                null,
                BindingMode.OneWay);

        /// <summary>
        /// Follows the camera zoom and is also raised directly by cluster taps before the camera
        /// moves.
        /// </summary>
        public static readonly BindableProperty ZoomLevelProperty =
            BindableProperty.Create(nameof(ZoomLevel),
                typeof(double), 
                typeof(VelbeRaMapView),
                null,
                BindingMode.OneWay);

        /// <summary>
        /// Stays true until OnPropertyChanged sends its one pin update. After that, only camera
        /// idle and UpdatePins request pins.
        /// </summary>
        private bool _hasNavigatedForTheFirstTime = true;

        public double ZoomLevel
        {
            get => (double)GetValue(ZoomLevelProperty);
            set => SetValue(ZoomLevelProperty, value);
        }

        public MapSpan CurrentVisibleRegion
        {
            get => (MapSpan)GetValue(CurrentVisibleRegionProperty);
            set => SetValue(CurrentVisibleRegionProperty, value);
        }

        public bool HasPinPopup
        {
            get => (bool) GetValue(HasPinPopupProperty);
            set => SetValue(HasPinPopupProperty, value);
        }
        
        public List<Pin> MapPins
        {
            get => (List<Pin>)GetValue(MapPinsProperty);
            set => SetValue(MapPinsProperty, value);
        }

        public List<Position> VisibleAreaOnMap
        {
            get => (List<Position>)GetValue(VisibleAreaOnMapProperty);
            set => SetValue(VisibleAreaOnMapProperty, value);
        }

        public DateTime LastTimeStamp
        {
            get => (DateTime) GetValue(LastTimeStampProperty);
            set => SetValue(LastTimeStampProperty, value);
        }

        public MapType MapLayer
        {
            get => (MapType)GetValue(MapLayerProperty);
            set => SetValue(MapLayerProperty, value);
        }

        public ICommand PinClickedCommand
        {
            get => (ICommand)GetValue(PinClickedCommandProperty);
            set => SetValue(PinClickedCommandProperty, value);
        }

        public ICommand PinDragStartCommand
        {
            get => (ICommand)GetValue(PinDragStartCommandProperty);
            set => SetValue(PinDragStartCommandProperty, value);
        }

        public ICommand PinDraggingCommand
        {
            get => (ICommand)GetValue(PinDraggingCommandProperty);
            set => SetValue(PinDraggingCommandProperty, value);
        }

        public ICommand PinDragEndCommand
        {
            get => (ICommand)GetValue(PinDragEndCommandProperty);
            set => SetValue(PinDragEndCommandProperty, value);
        }

        public ICommand UpdatePinsOnMapCommand
        {
            get => (ICommand)GetValue(UpdatePinsOnMapCommandProperty);
            set => SetValue(UpdatePinsOnMapCommandProperty, value);
        }

        public ICommand UpdateLastTimeStampCommand
        {
            get => (ICommand) GetValue(UpdateLastTimeStampCommandProperty);
            set => SetValue(UpdateLastTimeStampCommandProperty, value);
        }
        
        public Func<string, BitmapDescriptor> DescriptorProvider
        {
            get => (Func<string, BitmapDescriptor>)GetValue(DescriptorProviderProperty);
            set => SetValue(DescriptorProviderProperty, value);
        }

        /// <summary>
        /// Both my-location flags start off and are turned on later only by the asynchronous
        /// permission check. The handlers attach to events of the base map.
        /// </summary>
        public VelbeRaMapView()
        {
            PinClicked += OnPinClicked;
            PinDragEnd += OnPinDragEnd;
            MyLocationButtonClicked += OnMyLocationButtonClicked;
            UiSettings.MyLocationButtonEnabled = false;
            MyLocationEnabled = false;
            CheckPermission();
            CameraIdled += VelbeRaMapView_CameraIdled;
            CameraMoveStarted += VelbeRaMapView_CameraMoveStarted;
        }

        /// <summary>
        /// Copies VisibleRegion and CameraPosition.Zoom into the bindable properties so bindings
        /// can see them. Setting those properties re-enters this override, but neither of their
        /// names matches these branches.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(VisibleRegion))
            {
                CurrentVisibleRegion = VisibleRegion;
            }
            else if (propertyName == nameof(CameraPosition))
            {
                ZoomLevel = CameraPosition.Zoom;
            }

            // The region and a positive zoom can arrive in separate property changes in either
            // order, so the first update waits until both are present. Example: the region arrives
            // while zoom is still 0, nothing is sent; a later zoom of 12 sends the update.
            if (CurrentVisibleRegion != null && ZoomLevel > 0 && _hasNavigatedForTheFirstTime)
            {
                var regionProperty = new RegionProperty
                {
                    CameraZoom = CameraPosition.Zoom,
                    Span = VisibleRegion
                };
                UpdatePinsOnMapCommand.Execute(regionProperty);
                _hasNavigatedForTheFirstTime = false;
            }
        }

        private void VelbeRaMapView_CameraMoveStarted(object sender, CameraMoveStartedEventArgs e)
        {
            UpdateLastTimeStampCommand.Execute(null);
        }

        private void VelbeRaMapView_CameraIdled(object sender, CameraIdledEventArgs e)
        {
            // Takes the zoom from the idle event's position, stores it in ZoomLevel, and pairs it
            // with the current visible region.
            var visibleMap = VisibleRegion;
            var camera = e.Position;
            ZoomLevel = camera.Zoom;
            var regionProperty = new RegionProperty
            {
                CameraZoom = camera.Zoom,
                Span = visibleMap
            };
            UpdatePinsOnMapCommand.Execute(regionProperty);
        }

        /// <summary>
        /// Requests pins on demand from the last stored zoom and the current region, without
        /// waiting for the camera to move.
        /// </summary>
        public void UpdatePins()
        {
            var regionProperty = new RegionProperty
            {
                CameraZoom = ZoomLevel,
                Span = VisibleRegion
            };

            UpdatePinsOnMapCommand.Execute(regionProperty);
        }

        /// <summary>
        /// Declared async void, so callers such as the property callback and the button handler
        /// cannot await it or catch its exceptions. Nothing happens while VisibleAreaOnMap is null.
        /// </summary>
        public async void MoveToCurrentPosition()
        {
            if (VisibleAreaOnMap != null)
            {
                // An empty list moves the camera to a 1 km radius region around the default
                // location.
                if (VisibleAreaOnMap.Count == 0)
                {
                    MoveToRegion(MapSpan.FromCenterAndRadius(Config.DefaultLocation.ToPosition(), Distance.FromKilometers(1)));
                }
                else if (VisibleAreaOnMap.Count == 1)
                {
                    MoveToRegion(MapSpan.FromCenterAndRadius(VisibleAreaOnMap[0], Distance.FromKilometers(1)));
                }
                else
                {
                    // With two or more positions the camera fits their bounding box, padded by 100
                    // in NewBounds. Example: (60, 24) and (61, 25) give a box from (60, 24) to
                    // (61, 25).
                    var b = Xamarin.Forms.GoogleMaps.Bounds.FromPositions(VisibleAreaOnMap);
                    await MoveCamera(CameraUpdateFactory.NewBounds(b, 100));
                }
            }
        }

        private void OnMyLocationButtonClicked(object sender, MyLocationButtonClickedEventArgs e)
        {
            // Recenters on the bound VisibleAreaOnMap, not on the device's location.
            MoveToCurrentPosition();
        }

        private void DrawPins(List<Pin> listPins)
        {
            // Pins are not drawn on UWP. Elsewhere the pin collection is rebuilt from the bound
            // list on every change; a null list (the popup's binding context cleared) leaves none.
            if (Device.RuntimePlatform != "UWP")
            {
                Pins.Clear();
                listPins?.ForEach(pin =>
                {
                    Pins.Add(pin);
                });
            }
        }

        private void OnPinClicked(object sender, PinClickedEventArgs e)
        {
            // Marks the tap as handled so the map library's default pin-click behaviour is
            // suppressed.
            e.Handled = true;

            if (Device.RuntimePlatform != "UWP")
            {
                // Off UWP the tapped pin loses its label. SelectedPin is reset so no pin stays
                // selected.
                e.Pin.Label = null;
            }

            SelectedPin = null;

            // Cluster pins zoom in by 2 below zoom 6 and by 3.2 from there on, centred on the
            // cluster. Example: 5 becomes 7 and 10 becomes 13.2. MoveCamera is not awaited.
            if (e.Pin.Tag is Marker mark && mark.MarkerType == MarkerType.Cluster)
            {
                if (ZoomLevel < 6)
                {
                    ZoomLevel += 2;
                }
                else
                {
                    ZoomLevel += 3.2;
                } 
                MoveCamera(CameraUpdateFactory.NewPositionZoom(new Position(e.Pin.Position.Latitude, e.Pin.Position.Longitude), ZoomLevel));
            }
            else
            {
                // Any other pin, including one whose Tag is not a Marker, is passed on with its
                // Tag and position.
                var model = new PinItemModel
                {
                    Item = e.Pin.Tag,
                    PinPosition = e.Pin.Position
                };
                PinClickedCommand.Execute(model);
            }
        }

        private void OnPinDragEnd(object sender, PinDragEventArgs e)
        {
            // Reports the pin's position after the drag, together with its Tag.
            var model = new PinItemModel
            {
                Item = e.Pin.Tag,
                PinPosition = e.Pin.Position
            };
            PinDragEndCommand.Execute(model);
        }

        /// <summary>
        /// The check is queued on the main thread, so it finishes after the constructor returns. A
        /// granted result enables the location button and dot; any other status moves to a 1 km
        /// radius around the default location. Each UI change is queued on the main thread again
        /// after the await.
        /// </summary>
        private void CheckPermission()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var hasLocationPermission =
                    await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<
                        Plugin.Permissions.LocationWhenInUsePermission>();
                if (hasLocationPermission == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UiSettings.MyLocationButtonEnabled = true;
                        MyLocationEnabled = true;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MoveToRegion(MapSpan.FromCenterAndRadius(Config.DefaultLocation.ToPosition(), Distance.FromKilometers(1)));
                    });
                }
            });
        }

        /// <summary>
        /// Returns null when no DescriptorProvider is bound.
        /// </summary>
        private BitmapDescriptor GetDescriptor(string clusterSize)
        {
            return DescriptorProvider?.Invoke(clusterSize);
        }
    }
}
