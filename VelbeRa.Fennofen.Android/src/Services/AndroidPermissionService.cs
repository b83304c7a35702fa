using VelbeRa.Fennofen.Core.Services.PermissionService;

namespace VelbeRa.Fennofen.Android.Services
{
    /// <summary>
    /// Android's runtime permissions. The app asks for them through Plugin.Permissions and Xamarin.Essentials,
    /// whose answers MainActivity.OnRequestPermissionsResult hands on, so the interface declares nothing to do here.
    /// </summary>
    public class AndroidPermissionService : IPermissionService
    {
    }
}
