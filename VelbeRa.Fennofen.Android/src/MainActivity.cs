using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using FFImageLoading;
using FFImageLoading.Config;
using FFImageLoading.Forms.Platform;
using Plugin.Media;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using VelbeRa.Controls.Droid.CarouselView;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Core.Services.UserActivityService;
using VelbeRa.Fennofen.Forms;
using VelbeRa.Fennofen.Forms.UI.Commands;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppLinks;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Android;
using Android.App.AppSearch;
using AndroidX.Core.Content;
using Prism.Ioc;
using Debug = System.Diagnostics.Debug;
using Platform = Xamarin.Essentials.Platform;
using Popup = Rg.Plugins.Popup.Popup;

namespace VelbeRa.Fennofen.Android
{
    /// <summary>
    /// ConfigurationChanges keeps this activity alive through rotation, keyboard and dark mode
    /// changes, so Forms state survives. SingleTop sends a deep link to the running instance
    /// instead of stacking a new one.
    /// </summary>
    [Activity(Label = "VelbeRa", Theme = "@style/MyTheme.Splash", MainLauncher = true, ResizeableActivity = false,
        HardwareAccelerated = true,
        ConfigurationChanges =
            ConfigChanges.Keyboard | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize |
            ConfigChanges.ScreenLayout | ConfigChanges.UiMode, LaunchMode = LaunchMode.SingleTop,
        Exported = true)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataScheme = "velbera",
        DataHost = "*")]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            global::Xamarin.Forms.Forms.SetFlags("Disable_Accessibility_Experimental");

            CrossCurrentActivity.Current.Init(this, bundle);
            global::ZXing.Net.Mobile.Forms.Android.Platform.Init();
#if DEBUG
            global::Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
#endif
            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.SetFlags("CollectionView_Experimental");

            CachedImageRenderer.Init(true);

            global::VelbeRa.Controls.Droid.CarouselView.CarouselViewRenderer.Init();
            var config = new Configuration()
            {
                VerboseLogging = false,
                VerbosePerformanceLogging = false,
                VerboseMemoryCacheLogging = false,
                VerboseLoadingCancelledLogging = false
            };
            ImageService.Instance.Initialize(config);

            Rg.Plugins.Popup.Popup.Init(this);

            // Forms.Init must run before LoadApplication and before anything that builds Forms
            // pages.
            global::Xamarin.Forms.Forms.Init(this, bundle);

            AndroidAppLinks.Init(this);

            global::Xamarin.Essentials.Platform.Init(this, bundle);

            Xamarin.FormsGoogleMaps.Init(this, bundle);

            global::Trace.Droid.Starter.Init();

            LoadLongRunningTask();

            // App is built last, so every renderer and plugin above is ready when the first page
            // appears.
            LoadApplication(new App(new Setup()));
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            OnActivityResultInternal(requestCode, resultCode, data);

        }
        private async Task OnActivityResultInternal(int requestCode, Result resultCode, Intent data)
        {
            // These resolve from the Prism container, so they need LoadApplication to have run
            // first. Failures in the image handler go to ErrorCatcher and do not reach the
            // activity.
            var errorCatcher = Prism.PrismApplicationBase.Current.Container.Resolve<ErrorCatcher>();
            var imageService = Prism.PrismApplicationBase.Current.Container.Resolve<IImageService>();
            await errorCatcher.WrapAsync(() => imageService.OnActivityResult(requestCode, (int) resultCode, data));
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            if (DeviceInfo.Version.Major >= 13)
            {
                Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            else
                PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Runs whichever branch was taken above, so its callers always see the result.
            PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override bool OnKeyLongPress([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // A held key repeats. Checking RepeatCount == 1 sends the message once per hold, at
            // the first repeat.
            if (keyCode == Keycode.Back && e.RepeatCount == 1)
            {
                // Subscribers must use the same sender type (string) and the same message name.
                MessagingCenter.Send("LongBackPressed", "LongPressBackEvent");
            }

            return base.OnKeyLongPress(keyCode, e);
        }

        public override void OnBackPressed()
        {
            // An open popup takes the back press. Only when none is open does the normal activity
            // back handling run.
            Popup.SendBackPressed(base.OnBackPressed);
        }

        private void LoadLongRunningTask()
        {
            // Shared code starts or stops the service with MessagingCenter.Send<string>, using
            // these exact message names. A failure is reported to analytics instead of crashing
            // the app.
            Xamarin.Forms.MessagingCenter.Subscribe<string>("StartSynchronization", "StartLongRunningTaskMessage",
                ((message) =>
                {
                    try
                    {
                        var intent = new Intent(this, typeof(Services.BackgroundService));
                        StartService(intent);
                    }

                    catch (Exception ex)
                    {
                        AnalyticsHelper.UnhandledException(ex);
                    }
                }));

            Xamarin.Forms.MessagingCenter.Subscribe<string>("StopSynchronization", "StopLongRunningTaskMessage",
                ((message) =>
                {
                    try
                    {
                        var intent = new Intent(this, typeof(Services.BackgroundService));
                        StopService(intent);
                    }

                    catch (Exception ex)
                    {
                        AnalyticsHelper.UnhandledException(ex);
                    }
                }));
        }
        // Android calls this for every touch or key before dispatching it, so any input restarts
        // the inactivity countdown.
        public override void OnUserInteraction()
        {
            var service = Prism.PrismApplicationBase.Current.Container.Resolve<IUserActivityService>();
            service.RestartInactivityCountdown();
            base.OnUserInteraction();
        }

    }
}
