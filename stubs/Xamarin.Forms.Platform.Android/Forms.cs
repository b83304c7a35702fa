// Stand-in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android: Init installs the device's platform services
// (main-thread queue, timers, ticker, named sizes, system resources, property store) as the Android platform does.
using System;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static partial class Forms
    {
        static string[] s_flags = new string[0];

        public static bool IsInitialized { get; private set; }

        /// <summary>Called by the Android head as Init(activity, bundle); the text device needs no arguments.</summary>
        public static void Init(params object[] args)
        {
            DeviceHost.MainThread.BindToCurrentThread();
            if (IsInitialized)
                return;
            Device.PlatformServices = new DevicePlatformServices();
            Device.Info = new DeviceScreenInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(s_flags);
            DependencyService.Register<ISystemResourcesProvider, DeviceResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            // Style sheets and XAML resources load through Xamarin.Forms.Xaml's ResourcesLoader, found among the loaded assemblies.
            System.Reflection.Assembly.Load("Xamarin.Forms.Xaml");
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute), typeof(ExportImageSourceHandlerAttribute), typeof(ExportFontAttribute) });
            IsInitialized = true;
        }

        /// <summary>A phone starts its app once per process; the text device may start it again, so later flags are kept for the record only.</summary>
        public static void SetFlags(params string[] flags)
        {
            s_flags = flags ?? new string[0];
        }
    }
}
