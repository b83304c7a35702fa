// Stands in for Plugin.Permissions 6.x (CrossPermissions, PermissionsImplementation, the generic permission classes and
// enums): a plain device stand-in whose permissions are granted; the device can change one with SetStatus.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown, Calendar, Camera, Contacts, Location, Microphone, Phone, Photos, Reminders, Sensors, Sms, Storage,
        Speech, LocationAlways, LocationWhenInUse, MediaLibrary
    }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    public class BasePermission
    {
        public BasePermission(Permission permission) { Permission = permission; }
        public Permission Permission { get; }
        public Task<PermissionStatus> CheckPermissionStatusAsync() => CrossPermissions.Current.CheckPermissionStatusAsync(Permission);
        public async Task<PermissionStatus> RequestPermissionAsync() => (await CrossPermissions.Current.RequestPermissionsAsync(Permission))[Permission];
    }

    public class CameraPermission : BasePermission { public CameraPermission() : base(Permission.Camera) { } }
    public class StoragePermission : BasePermission { public StoragePermission() : base(Permission.Storage) { } }
    public class PhotosPermission : BasePermission { public PhotosPermission() : base(Permission.Photos) { } }
    public class LocationPermission : BasePermission { public LocationPermission() : base(Permission.Location) { } }
    public class LocationWhenInUsePermission : BasePermission { public LocationWhenInUsePermission() : base(Permission.LocationWhenInUse) { } }
    public class LocationAlwaysPermission : BasePermission { public LocationAlwaysPermission() : base(Permission.LocationAlways) { } }
    public class MicrophonePermission : BasePermission { public MicrophonePermission() : base(Permission.Microphone) { } }

    public class PermissionsImplementation : IPermissions
    {
        private static readonly Lazy<PermissionsImplementation> _current = new Lazy<PermissionsImplementation>(() => new PermissionsImplementation());
        private readonly ConcurrentDictionary<Permission, PermissionStatus> _statuses = new ConcurrentDictionary<Permission, PermissionStatus>();

        public static PermissionsImplementation Current => _current.Value;

        /// <summary>What the user answered in the phone's settings; every permission starts granted.</summary>
        public void SetStatus(Permission permission, PermissionStatus status) => _statuses[permission] = status;

        /// <summary>
        /// A permission that SetStatus never set reads as Granted here, including Unknown and every
        /// other enum value, whereas the real plugin asks the platform for its current status.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            => Task.FromResult(_statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Granted);

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
            => CheckPermissionStatusAsync(new T().Permission);

        /// <summary>The user is not asked again: a permission keeps its status (granted unless the device changed it).</summary>
        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions.Distinct())
                result[permission] = await CheckPermissionStatusAsync(permission);
            return result;
        }

        public async Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
            => (await RequestPermissionsAsync(new T().Permission)).Values.Single();

        /// <summary>
        /// This always returns false here, whereas on Android the real plugin asks the current
        /// activity whether a rationale should be shown.
        /// </summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        /// <summary>
        /// This only writes a console line and returns true, whereas the real plugin opens the
        /// app's page in the phone's settings.
        /// </summary>
        public bool OpenAppSettings()
        {
            Console.WriteLine("[device] App settings opened.");
            return true;
        }

        /// <summary>Android's permission answers arrive here; requests are answered at once, so there is nothing to finish.</summary>
        public void OnRequestPermissionsResult<TResult>(int requestCode, string[] permissions, TResult[] grantResults) { }
    }

    public static class CrossPermissions
    {
        public static bool IsSupported => true;
        public static IPermissions Current => PermissionsImplementation.Current;
    }
}
