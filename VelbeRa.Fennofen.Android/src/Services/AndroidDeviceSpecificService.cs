/*
 * Exposes Android device facts to shared code: whether the system navigation bar is configured to
 * show, a device identifier and the main display size, each recomputed on every read.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using VelbeRa.Fennofen.Core.Services;

namespace VelbeRa.Fennofen.Android.Services
{
    public class AndroidDeviceSpecificService : IDeviceSpecificService
    {
        public bool SoftKeysVisibility => ShouldShowNavigationBar();
        public string DeviceId => new UniqueIdAndroid().GetIdentifier();
        public Size ScreenSize => new Size(DeviceDisplay.MainDisplayInfo.Width,DeviceDisplay.MainDisplayInfo.Height);

        private static bool ShouldShowNavigationBar()
        {
            var resources = global::Android.App.Application.Context.Resources;
            // Reads the framework's own boolean resource by name from the android package.
            var showingIdentifier = resources.GetIdentifier("config_showNavigationBar", "bool", "android");
            var showing = resources.GetBoolean(showingIdentifier);

            return showing;
        }
    }
}
