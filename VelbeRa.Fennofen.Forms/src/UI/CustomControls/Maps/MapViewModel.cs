/*
 * Shows a map of pins and keeps it in step with what the user does on it. Pins come from list
 * items, from location properties passed in by navigation, or, when the AbdKveri feature is on,
 * from map-service markers loaded for the visible region and zoom. OnNavigatingTo loads custom pin
 * icons first and only then builds the pins, so the pins can use those icons. Tapping a pin opens
 * a popup of the items at that spot. Dragging an editable pin writes its new position back into
 * its location property. The flags _isPinClicked and _isPopupShown are shared between pin taps and
 * region reloads to keep them from interfering with each other.
 */
using Prism.Events;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VelbeRa.Fennofen.Core;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Localization;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Serialization;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ItemService.InfiniteLoading;
using VelbeRa.Fennofen.Core.Services.LocationService;
using VelbeRa.Fennofen.Core.Services.MapService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Builders;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Views.MapViews;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Maps
{
    public class MapViewModel : BasePopupViewModel
    {
        #region Fields

        /// <summary>
        /// Replaced as a whole list, never edited in place, by the ListItems setter, RefreshItems
        /// and OnInitialized.
        /// </summary>
        private List<Pin> _listPins;
        private List<Marker> _pinsWithSameLocation;
        private List<CustomPinEntity> _listCustomPinIcons;
        private List<ListItemViewModel> _listItems;
        /// <summary>
        /// Set when a pin is tapped. While it is true, UpdatePinsOnMap skips region reloads so the
        /// pin set is not swapped out while the popup is being built. On the AbdKveri path it is
        /// cleared by SetPinData or when LoadPinItems fails.
        /// </summary>
        private bool _isPinClicked;
        private bool _isPopupShown;
        /// <summary>
        /// Only the navigation properties that contain a location. OnPinDragEnd updates these same
        /// instances in place.
        /// </summary>
        private List<LocationProperty> _locationProperties;
        /// <summary>
        /// Choices for the layer picker. Each Id holds a MapType value cast to int, so the selected
        /// Id can be cast straight back to MapType.
        /// </summary>
        private readonly List<PickerValueModelCore> _mapTypes = new List<PickerValueModelCore>
        {
            new PickerValueModelCore { Id = (int)MapType.Street, Value = LocalizationResources.AppResources.Street },
            new PickerValueModelCore { Id = (int)MapType.Hybrid, Value = LocalizationResources.AppResources.Hybrid },
            new PickerValueModelCore { Id = (int)MapType.Satellite, Value = LocalizationResources.AppResources.Satellite },
            new PickerValueModelCore { Id = (int)MapType.Terrain, Value = LocalizationResources.AppResources.Terrain }
        };
        private MapType _mapLayer;
        /// <summary>
        /// OnInitialized sets this to false, so the editable location pins it builds never open the
        /// item popup.
        /// </summary>
        private bool _hasPinPopup = true;
        /// <summary>
        /// Marks the latest load request. ConvertToPins drops any MapData whose timestamp differs,
        /// so late replies to older requests cannot overwrite newer pins.
        /// </summary>
        private DateTime _lastTimeStamp;
        /// <summary>
        /// Cleared at the start of every ShowPopup call, then filled and passed to the popup page
        /// as its navigation data.
        /// </summary>
        private ObservableCollection<ListItemViewModel> _listPinsWithSameLocation = new ObservableCollection<ListItemViewModel>();
        private MapSpan _currentVisibleRegion;
        private double _zoomLevel;
        private List<Position> _visibleAreaOnMap;
        private readonly IPopUpSelectionBuilder _popUpSelectionBuilder;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocationService _locationService;
        private readonly IImageService _imageService;
        private readonly IItemService _itemService;
        private readonly IMapService _mapService;
        private readonly IFeatureChecker _featureChecker;
        private readonly INetworkStateService _networkStateService;
        private readonly INavigationService _navigationService;

        #endregion

        #region Properties

        public List<Pin> ListPins
        {
            get => _listPins;
            set
            {
                SetProperty(ref _listPins, value);
            }
        }

        public bool HasPinPopup
        {
            get => _hasPinPopup;
            set => SetProperty(ref _hasPinPopup, value);
        }

        public ObservableCollection<ListItemViewModel> ListPinsWithSameLocation
        {
            get => _listPinsWithSameLocation;
            set => SetProperty(ref _listPinsWithSameLocation, value);
        }

        public List<Marker> PinsWithSameLocation
        {
            get { return _pinsWithSameLocation; }
            set { SetProperty(ref _pinsWithSameLocation, value); }
        }

        public List<CustomPinEntity> ListCustomPinIcons
        {
            get { return _listCustomPinIcons; }
            set { SetProperty(ref _listCustomPinIcons, value); }
        }

        /// <summary>
        ///     This viewmodel is mostly used for lists <br/>
        ///     In case when map is used inside page we use clusters. 
        /// </summary>
        public List<ListItemViewModel> ListItems
        {
            get => _listItems;
            set
            {
                _listItems = value;

                if (!_featureChecker.IsEnabled(Features.AbdKveri))
                {
                    ListPins = _listItems.SelectMany(ConstructPins).ToList();
                }
            }
        }

        public List<Position> VisibleAreaOnMap
        {
            get => _visibleAreaOnMap;
            set => SetProperty(ref _visibleAreaOnMap, value);
        }

        public MapType MapLayer
        {
            get => _mapLayer;
            set => SetProperty(ref _mapLayer, value);
        }

        public DateTime LastTimeStamp
        {
            get => _lastTimeStamp;
            set => SetProperty(ref _lastTimeStamp, value);
        }

        public MapSpan CurrentVisibleRegion
        {
            get => _currentVisibleRegion;
            set => SetProperty(ref _currentVisibleRegion, value);
        }

        public double ZoomLevel
        {
            get => _zoomLevel;
            set => SetProperty(ref _zoomLevel, value);
        }

        public Func<string, BitmapDescriptor> DescriptorProvider
        {
            // Each read returns a new function. That function turns a cluster size label into a
            // bitmap taken from the image service's cluster image stream.
            get => clusterSize => BitmapDescriptorFactory.FromStream(_imageService.GetClusterImage(clusterSize));
        }

        /// <summary>
        ///     Command for implementing displaying the Popup
        /// </summary>
        public ICommand PinClickedCommand { get; set; }

        /// <summary>
        ///     Command for pin drag end
        /// </summary>
        public ICommand PinDragEndCommand { get; set; }

        /// <summary>
        /// Command for showing map layers
        /// </summary>
        public ICommand ChangeMapLayerCommand { get; set; }

        public ICommand UpdatePinsOnMapCommand { get; set; }

        public ICommand UpdateLastTimeStampCommand { get; set; }

        public ListEntity List { get; set; }

        public string ListId { get; set; }

        /// <summary>
        /// A zoom of 0 or less becomes 1. Convert.ToInt32 rounds to the nearest integer, with
        /// halves going to the even value, so 20.6 gives 21 and 20.5 gives 20. This decides whether
        /// the zoom-21 overlap grouping applies.
        /// </summary>
        private int IntZoomLevel => Convert.ToInt32(ZoomLevel > 0 ? ZoomLevel : 1);

        #endregion

        #region Constructors

        public MapViewModel(
            INavigationService navigationService
            , ILocationService locationService
            , IAnalytics analytics
            , IImageService imageService
            , IPopUpSelectionBuilder popUpSelectionBuilder
            , IMapService mapService
            , IItemService itemService
            , IDialogService dialogService
            , IFeatureChecker featureChecker
            , IEventAggregator eventAggregator
            , INetworkStateService networkStateService
            , ErrorCatcher errorCatcher) : base(navigationService, dialogService, analytics, errorCatcher)
        {
            _locationService = locationService;
            _imageService = imageService;
            _popUpSelectionBuilder = popUpSelectionBuilder;
            _eventAggregator = eventAggregator;
            _networkStateService = networkStateService;
            _mapService = mapService;
            _itemService = itemService;
            _featureChecker = featureChecker;
            _navigationService = navigationService;


            PinClickedCommand = new ErrorCommand(new Action<object>(ShowPopup));
            PinDragEndCommand = new ErrorCommand(new Action<object>(OnPinDragEnd));
            UpdatePinsOnMapCommand = new ErrorCommand(new Action<object>(UpdatePinsOnMap));
            ChangeMapLayerCommand = new SingleClickCommand(ShowMapLayerPopup);
            UpdateLastTimeStampCommand = new ErrorCommand(new Action(UpdateLastTimeStamp));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts a new request generation. Responses carrying the previous timestamp are then
        /// ignored by ConvertToPins.
        /// </summary>
        private void UpdateLastTimeStamp()
        {
            LastTimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Expects a RegionProperty and does nothing unless AbdKveri is enabled. It also skips the
        /// reload while a pin tap is still loading its popup.
        /// </summary>
        private void UpdatePinsOnMap(object obj)
        {
            if (_featureChecker.IsEnabled(Features.AbdKveri))
            {
                var region = (obj as RegionProperty).ToVisibleRegion();
                if (!_isPinClicked)
                {
                    // The request carries the list id, the region, the integer zoom and the
                    // current timestamp. Each response is converted to pins and applied through
                    // RefreshItems, and errors go to ErrorCatcher.
                    _mapService.LoadMapItems(ListId, region, IntZoomLevel, LastTimeStamp)
                        .Select(ConvertToPins)
                        .SafeSubscribe(RefreshItems, ErrorCatcher);
                }
            }
        }

        /// <summary>
        /// Returns null for a stale response, an empty list when there are no markers, and
        /// otherwise one pin per marker that should be displayed.
        /// </summary>
        private List<Pin> ConvertToPins(MapData data)
        {
            if (data.LastTimeStamp != LastTimeStamp)
            {
                return null;
            }

            var markersThatShouldDisplay = new List<Marker>();
            var markers = data.Markers;
            if (markers.Count == 0)
            {
                return new List<Pin>();
            }

            // At integer zoom 21 or more, markers that share a spot can no longer be told apart on
            // the map, so location markers within one metre are merged. For example, with three
            // such markers, the first one seen gets all three as ListOverlappingMarkers and is
            // flagged as overlapping. All three are then marked inspected, so only that first one
            // is shown.
            if (IntZoomLevel >= 21)
            { 
                var inspectedMarkers = new List<Marker>();
                //this checks the markers that are overlapping - meaning they will have same lat and lon

                foreach (var marker in markers)
                {
                    if (!inspectedMarkers.Contains(marker))
                    {
                        var repeatedMarkers = markers.Where(m => m.MarkerType == MarkerType.LocationMarker
                            && ComparePinLocations(new Position(marker.Latitude, marker.Longitude),
                                new Position(m.Latitude, m.Longitude))).ToList();
                        // A lone location marker matches itself, giving a count of 1, so it is
                        // shown without being flagged.
                        if (repeatedMarkers.Count > 1)
                        {
                            marker.ListOverlappingMarkers = repeatedMarkers;
                            marker.IsOverlappingMarker = true;
                            inspectedMarkers.AddRange(repeatedMarkers);
                        }

                        markersThatShouldDisplay.Add(marker);
                    }
                }                
            }
            else
            {
                // Below zoom 21, every marker is shown as it came from the service.
                markersThatShouldDisplay = markers.ToList();
            }

            return markersThatShouldDisplay.Select(p => p.ToPinItem(ListCustomPinIcons, _imageService)).ToList();
        }

        /// <summary>
        /// A null response means the data was stale, so the current pins are kept.
        /// </summary>
        private void RefreshItems(List<Pin> response)
        {
            if (response == null)
            {
                return;
            }
            ListPins = response;
        }

        private List<Pin> ConstructPins(ListItemViewModel item)
        {
            // Properties missing either latitude or longitude produce no pin. One item can yield
            // several pins.
            return item.Properties.Where(l => l.Location.Latitude.HasValue && l.Location.Longitude.HasValue)
                .Select(l => l.ToPin(item, ListCustomPinIcons)).ToList();
        }


        /// <summary>
        /// The current layer is passed as the preselected id. A dismissed picker returns null and
        /// leaves the layer unchanged.
        /// </summary>
        async void ShowMapLayerPopup()
        {
            //show selection pop up
            VelbeRa.Fennofen.Core.Models.PickerValueModelCore selectedRow =
                await _popUpSelectionBuilder.ShowSingleSelect(this, _mapTypes, (int)MapLayer);
            if(selectedRow != null)
            {
                //update map Layer
                if(selectedRow.Id != null)
                {
                    MapLayer = (MapType)selectedRow.Id;
                    //update selected value
                    _mapTypes.ForEach(t =>
                    {
                        // Leaves exactly the entry matching the new layer selected, so the picker
                        // shows it next time.
                        t.IsSelected = (int?)MapLayer == t.Id;
                    });
                }
            }
        }

        private async Task UpdateMapPositionToCurrentLocation()
        {
            // Falls back to Config.DefaultLocation when there is no last known fix. The visible
            // area becomes that single point.
            var location = await _locationService.GetLastKnownLocation() ?? Config.DefaultLocation;
            VisibleAreaOnMap = new List<Position> { location.ToPosition() };
        }

        /// <summary>
        /// Asks for the lowest accuracy. Initialize starts this without awaiting it, so its
        /// position replaces the quick last-known one whenever it arrives.
        /// </summary>
        private async Task GetAccurateLocation()
        {
            Core.Models.Location location = await _locationService.GetAccurateLocation(GeolocationAccuracy.Lowest);
            VisibleAreaOnMap = new List<Position> { location.ToPosition() };
        }


        /// <summary>
        /// Two positions count as the same when they are less than 0.001 km, or 1 m, apart. Points
        /// 0.5 m apart match, and points 2 m apart do not.
        /// </summary>
        private bool ComparePinLocations(Position old, Position current)
        {
            bool result = false;
            var locationOld = new Xamarin.Essentials.Location(old.Latitude, old.Longitude);
            var locationCurrent = new Xamarin.Essentials.Location(current.Latitude, current.Longitude);

            

            if (Xamarin.Essentials.Location.CalculateDistance(locationOld, locationCurrent, DistanceUnits.Kilometers) < 0.001)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Exact double equality, used by the popup path when AbdKveri is off. Positions that
        /// differ in the last digit do not match.
        /// </summary>
        private bool ComparePinLocationsOld(Position old, Position current)
        {
            if (old.Latitude.Equals(current.Latitude) && old.Longitude.Equals(current.Longitude))
            {
                return true;
            }

            return false;
        }

        private async Task GetCustomPinIcons()
        {
            ListCustomPinIcons = await _itemService.GetCustomPinIcons();
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // Returning from the popup must not rebuild the pins, or dragged positions shown on
            // the map would be reset.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                return;
            }

            // Initialize(false) loads the icons without moving the camera. OnInitialized runs only
            // after it completes, so the pins are built with the icons in place.
            Observable.FromAsync(async () => await Initialize(false)).SafeSubscribe(_ =>
            {
                OnInitialized(parameters);
            }, ErrorCatcher);

        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Reloads pins for the last recorded region when the page reappears. This needs a
            // region and a positive zoom stored earlier.
            if (CurrentVisibleRegion != null && ZoomLevel > 0)
            {
                RegionProperty region = new RegionProperty
                {
                    Span = CurrentVisibleRegion,
                    CameraZoom = ZoomLevel
                };

                ErrorCatcher.Wrap(UpdatePinsOnMap, region);
            }
        }

        void OnInitialized(INavigationParameters parameters)
        {
            // The parameters must carry a MapProperty. Pins become editable or read-only according
            // to prop.ReadOnly, and the view is fitted to all located properties.
            MapProperty prop = parameters.GetData<MapProperty>();
            _locationProperties = prop.LocationProperties.Where(locProperty => locProperty.ContainsLocation()).ToList();
            HasPinPopup = false;
            ListPins = _locationProperties.Select(locationProperty => locationProperty.ToEditablePin(ListCustomPinIcons, prop.ReadOnly))
                .ToList();
            VisibleAreaOnMap = _locationProperties.ToPositions();
        }

        public async Task Initialize(bool updateLocation = true)
        {
            // Custom icons load first. When updateLocation is true, a quick position is set and
            // then a more accurate one is started. A PermissionException from any of these steps
            // triggers a location permission request.
            await ErrorCatcher.WrapAsync(
                async () =>
                {
                    await GetCustomPinIcons();
                    if (updateLocation)
                    {
                        await UpdateMapPositionToCurrentLocation();
                        _ = GetAccurateLocation();
                    }
                },
                null,
                async exception =>
                {
                    if (exception is PermissionException)
                    {
                        await _locationService.RequestLocationPermission();
                    }
                });
        }

        public async void ShowPopup(object item)
        {
            // Cleared even when the method returns early below, so a stale list never outlives a
            // tap.
            _listPinsWithSameLocation.Clear();
            if (!HasPinPopup)
            {
                //else it shows the card even when we drag the viewer 
                return;
            }

            // This stops a second popup from opening while one is being built. On the AbdKveri
            // path the flag is reset in SetPinData, after navigation finishes, or when loading
            // the pin items fails.
            if (_isPopupShown)
            {
                return;
            }

            _isPopupShown = true;
            _isPinClicked = true;

            if (item is PinItemModel pinItem)
            {
                if (!_featureChecker.IsEnabled(Features.AbdKveri))
                {
                    _isPopupShown = false;
                    // Gathers the list items of every pin at exactly the tapped position. The
                    // popup flag is cleared before navigating, so repeat taps are not blocked.
                    ListPinsWithSameLocation = ListPins.Where(p => ComparePinLocationsOld(pinItem.PinPosition, p.Position))
                        .Select(l => l.Tag as ListItemViewModel).ToObservableCollection();

                    await this.NavigateTo<PinPopupViewViewModel>(ListPinsWithSameLocation, false);
                }
                else
                {
                    // get list of markers
                    List<Marker> markers = new List<Marker>();
                    // A marker that heads an overlap group loads every marker in the group.
                    // Otherwise only the tapped marker loads. If the item is not a Marker, an
                    // empty list is sent.
                    if (pinItem.Item is Marker selectedMarker)
                    {
                        if (selectedMarker.ListOverlappingMarkers.Count > 1)
                        {
                            markers = selectedMarker.ListOverlappingMarkers;
                        }
                        else
                        {
                            markers.Add(selectedMarker);
                        }
                    }

                    _mapService.LoadPinItems(markers, ListId)
                        .Do(_ => { }, _ =>
                        {
                            _isPinClicked = false;
                            _isPopupShown = false;
                        })
                        .SafeSubscribe(SetPinData, ErrorCatcher);
                }
            }
        }

        private async void SetPinData(StreamingResponse response)
        {
            // Wraps each returned item in a view model tied to List, for the popup.
            ListPinsWithSameLocation =
                response.Data.Select(p => new ListItemViewModel(p, List, _eventAggregator, _navigationService)).ToObservableCollection();
            // Cleared before navigating, so region reloads can resume while the popup is open.
            // _isPopupShown stays set until the navigation completes.
            _isPinClicked = false;
            await this.NavigateTo<PinPopupViewViewModel>(ListPinsWithSameLocation, false);

            _isPopupShown = false;
        }

        private void OnPinDragEnd(object item)
        {
            // Only editable pins, whose Item is a LocationProperty built in OnInitialized, are
            // handled.
            if (item is PinItemModel pinItem && pinItem.Item is LocationProperty prop)
            {
                foreach (LocationProperty property in _locationProperties.Where(property => property == prop))
                {
                    // Keeps three copies of the position in step: display text, location fields
                    // and serialized Value. The text uses invariant culture, for example
                    // "60.1699,24.9384", whatever the device locale.
                    property.DisplayTypedValue = string.Join(",",
                        pinItem.PinPosition.Latitude.ToString(CultureInfo.InvariantCulture),
                        pinItem.PinPosition.Longitude.ToString(CultureInfo.InvariantCulture));

                    property.Location.Latitude = pinItem.PinPosition.Latitude;
                    property.Location.Longitude = pinItem.PinPosition.Longitude;

                    property.Value = SerializeHelper.Serialize(property.LocationValueModel);
                }
            }
        }

        #endregion
    }
}
