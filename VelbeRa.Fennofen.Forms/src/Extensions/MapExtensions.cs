/*
 * Converts map data into Xamarin.Forms.GoogleMaps pins, positions and a visible-region rectangle.
 * Each pin builder looks up a valid custom pin entity by marker code. On a match, the pin shows
 * that entity's downloaded image anchored from its metadata; otherwise it shows a default marker
 * tinted with a hex colour. ToPinItem also uses bundled cluster images for clusters and
 * overlapping markers.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.Extensions
{
    public static class MapExtensions
    {
        /// <summary>
        /// Labels the pin with the list item's id and keeps the list item in Tag; with no matching
        /// custom icon, pvm.PinColor goes to Color.FromHex unchanged.
        /// </summary>
        public static Pin ToPin(this ItemPropertyViewModel pvm, ListItemViewModel listItem, List<CustomPinEntity> listCustomPins)
        {
            var customIcon = TryGetCustomIcon(pvm.MarkerCode, listCustomPins);

            var pin = new Pin()
            {
                Type = PinType.Place,
                Position = GetPosition(pvm.Location),
                Label = listItem.Id.ToString(),
                Tag = listItem,
                Icon = GetPinIcon(customIcon, pvm.PinColor)
            };
            if (customIcon != null)
            {
                pin.SetOffsetForCustomIcon(customIcon);
            }

            return pin;
        }

        // Display collection item
        public static Pin ToPinItem(this Marker marker, List<CustomPinEntity> listCustomPins, IImageService imageService)
        {
            var customIcon = TryGetCustomIcon(marker.MarkerCode, listCustomPins);

            // Markers of type Pin get the custom icon or a colour defaulting to "#FF0000"; any
            // other type gets a cluster image chosen from ClusterSize.
            var pin = new Pin()
            {
                Type = PinType.Place,
                Position = GetPosition(marker.Latitude, marker.Longitude),
                Label = marker.Id,
                Tag = marker,
                Icon = marker.MarkerType == MarkerType.Pin ? GetPinIcon(customIcon, marker.Color ?? "#FF0000") : GetClusterIcon(marker.ClusterSize)
            };

            // The custom anchor is set before the checks below, which overwrite it with the centre
            // (0.5, 0.5) for overlapping markers and for markers of type Marker.
            if (customIcon != null)
            {
                pin.SetOffsetForCustomIcon(customIcon);
            }

            // The overlap count replaces any icon chosen above, e.g. 3 overlapping markers give
            // the small cluster image and 12 give the large one.
            if (marker.IsOverlappingMarker)
            {
                pin.Icon = GetClusterIcon(marker.ListOverlappingMarkers.Count);
                pin.Anchor = new Point(0.5, 0.5);
            }

            if(marker.MarkerType == MarkerType.Marker)
            {
                pin.Anchor = new Point(0.5, 0.5);
            }
            return pin;
        }

        public static Pin ToEditablePin(this LocationProperty locationProperty, List<CustomPinEntity> listCustomPins, bool isReadOnly = false)
        {
            var markerCode = string.IsNullOrEmpty(locationProperty.LocationValueModel.MarkerCode) ? string.Empty : locationProperty.LocationValueModel.MarkerCode;
            var customIcon = TryGetCustomIcon(markerCode, listCustomPins);
            // The stored colour gets a '#' prefix, e.g. "00FF00" becomes "#00FF00"; a null or
            // empty colour falls back to "#FF0000".
            var color = string.IsNullOrEmpty(locationProperty.LocationValueModel.Color) ? "#FF0000" : "#" + locationProperty.LocationValueModel.Color;

            // The pin is draggable only when neither the caller nor the property asks for
            // read-only.
            var isDraggable = !isReadOnly && !locationProperty.ReadOnly;

            var pin = new Pin()
            {
                IsDraggable = isDraggable,
                Type = PinType.Place,
                Position = GetPosition(locationProperty.Location),
                Label = locationProperty.Label,
                Tag = locationProperty,
                Icon = GetPinIcon(customIcon, color)
            };
            if (customIcon != null)
            {
                pin.SetOffsetForCustomIcon(customIcon);
            }

            // else - default marker offset is by default made on the middle point of the bottom of the pin image
            return pin;
        }

        /// <summary>
        /// Offsets the centre by half of each span, e.g. centre (50, 10) with latitude span 2 and
        /// longitude span 4 gives top 51, bottom 49, left 8 and right 12; CameraZoom is not read.
        /// </summary>
        public static VisibleRegionProperty ToVisibleRegion(this RegionProperty region)
        {
            var centerCoordinates = region.Span.Center;

            var halfOfLatSpan = region.Span.LatitudeDegrees / 2;
            var halfOfLonSpan = region.Span.LongitudeDegrees / 2;

            return new VisibleRegionProperty
            {
                LeftCorner = centerCoordinates.Longitude - halfOfLonSpan,
                RightCorner = centerCoordinates.Longitude + halfOfLonSpan,
                TopCorner = centerCoordinates.Latitude + halfOfLatSpan,
                BottomCorner = centerCoordinates.Latitude - halfOfLatSpan
            };
        }

        /// <summary>
        /// Turns the entity's pixel anchor into the fraction of image size that Pin.Anchor takes,
        /// e.g. AnchorX 16 on a 32-pixel-wide image gives 0.5; a zero Width or Height gives
        /// infinity or NaN.
        /// </summary>
        private static void SetOffsetForCustomIcon(this Pin pin, CustomPinEntity customIcon)
        {
            var offsetX = ((double)customIcon.AnchorX) / customIcon.Width;
            var offsetY = ((double)customIcon.AnchorY) / customIcon.Height;
            pin.Anchor = new Point(offsetX, offsetY);
        }

        /// <summary>
        /// Returns the first valid entity whose code is exactly equal, or null when none matches,
        /// which the builders treat as no custom icon.
        /// </summary>
        private static CustomPinEntity TryGetCustomIcon(string markerCode, List<CustomPinEntity> listCustomPins)
        {
            return listCustomPins.FirstOrDefault(p => p.MarkerCode == markerCode && p.IsValidMarker);
        }

        private static BitmapDescriptor GetPinIcon(CustomPinEntity customIcon, string pinColor)
        {
            if (customIcon == null)
            {
                return BitmapDescriptorFactory.DefaultMarker(Color.FromHex(pinColor));
            }

            return BitmapDescriptorFactory.FromStream(customIcon.DownloadedImageAsStream);
        }

        /// <summary>
        /// Counts under 5 map to the small image, 5 to 9 to medium, and 10 or more to large; on UWP
        /// the name is an Assets path with extension, elsewhere a bare bundle name.
        /// </summary>
        private static BitmapDescriptor GetClusterIcon(int clusterSize)
        {
            var deviceBundleImageLocation = Device.RuntimePlatform == Device.UWP ? "Assets/map_cluster_large.png" : "map_cluster_large";

            if (clusterSize < 5)
            {
                deviceBundleImageLocation = Device.RuntimePlatform == Device.UWP ? "Assets/map_cluster_small.png" : "map_cluster_small";
            }
            else if (clusterSize >= 5 && clusterSize < 10)
            {
                deviceBundleImageLocation = Device.RuntimePlatform == Device.UWP ? "Assets/map_cluster_medium.png" : "map_cluster_medium";
            }

            return BitmapDescriptorFactory.FromBundle(deviceBundleImageLocation);
        }

        /// <summary>
        /// Reads the nullable coordinates with .Value, so a missing latitude or longitude throws
        /// InvalidOperationException; ContainsLocation tests for that case.
        /// </summary>
        private static Position GetPosition(LocationValue location)
        {
            return new Position(location.Latitude.Value, location.Longitude.Value);
        }

        private static Position GetPosition(double latitude, double longitude)
        {
            return new Position(latitude, longitude);
        }

        public static Position ToPosition(this Core.Models.Location location)
        {
            return new Position(location.Latitude, location.Longitude);
        }

        /// <summary>
        /// Here missing coordinates become 0 instead of throwing, so an empty location maps to (0,
        /// 0).
        /// </summary>
        public static Position ToPosition(this LocationProperty location)
        {
            return new Position(location.Location.Latitude.GetValueOrDefault(), location.Location.Longitude.GetValueOrDefault());
        }

        public static List<Position> ToPositions(this IEnumerable<LocationProperty> locations)
        {
            return locations.Select(p => p.ToPosition()).ToList();
        }

        public static bool ContainsLocation(this LocationProperty locationProperty)
        {
            return locationProperty.Location.Latitude.HasValue && locationProperty.Location.Longitude.HasValue;
        }
    }
}
