// The apps the device starts, as their Android heads start them (Forms.Init, then LoadApplication).
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Phone
{
    public static class Apps
    {
        /// <summary>--app trace: Trace's own App, as Trace.Droid's activity would start it.</summary>
        public static void Trace()
        {
            Forms.Init();
            DeviceHost.LoadApplication(new global::Trace.App());
        }

        /// <summary>
        /// The default: the Fennofen app, started as Android starts it: the system creates the Android head's MainActivity and
        /// runs its OnCreate, whose Forms.Init and LoadApplication(new App(new Setup())) reach this device through
        /// DeviceHost.
        /// </summary>
        public static void Fennofen()
        {
            var activity = new VelbeRa.Fennofen.Android.MainActivity();
            // On Android the app's Personal folder is its files folder; .NET here takes Personal from XDG_DOCUMENTS_DIR.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", activity.FilesDir.AbsolutePath);
            activity.PerformCreate();
        }

        public static Action ByName(string name)
        {
            switch (name)
            {
                case null: return Fennofen;
                case "trace": return Trace;
                default: return null;
            }
        }
    }
}
