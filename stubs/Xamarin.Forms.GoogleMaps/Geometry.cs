// Stands in for Xamarin.Forms.GoogleMaps value types: Position, Distance, MapSpan, Bounds, CameraPosition, CameraUpdate(Factory),
// Pin, BitmapDescriptor(Factory), the enums and event args.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType { Street, Satellite, Hybrid, Terrain, None }
    public enum PinType { Generic, Place, SavedPin, SearchResult }
    public enum AnimationStatus { Canceled, Finished }

    public struct Position : IEquatable<Position>
    {
        /// <summary>Latitude is clamped to ±90, longitude wrapped into ±180.</summary>
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = longitude > 180 || longitude < -180 ? ((longitude + 180) % 360 + 360) % 360 - 180 : longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        public override bool Equals(object obj) => obj is Position other && Equals(other);
        public override int GetHashCode() => (Latitude.GetHashCode() * 397) ^ Longitude.GetHashCode();
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
        public override string ToString() => $"{Latitude}, {Longitude}";
    }

    public struct Distance
    {
        public Distance(double meters) { Meters = meters; }
        public double Meters { get; }
        public double Kilometers => Meters / 1000;
        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
        public static Distance FromMiles(double miles) => new Distance(miles * 1609.344);
    }

    public sealed class MapSpan
    {
        private const double KilometersPerDegree = 40075.017 / 360;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.993203677616636E-06), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.993203677616636E-06), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }
        public Distance Radius => Distance.FromKilometers(Math.Min(LatitudeDegrees * KilometersPerDegree, LongitudeDegrees * KilometersPerDegree * Math.Cos(Center.Latitude * Math.PI / 180)) / 2);

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = radius.Kilometers / KilometersPerDegree;
            return new MapSpan(center, 2 * latitudeDegrees, 2 * latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180));
        }

        public Bounds ToBounds() => new Bounds(new Position(Center.Latitude - LatitudeDegrees / 2, Center.Longitude - LongitudeDegrees / 2),
            new Position(Center.Latitude + LatitudeDegrees / 2, Center.Longitude + LongitudeDegrees / 2));
    }

    public sealed class Bounds
    {
        public Bounds(Position southWest, Position northEast) { SouthWest = southWest; NorthEast = northEast; }

        public Position SouthWest { get; }
        public Position NorthEast { get; }
        public Position Center => new Position((SouthWest.Latitude + NorthEast.Latitude) / 2, (SouthWest.Longitude + NorthEast.Longitude) / 2);
        public double Height => NorthEast.Latitude - SouthWest.Latitude;
        public double Width => NorthEast.Longitude - SouthWest.Longitude;

        public static Bounds FromPositions(IEnumerable<Position> positions)
        {
            var list = positions.ToList();
            if (list.Count == 0) throw new ArgumentException("At least one position is needed.", nameof(positions));
            return new Bounds(new Position(list.Min(p => p.Latitude), list.Min(p => p.Longitude)),
                new Position(list.Max(p => p.Latitude), list.Max(p => p.Longitude)));
        }
    }

    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom, double bearing = 0, double tilt = 0)
        {
            Target = target;
            Zoom = zoom;
            Bearing = bearing;
            Tilt = tilt;
        }

        public Position Target { get; }
        public double Zoom { get; }
        public double Bearing { get; }
        public double Tilt { get; }
    }

    /// <summary>Where to move the camera: a position (with zoom) or bounds to fit with padding (in dp).</summary>
    public sealed class CameraUpdate
    {
        internal CameraUpdate(Position position, double? zoom) { Position = position; Zoom = zoom; }
        internal CameraUpdate(Bounds bounds, int padding) { Bounds = bounds; Padding = padding; }

        public Position Position { get; }
        public double? Zoom { get; }
        public Bounds Bounds { get; }
        public int Padding { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPosition(Position position) => new CameraUpdate(position, null);
        public static CameraUpdate NewPositionZoom(Position position, double zoom) => new CameraUpdate(position, zoom);
        public static CameraUpdate NewBounds(Bounds bounds, int padding) => new CameraUpdate(bounds, padding);
        /// <summary>
        /// Only the target and zoom are kept, so the camera's bearing and tilt are dropped;
        /// Xamarin.Forms.GoogleMaps keeps the whole CameraPosition for this kind of update.
        /// </summary>
        public static CameraUpdate NewCameraPosition(CameraPosition camera) => new CameraUpdate(camera.Target, camera.Zoom);
    }

    public enum BitmapDescriptorType { Default, Bundle, Stream }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(BitmapDescriptorType type, string id) { Type = type; Id = id; }

        public BitmapDescriptorType Type { get; }
        public string Id { get; }
        public Color Color { get; internal set; }
        public string BundleName { get; internal set; }
        public Stream Stream { get; internal set; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(Color color) => new BitmapDescriptor(BitmapDescriptorType.Default, color.ToHex()) { Color = color };
        public static BitmapDescriptor FromBundle(string bundleName) => new BitmapDescriptor(BitmapDescriptorType.Bundle, bundleName) { BundleName = bundleName };
        public static BitmapDescriptor FromStream(Stream stream, string id = null) => new BitmapDescriptor(BitmapDescriptorType.Stream, id ?? Guid.NewGuid().ToString()) { Stream = stream };
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public object Tag { get; set; }
        public BitmapDescriptor Icon { get; set; }
        public bool IsDraggable { get; set; }
        public bool IsVisible { get; set; } = true;
        /// <summary>The icon point placed on Position, as fractions of the icon size; (0.5, 1) is the bottom middle.</summary>
        public Point Anchor { get; set; } = new Point(0.5, 1);
    }

    public sealed class UiSettings
    {
        public bool CompassEnabled { get; set; }
        public bool MyLocationButtonEnabled { get; set; }
        public bool ZoomControlsEnabled { get; set; } = true;
        public bool ZoomGesturesEnabled { get; set; } = true;
        public bool ScrollGesturesEnabled { get; set; } = true;
    }

    public sealed class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin) { Pin = pin; }
        public Pin Pin { get; }
        /// <summary>Set by a handler that does its own thing, so the map shows no info window.</summary>
        public bool Handled { get; set; }
    }

    public sealed class PinDragEventArgs : EventArgs
    {
        public PinDragEventArgs(Pin pin) { Pin = pin; }
        public Pin Pin { get; }
    }

    public sealed class MyLocationButtonClickedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class CameraMoveStartedEventArgs : EventArgs
    {
        public CameraMoveStartedEventArgs(bool isGesture) { IsGesture = isGesture; }
        public bool IsGesture { get; }
    }

    public sealed class CameraChangedEventArgs : EventArgs
    {
        public CameraChangedEventArgs(CameraPosition position) { Position = position; }
        public CameraPosition Position { get; }
    }

    public sealed class CameraIdledEventArgs : EventArgs
    {
        public CameraIdledEventArgs(CameraPosition position) { Position = position; }
        public CameraPosition Position { get; }
    }
}
