/*
 * Boots the Xamarin.Forms app on Prism and DryIoc, then runs a local web server that serves
 * embedded HTML and two controllers. On platforms other than iOS, OnInitialized calls
 * InitializeApp; on iOS it is skipped there and InitializeApp has to be called separately. OnSleep
 * may show a sync reminder, then stops and drops the server, and OnResume builds a new one and
 * refreshes the current view models. App links go through the app links service but only run once
 * initialization has finished; any exception ends in an invalid-link alert.
 */
using System;
using System.Reflection;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.MobileApi.Controllers;
using VelbeRa.Fennofen.Core.MobileApi.WebServer;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.NotificationService;
using VelbeRa.Fennofen.Core.Services.SignalRService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Forms.Services.AppLinkActions.Resolver;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DryIoc;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Core.MobileApi.Controllers.Interfaces;
using VelbeRa.Fennofen.Forms.DI;
using LocalizationResources;
using VelbeRa.Controls;
using VelbeRa.Controls.Localization;

namespace VelbeRa.Fennofen.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        private INotificationService _notificationService;

        private IDialogService _dialogService;

        /// <summary>
        /// Set only after AppInitializer.Init completes. Links that arrive earlier are still parsed
        /// by the service, but their action is not run.
        /// </summary>
        private bool _isAppInitialized = false;

        /// <summary>
        /// Set only by the iOS and UWP entry points, so a link that reaches
        /// OnAppLinkRequestReceived directly sees whatever value was last stored.
        /// </summary>
        private bool _isAppLinkReceivedOnLaunch = false;

        /// <summary>
        /// The same id is shown in OnSleep and cancelled in InitializeApp, so a reminder left from
        /// a previous sleep is cleared on startup.
        /// </summary>
        private const int NotificationId = 1;

        /// <summary>
        /// Null between OnSleep and the next start, and replaced by a new instance on every start.
        /// </summary>
        public MobileWebServer MobileWebServer;

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        /// <summary>
        /// Stores the launch flag before handing off, because OnAppLinkRequestReceived reads it to
        /// decide on delays.
        /// </summary>
        public void OniOSAppLinkRequestReceived(Uri uri, bool isReceivedOnLaunch)
        {
            _isAppLinkReceivedOnLaunch = isReceivedOnLaunch;
            OnAppLinkRequestReceived(uri);
        }

        public void OnUWPAppLinkRequestReceived(Uri uri, bool isReceivedOnLaunch)
        {
            _isAppLinkReceivedOnLaunch = isReceivedOnLaunch;
            OnAppLinkRequestReceived(uri);
        }

        /// <summary>
        /// Because this is async void, an exception thrown by InitializeApp cannot be caught by the
        /// caller.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();

            if (Device.RuntimePlatform != Device.iOS)
            {
                await InitializeApp();
            }
        }

        public async Task InitializeApp()
        {
            // Translations are set up before anything is resolved, because resolved services and
            // the dialogs read AppResources strings.
            TranslateManager.InitializeTranslateManager(
                "LocalizationResources.AppResources",
                typeof(AppResources).GetTypeInfo().Assembly);
            
            RegisterResourceLoader();

            // Assigns a new container proxy each time this runs; every later Resolve call goes
            // through it.
            AppContainer.Container = new PrismProxy();
            _notificationService = AppContainer.Container.Resolve<INotificationService>();
            _dialogService = AppContainer.Container.Resolve<IDialogService>();

            NavigationPage.SetHasNavigationBar(this, false);

            _notificationService.Cancel(NotificationId);

            // Only after this await finishes is app-link execution enabled and the web server
            // started.
            await AppContainer.Container.Resolve<AppInitializer>().Init(NavigationService);

            _isAppInitialized = true;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the server start is queued on the main thread instead of running inline.
                Device.BeginInvokeOnMainThread(StartMobileWebServer);
            }
            else
            {
                StartMobileWebServer();
            }
        }

        protected override void OnSleep()
        {
            var databaseService = AppContainer.Container.Resolve<IDatabaseService>();
            var networkStateService = AppContainer.Container.Resolve<INetworkStateService>();
            // The reminder is shown only if the database is ready, the network is connected and
            // the job manager reports Inactive.
            if (databaseService.IsInitialized &&
                networkStateService.IsNetworkConnected &&
                AppContainer.Container.Resolve<IJobManager>().Status == JobManagerStatus.Inactive)
            {
                _notificationService.Show(AppResources.SynchronizeNotificationTitle,
                    AppResources.SynchronizeNotificationMessage, NotificationId);
            }

            // Not awaited, so OnSleep may return before the properties are written.
            Application.Current.SavePropertiesAsync();

            // Stopped, disposed and then set to null, so that OnResume builds a fresh instance
            // instead of reusing this one.
            MobileWebServer?.Stop();
            MobileWebServer?.Dispose();
            MobileWebServer = null;
        }

        /// <summary>
        /// Registers nothing. The container rules let concrete types be resolved without being
        /// registered.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        protected override void OnResume()
        {
            if (Device.RuntimePlatform != Device.iOS)
            {
                // On non-iOS platforms, an expired activity timer on the current page's view model
                // forces a logout.
                if ((MainPage as NavigationPage)?.CurrentPage.BindingContext is FennofenViewModel viewModel &&
                    viewModel.UserActivityService.IsTimerExpired())
                {
                    viewModel.CompleteLogout(null);
                }
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                Device.BeginInvokeOnMainThread(StartMobileWebServer);
            }
            else
            {
                StartMobileWebServer();
            }

            AppContainer.Container.Resolve<ISignalRService>()?.CheckConnection();

            AppContainer.Container.Resolve<LogoViewModel>().InitState();
            
            // Only on Android are the current view model's on-appearing disposables released when
            // the app resumes.
            if (Device.RuntimePlatform == Device.Android)
            {
                (((MainPage as NavigationPage)?.CurrentPage.BindingContext) as FennofenViewModel)?.DisposeOnAppearingDisposables();
            }

            var listPageViewModel = ((MainPage as NavigationPage)?.CurrentPage.BindingContext) as ListPageViewModel;
            // The page URL is not refreshed on UWP.
            if (listPageViewModel != null && Device.RuntimePlatform != Device.UWP)
            {
                listPageViewModel.RefreshPageUrl();
            }
            
            // Pushes true to everything subscribed to the resume notification.
            AppContainer.Container.Resolve<ISettingsService>()?.OnAppResume.OnNext(true);
        }

        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            try
            {
                // On UWP, a link received at launch waits 2000 ms before being processed.
                if (_isAppLinkReceivedOnLaunch && Device.RuntimePlatform == Device.UWP)
                {
                    await Task.Delay(2000);
                }

                var appLinksService = AppContainer.Container.Resolve<IAppLinksService>();
                appLinksService.InitializeAppLink(uri);

                var appLink = appLinksService.CurrentAppLink;
                // A link with the Default action type is parsed but no action is resolved or run
                // for it.
                if (_isAppInitialized && appLinksService.AppLinkIsInitialized() &&
                    appLink.LinkActionType != AppLinkActionType.Default)
                {
                    var appLinkAction =
                        AppContainer.Container.Resolve<IAppLinkActionResolver>().ResolveAppLinkAction(appLink);
                    appLinksService.SetAppLinkAction(appLinkAction);

                    await appLinksService.ExecuteAppLinkAction();
                }
            }
            catch (Exception)
            {
                // On iOS, a link that failed at launch waits 2200 ms before the alert is shown.
                if (_isAppLinkReceivedOnLaunch && Device.RuntimePlatform == Device.iOS)
                {
                    await Task.Delay(2200);
                }

                // Any failure inside the try block, whether in parsing, resolving or executing,
                // ends in this same alert.
                await Task.Run(() => _dialogService.ShowAlertAsync(AppResources.InvalidAppLink));
            }
        }

        protected override Rules CreateContainerRules()
        {
            // Concrete types resolve without registration, the constructor with resolvable
            // arguments is chosen, a later registration replaces an earlier one, and disposable
            // transients are tracked.
            return Rules.Default
                .WithAutoConcreteTypeResolution()
                .With(Made.Of(FactoryMethod.ConstructorWithResolvableArguments))
                .WithDefaultIfAlreadyRegistered(IfAlreadyRegistered.Replace)
                .WithTrackingDisposableTransients();
        }
        
        private void RegisterResourceLoader()
        {
            // Points the resource loader at this assembly.
            ResourceLoader.SetCallingAssembly(GetType().GetTypeInfo().Assembly);
        }

        private void StartMobileWebServer()
        {
            var itemsController = AppContainer.Container.Resolve<IItemsController>();
            var navigationController = AppContainer.Container.Resolve<INavigationController>();

            MobileWebServer = new MobileWebServer(itemsController, navigationController);
            MobileWebServer.Init();
            // Serves, under the root path, the embedded resources of AppInitializer's assembly
            // whose names start with that assembly's name followed by ".html.build". This happens
            // between Init and Start.
            MobileWebServer.RegisterEmbeddedResources("/",
                typeof(AppInitializer).Assembly, $"{typeof(AppInitializer).Assembly.GetName().Name}.html.build");
            MobileWebServer.Start();
        }
    }
}
