/*
 * Drives a logo that shows connectivity as blue or red, fades views in while sync jobs run, and
 * shows an indicator and a maintenance marker. OnAppearing wires the handlers and OnDisappearing
 * unwires them, disposes the timer and uses the animator and disposables that OnAppearing created,
 * so the two must be called in pairs. Job manager status changes start or stop the animation and a
 * one-second timer. After five ticks, the timer forces the indicator visible. The Activity Center
 * command fetches the maintenance model, opens a popup and clears the unread-notification flag.
 */
using System;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.MaintenanceService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.NotificationsAlertService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Events;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.DebugPage;
using VelbeRa.Fennofen.Forms.UI.Popups.ActivityCenter;
using Plugin.Connectivity.Abstractions;
using Prism.Navigation;
using Prism.Events;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Controls.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using VelbeRa.Fennofen.Core.Models;
using System.Timers;
using Timer = System.Timers.Timer;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    public class LogoViewModel : ExtendedBindableBase
    {
        private readonly INetworkStateService _networkStateService;
        private readonly IAnalytics _analytics;
        private readonly IJobManager _jobManager;
        private readonly IFennofenScheduler _fennofenScheduler;
        private readonly IProfileService _profileService;
        private readonly IMaintenanceService _maintenanceService;
        private readonly IFeatureChecker _featureChecker;
        private readonly INotificationsAlertService _notificationsAlertService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ErrorCatcher _errorCatcher;
        private readonly Color _blueColor = Color.FromHex("#00B3FD");
        private readonly Color _redColor = Color.FromHex("#E61616");
        /// <summary>
        /// Created with a 1000 ms interval but not started here; StartTimer starts it, and
        /// OnAppearing replaces it after OnDisappearing has disposed it.
        /// </summary>
        private Timer _timer = new Timer(1000);
        /// <summary>
        /// Set by OnDisappearing; StartTimer refuses to start a disposed timer, and OnAppearing
        /// checks this flag to build a fresh one.
        /// </summary>
        private bool _isTimerDisposed;
        /// <summary>
        /// Counts timer ticks and is reset only by StopTimer or when the timer is recreated.
        /// </summary>
        private int _seconds = 0;
        private FadeInAnimator _fadeInAnimator;
        private CompositeDisposable _disposables;
        private SubscriptionToken _notificationsSubToken;
        private bool _userHasUnreadNotifications;
        /// <summary>
        /// Must be set before OnAppearing, because it chooses which status event is followed and
        /// whether maintenance is checked.
        /// </summary>
        public bool IsProfilesPage;
        public ICommand ShowDebugPageCommand { get; }
        public ICommand ShowActivityCenterCommand { get; }
        /// <summary>
        /// Assigned from outside; ShowDebugPage, UpdateMaintenanceMessage and ShowActivityCenter
        /// all navigate through it.
        /// </summary>
        public INavigationService NavigationService;
        public ICommand RightMouseClickCommand => ShowDebugPageCommand;
        private Color _logoColor;
        private bool _isLogoIndicatorVisible;
        private bool _isLogoMaintenanceVisible;

        public Color LogoColor
        {
            get => _logoColor;
            set => SetProperty(ref _logoColor, value);
        }

        public bool IsLogoIndicatorVisible
        {
            get => _isLogoIndicatorVisible;
            set => SetProperty(ref _isLogoIndicatorVisible, value);
        }

        public bool IsLogoMaintenanceVisible
        {
            get => _isLogoMaintenanceVisible;
            set => SetProperty(ref _isLogoMaintenanceVisible, value);
        }

        public LogoViewModel(INetworkStateService networkStateService, IAnalytics analytics, IJobManager jobManager, IFennofenScheduler fennofenScheduler,
            IProfileService profileService, IMaintenanceService maintenanceService, IFeatureChecker featureChecker, INotificationsAlertService notificationsAlertService,
            IEventAggregator eventAggregator, ErrorCatcher errorCatcher)
        { 
            _networkStateService = networkStateService;
            _analytics = analytics;
            _jobManager = jobManager;
            _fennofenScheduler = fennofenScheduler;
            _profileService = profileService;
            _maintenanceService = maintenanceService;
            _featureChecker = featureChecker;
            _notificationsAlertService = notificationsAlertService;
            _eventAggregator = eventAggregator;
            _errorCatcher = errorCatcher;

            ShowDebugPageCommand = new SingleClickCommandAsync<object>(ShowDebugPage);
            // The Activity Center command goes through the profile and maintenance check rather
            // than calling ShowActivityCenter directly.
            ShowActivityCenterCommand = new SingleClickCommandAsync(CheckForMaintenanceMessage);
        }

        public void OnAppearing(params View[] views)
        {
            _disposables = new CompositeDisposable();
            // A new animator is built for each appearance over the views passed in, and
            // OnDisappearing clears those views again.
            _fadeInAnimator = new FadeInAnimator(views) { AnimationInterval = 2000 };
            _fadeInAnimator.OnAnimationFinished += OnAnimationFinished;
            if (IsProfilesPage)
            {
                // The profiles page follows raw network state only and always hides the
                // maintenance marker.
                LogoColor = _networkStateService.IsNetworkConnected ? _blueColor : _redColor;
                SetMaintenanceIndicatorVisibility(false);   
                _networkStateService.NetworkStatusChanged += OnNetworkStatusChanged;
            }
            else
            {
                // Other pages need the server to be reachable for blue, and they may open the
                // maintenance popup as they appear.
                LogoColor = _networkStateService.IsNetworkConnectedAndServerReachable() ? _blueColor : _redColor;
                UpdateMaintenanceMessage();
                _networkStateService.ServerStatusChanged += OnNetworkStatusChanged;
            }

            // The token is set to null in OnDisappearing, so this check keeps a second appearance
            // from subscribing twice.
            if (_notificationsSubToken is null)
                _notificationsSubToken = _eventAggregator.GetEvent<NotificationsReadEvent>().Subscribe(() => { IsLogoIndicatorVisible = false;});

            // Status changes are observed on the dispatcher so that animation and timer work run
            // there; the subscription ends when OnDisappearing disposes the collection.
            _jobManager.StatusChanged
                .ObserveOn(_fennofenScheduler.Dispatcher)
                .Subscribe(OnStatusChanged)
                .DisposeWith(_disposables);
            // A disposed timer cannot be restarted, so a new one is made and the tick count starts
            // again from zero.
            if (_isTimerDisposed)
            {
                _timer = new Timer(1000);
                _isTimerDisposed = false;
                _seconds = 0;
            }
            // The handler is attached on every appearance and detached in OnDisappearing, so the
            // handler never runs twice per tick.
            _timer.Elapsed += _timer_Elapsed;
        }

        public override void OnDisappearing()
        {
            if(IsProfilesPage)
            {
                IsLogoIndicatorVisible = false;
                IsLogoMaintenanceVisible = false;
                _networkStateService.NetworkStatusChanged -= OnNetworkStatusChanged;
            }
            else
            {
                _networkStateService.ServerStatusChanged -= OnNetworkStatusChanged;
            }
            _timer.Elapsed -= _timer_Elapsed;
            _timer.Stop();
            // The timer is disposed here; OnAppearing recreates it on the next appearance of this
            // instance.
            _timer.Dispose();
            _isTimerDisposed = true;
            _fadeInAnimator.OnAnimationFinished -= OnAnimationFinished;
            // The views are cleared only after the stop task finishes, so the fade is not cut off
            // mid-step.
            _fadeInAnimator.Stop().ContinueWith(_ => _fadeInAnimator.ClearViews());
            _eventAggregator.UnsubscribeFromEvent<NotificationsReadEvent>(_notificationsSubToken);
            _notificationsSubToken = null;
            _disposables.Dispose();
            
        }

        public async Task InitState()
        {
            // Loads the unread flag once; the indicator then combines it with the feature check.
            _userHasUnreadNotifications = await _notificationsAlertService.UserHasUnreadNotifications();
            UpdateLogoIndicator();
        }

        public async Task InitAnimation()
        {
            // Check if animation needs to be started again after a resume
            if (_jobManager.Status == JobManagerStatus.JobSyncInProgress &&
                _networkStateService.IsNetworkConnectedAndServerReachable() &&
                _fadeInAnimator != null)
            {
                await _fadeInAnimator.Start();
            }
        }

        private async Task ShowDebugPage(object obj)
        {
            if (Device.RuntimePlatform != Device.UWP)
                Vibration.Vibrate();
            await NavigationService.NavigateTo<DebugPageViewModel>();
        }

        /// <summary>
        /// Handles both NetworkStatusChanged and ServerStatusChanged, so e.IsConnected means
        /// network or server reachability depending on the page.
        /// </summary>
        private async void OnNetworkStatusChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Change the logo color
            LogoColor = e.IsConnected ? _blueColor : _redColor;

            // Animation resumes only when connected and jobs are still queued; a disconnect always
            // stops it.
            if (e.IsConnected && _jobManager.HasJobsInQueue())
                await _fadeInAnimator.Start();
            else
                await _fadeInAnimator.Stop();
        }

        private void OnAnimationFinished(object sender, EventArgs e)
        {
            UpdateLogoIndicator();
        }

        private async void UpdateLogoIndicator(bool jobRunningMoreThanFiveSeconds = false)
        {
            // && binds tighter than ||, so the indicator shows when a job has run past five
            // seconds, or when the Activity Center feature is enabled and there are unread
            // notifications. For example, false || (true && false) hides it.
            await _errorCatcher.WrapAsync(async () => IsLogoIndicatorVisible =
                jobRunningMoreThanFiveSeconds || _featureChecker.IsEnabled(Features.ACTIVITY_CENTER) && _userHasUnreadNotifications);
        }

        private async void OnStatusChanged(JobManagerStatus status)
        {
            // Statuses other than these two are ignored.
            switch (status)
            {
                case JobManagerStatus.JobSyncInProgress:
                    {
                        StartTimer();
                        await _fadeInAnimator.Start();
                        break;
                    }
                case JobManagerStatus.JobSyncDone:
                    {
                        // If another job is still queued, the animation and timer keep running
                        // into the next sync.
                        if (!_jobManager.HasJobsInQueue())
                        {
                            await _fadeInAnimator.Stop();
                            StopTimer();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs on a timer thread, so the UI update is marshalled to the main thread. From the
        /// fifth tick on, every tick sets the indicator visible again until StopTimer runs.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _seconds++;
            if (_seconds >= 5)
            {
                Device.BeginInvokeOnMainThread(() => { UpdateLogoIndicator(true); });
            }
        }

        private void StartTimer()
        {
            // Enabled guards against restarting a running timer; the disposed flag guards against
            // starting one released in OnDisappearing.
            if (!_timer.Enabled && !_isTimerDisposed)
            {
                _timer.AutoReset = true;
                _timer.Start();
            }
        }

        private void StopTimer()
        {
            if (_timer.Enabled)
            {
                _timer.Stop();
                // The count is reset only when a running timer is stopped, so the next sync counts
                // its five seconds from zero.
                _seconds = 0;
            }
        }

        private async void UpdateMaintenanceMessage()
        {
            await _errorCatcher.WrapAsync(async () =>
            {
                var model = await _maintenanceService.GetMaintenanceModel();
                // The marker tracks whether any maintenance model exists, whether or not it has
                // already been shown.
                SetMaintenanceIndicatorVisibility(model != null);
                // The popup opens once per model, and it is marked as shown only after navigation
                // returns.
                if (model != null && !model.IsAlreadyShown)
                {
                    await NavigationService.NavigateTo<ActivityCenterPopupViewModel>(model);
                    await _maintenanceService.SetIsAlreadyShown();
                }
            });
        }

        private void SetMaintenanceIndicatorVisibility(bool isMessageShown)
        {
            IsLogoMaintenanceVisible = isMessageShown;
        }

        private async Task ShowActivityCenter(MaintenanceModel model = null)
        {
            await NavigationService.NavigateTo<ActivityCenterPopupViewModel>(model);
            // Opening the popup counts as reading the notifications, so the flag is cleared and
            // the indicator recomputed.
            _userHasUnreadNotifications = false;
            UpdateLogoIndicator();
        }

        public async Task CheckForMaintenanceMessage()
        {
            // Without a current profile the command does nothing, not even update the marker.
            if (_profileService.CurrentProfile != null)
            {
                var model = await _maintenanceService.GetMaintenanceModel();
                SetMaintenanceIndicatorVisibility(model != null);
                await ShowActivityCenter(model);
            }
        }
    }
}
