using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace VelbeRa.Fennofen.Forms.Common.PermissionHelper
{
    /// <summary>Checks and asks for the device permissions the app needs (camera, storage, photos).</summary>
    public static class PermissionHelperWrapper
    {
        /// <summary>True when the permission is granted, asking the user first when it is not yet.</summary>
        public static async Task<bool> GetPermissionStatus<T>() where T : BasePermission, new()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<T>();
            if (status != PermissionStatus.Granted)
            {
                status = await CrossPermissions.Current.RequestPermissionAsync<T>();
            }

            return status == PermissionStatus.Granted;
        }

        /// <summary>True when the permission is already granted; never asks.</summary>
        public static async Task<bool> CheckIfPermissionIsEnabled<T>() where T : BasePermission, new()
        {
            return await CrossPermissions.Current.CheckPermissionStatusAsync<T>() == PermissionStatus.Granted;
        }

        /// <summary>Asks once for the camera and storage permissions the app uses later.</summary>
        public static async Task CheckPermission()
        {
            await GetPermissionStatus<CameraPermission>();
            await GetPermissionStatus<StoragePermission>();
        }
    }
}
