// Stand-in for Xamarin.Essentials' device facts (DeviceInfo, DeviceDisplay, AppInfo, Platform, MainThread):
// an Android 13 phone whose UI thread is Xamarin.Forms' main thread.
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;
        private DevicePlatform(string name) { _name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");
        public bool Equals(DevicePlatform other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => _name ?? "Unknown";
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => Build.VERSION.Release;
        public static Version Version => new Version(int.Parse(VersionString), 0);
    }

    public enum DisplayOrientation { Unknown = 0, Portrait = 1, Landscape = 2 }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
        { Width = width; Height = height; Density = density; Orientation = orientation; }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>The phone's screen in pixels, from the device's display metrics.</summary>
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var m = Android.Content.Res.Resources.System.DisplayMetrics;
                return new DisplayInfo(m.WidthPixels, m.HeightPixels, m.Density, m.HeightPixels >= m.WidthPixels ? DisplayOrientation.Portrait : DisplayOrientation.Landscape);
            }
        }
    }

    public static class AppInfo
    {
        public static string PackageName => Application.Context.PackageName;
        /// <summary>The version of the installed app: the assembly of its activity.</summary>
        public static Version Version => (Platform.CurrentActivity?.GetType().Assembly ?? System.Reflection.Assembly.GetEntryAssembly())?.GetName().Version ?? new Version(1, 0);
        /// <summary>
        /// Xamarin.Essentials takes both app version values from the installed package's version
        /// name, while here they come from an assembly version.
        /// </summary>
        public static string VersionString => Version.ToString(3);
        public static void ShowSettingsUI() => Application.Say("opens the settings of app " + PackageName);
    }

    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }
        public static Android.Content.Context AppContext => Application.Context;

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        /// <summary>The system's answer to a permission request; the phone grants what the app asks for.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            for (var i = 0; i < permissions.Length; i++)
                Application.Say($"permission {permissions[i]}: {(i < grantResults.Length ? grantResults[i] : Permission.Denied)}");
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => !Xamarin.Forms.Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }
}
