// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and AndroidAppLinks: the activity hands the
// Forms application to the device screen (DeviceHost, which starts it), passes on deep links and the Back key.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android.AppLinks;
using FormsApplication = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private FormsApplication _application;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            global::Android.App.Application.Context = this;
        }

        /// <summary>Shows the application on the device, then hands it the deep link the activity was started with.</summary>
        protected void LoadApplication(FormsApplication application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            if (AndroidAppLinks.Instance != null)
                ((IApplicationController)application).SetAppIndexingProvider(AndroidAppLinks.Instance);
            DeviceHost.Activity = this;
            DeviceHost.LoadApplication(application);
            CheckForAppLink(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        private void CheckForAppLink(Intent intent)
        {
            if (_application == null || intent?.Action != Intent.ActionView || intent.Data == null) return;
            if (Uri.TryCreate(intent.Data.ToString(), UriKind.Absolute, out var link))
                _application.SendOnAppLinkRequestReceived(link);
        }

        /// <summary>Back goes to the top modal page (popping it unless it handles Back), then the main page; unhandled, the activity closes.</summary>
        public override void OnBackPressed()
        {
            var main = _application?.MainPage;
            var modal = main?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) main.Navigation.PopModalAsync();
                return;
            }
            if (main != null && main.SendBackButtonPressed()) return;
            base.OnBackPressed();
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppLinks
{
    /// <summary>The phone's app index: links the app registers are listed, as the search index would list them.</summary>
    public class AndroidAppLinks : IAppLinks, IAppIndexingProvider
    {
        private readonly List<IAppLinkEntry> _links = new List<IAppLinkEntry>();

        public static AndroidAppLinks Instance { get; private set; }
        public static void Init(Activity activity) => Instance = Instance ?? new AndroidAppLinks();

        IAppLinks IAppIndexingProvider.AppLinks => this;
        public IReadOnlyList<IAppLinkEntry> Links => _links;

        public void RegisterLink(IAppLinkEntry appLink)
        {
            DeregisterLink(appLink.AppLinkUri);
            _links.Add(appLink);
            global::Android.App.Application.Say($"indexes link '{appLink.Title}' {appLink.AppLinkUri}");
        }

        public void DeregisterLink(IAppLinkEntry appLink) => DeregisterLink(appLink.AppLinkUri);
        public void DeregisterLink(Uri appLinkUri) => _links.RemoveAll(l => l.AppLinkUri == appLinkUri);
    }
}
