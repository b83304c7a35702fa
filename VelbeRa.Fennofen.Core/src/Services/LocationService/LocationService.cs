using System;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;

namespace VelbeRa.Fennofen.Core.Services.LocationService
{
    /// <summary>The device's position through Essentials' geolocation, asked for the location permission.</summary>
    public class LocationService : ILocationService
    {
        public async Task<Models.Location> GetLastKnownLocation() => ToModel(await Geolocation.GetLastKnownLocationAsync().ConfigureAwait(false));

        public async Task<Models.Location> GetAccurateLocation(GeolocationAccuracy accuracy) =>
            ToModel(await Geolocation.GetLocationAsync(new GeolocationRequest(accuracy, TimeSpan.FromSeconds(10))).ConfigureAwait(false));

        public async Task<bool> HasLocationPermission() =>
            await CrossPermissions.Current.CheckPermissionStatusAsync<LocationWhenInUsePermission>().ConfigureAwait(false) == PermissionStatus.Granted;

        public Task<PermissionStatus> RequestLocationPermission() => CrossPermissions.Current.RequestPermissionAsync<LocationWhenInUsePermission>();

        private static Models.Location ToModel(Location location) => location == null
            ? null
            : new Models.Location(location.Latitude, location.Longitude) { Altitude = location.Altitude, Accuracy = location.Accuracy, Timestamp = location.Timestamp };
    }
}
