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
        /// The default: the Fennofen app, started as Android starts it, by creating 002's MainActivity and calling
        /// OnCreate (its Forms.Init and LoadApplication(new App(new Setup())) reach this device through DeviceHost).
        /// To be wired once 002 builds on the Android stand-in.
        /// </summary>
        public static void Fennofen()
        {
            throw new NotSupportedException("the Fennofen app is not on this device yet: start Trace with --app trace");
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
