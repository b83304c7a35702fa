/*
 * Keeps application settings as strings in the profiles database, tracks whether the server's
 * current maintenance notice has been shown for the active profile's server, and watches the
 * device network and the server's reachability. The settings service supplies the proxy
 * credentials and page sizes. The maintenance service stores its shown notices through the
 * settings service. The network service probes the active profile's server through
 * RestClient.IsReachable. The casts in the constructors mean each service works only with the
 * concrete classes, not any implementation of the interfaces.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.RestClient;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Dto.LatestDto;

namespace VelbeRa.Fennofen.Core.Services.ApplicationSettingsService
{
    /// <summary>Application settings kept in the profiles database.</summary>
    public class ApplicationSettingsService : IApplicationSettingsService
    {
        /// <summary>Items per page when optimised for online use (small pages, fetched as needed) and otherwise.</summary>
        public const int OnlineItemsPerPage = 20;
        public const int OfflineItemsPerPage = 100;

        private readonly ProfilesDatabaseService _database;

        public ApplicationSettingsService(IProfilesDatabaseService database)
        {
            // Any other IProfilesDatabaseService implementation makes this cast throw
            // InvalidCastException.
            _database = (ProfilesDatabaseService)database;
        }

        public int NumberOfItemsPerPage
        {
            // A missing, unparsable or non-positive value falls back to the mode's default, e.g. a
            // stored "0" reads as 20 while optimised for online use.
            get => int.TryParse(Get(nameof(NumberOfItemsPerPage)), out var value) && value > 0 ? value : OptimizeForOnline ? OnlineItemsPerPage : OfflineItemsPerPage;
            set => Set(nameof(NumberOfItemsPerPage), value.ToString());
        }

        /// <summary>Switching resets the items per page to the new mode's default.</summary>
        public bool OptimizeForOnline
        {
            // Only the exact string "False" means off, so an unset value reads as true; the setter
            // writes bool.ToString, which gives "True" or "False".
            get => Get(nameof(OptimizeForOnline)) != bool.FalseString;
            set
            {
                Set(nameof(OptimizeForOnline), value.ToString());
                // Clearing the stored count makes the getter fall back, e.g. switching offline
                // makes the next read 100.
                Set(nameof(NumberOfItemsPerPage), null);
            }
        }

        public string ProxyUsername
        {
            get => Get(nameof(ProxyUsername));
            set => Set(nameof(ProxyUsername), value);
        }

        public string ProxyPassword
        {
            get => Get(nameof(ProxyPassword));
            set => Set(nameof(ProxyPassword), value);
        }

        /// <summary>
        /// Only the username is checked; an empty password is still sent with it.
        /// </summary>
        public bool HasProxyCredentials => !string.IsNullOrEmpty(ProxyUsername);

        public string Get(string key) => _database.GetSetting(key);

        public void Set(string key, string value) => _database.SetSetting(key, value);
    }
}

namespace VelbeRa.Fennofen.Core.Services.MaintenanceService
{
    using VelbeRa.Fennofen.Core.Services.ApplicationSettingsService;

    /// <summary>The server's maintenance notice for the active profile; whether it was shown is remembered per notice.</summary>
    public class MaintenanceService : IMaintenanceService
    {
        private readonly ProfileBasedRestClient _restClient;
        private readonly ApplicationSettingsService _settings;
        private readonly IProfileService _profileService;
        private string _lastNoticeKey;

        public MaintenanceService(IProfileBasedRestClient restClient, IApplicationSettingsService settings, IProfileService profileService)
        {
            _restClient = (ProfileBasedRestClient)restClient;
            _settings = (ApplicationSettingsService)settings;
            _profileService = profileService;
        }

        /// <summary>Null when the server has no notice due, or cannot be reached.</summary>
        public async Task<MaintenanceModel> GetMaintenanceModel()
        {
            MaintenanceModelDTO notice;
            try
            {
                notice = await _restClient.Get<MaintenanceModelDTO>("maintenance").ConfigureAwait(false);
            }
            catch (FennofenApiException e) when (e.IsOutOfReach)
            {
                return null;
            }

            if (string.IsNullOrEmpty(notice?.MaintenanceMessage))
            {
                return null;
            }

            // The message and the round-trip start time together form the key, so a changed text
            // or a new start date counts as a new notice and is shown again.
            _lastNoticeKey = $"{notice.MaintenanceMessage}|{notice.DisplayFrom:O}";
            return new MaintenanceModel { Message = notice.MaintenanceMessage, IsAlreadyShown = _settings.Get(SettingKey) == _lastNoticeKey };
        }

        /// <summary>
        /// Stores the key of the last notice fetched; before any fetch it does nothing, and it runs
        /// on the thread pool.
        /// </summary>
        public Task SetIsAlreadyShown() => Task.Run(() =>
        {
            if (_lastNoticeKey != null)
            {
                _settings.Set(SettingKey, _lastNoticeKey);
            }
        });

        /// <summary>
        /// Keyed by server address, so each server remembers its own notice; with no active profile
        /// the key ends in an empty address.
        /// </summary>
        private string SettingKey => "MaintenanceShown:" + _profileService.CurrentProfile?.ApiInfo?.ApiUrl;
    }
}

namespace VelbeRa.Fennofen.Core.Services.NetworkStateService
{
    /// <summary>
    /// The device's network (from the connectivity plugin) and whether the active profile's server
    /// answers, checked when the network changes and every half minute.
    /// </summary>
    public class NetworkStateService : INetworkStateService, IDisposable
    {
        /// <summary>
        /// Read once in the constructor, so a change affects only services created later.
        /// </summary>
        public static TimeSpan CheckInterval { get; set; } = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan ReachabilityTimeout = TimeSpan.FromSeconds(5);

        private readonly RestClient.RestClient _restClient;
        private readonly IProfileService _profileService;
        private readonly Timer _timer;
        /// <summary>
        /// Starts true, so the server counts as reachable until a check fails; volatile because
        /// timer and connectivity callbacks write it from other threads.
        /// </summary>
        private volatile bool _serverReachable = true;

        public NetworkStateService(IRestClient restClient, IProfileService profileService)
        {
            _restClient = (RestClient.RestClient)restClient;
            _profileService = profileService;
            CrossConnectivity.Current.ConnectivityChanged += OnConnectivityChanged;
            // The first check runs one interval after construction, not at once; the returned task
            // is discarded.
            _timer = new Timer(_ => CheckServer(), null, CheckInterval, CheckInterval);
        }

        public event EventHandler<ConnectivityChangedEventArgs> NetworkStatusChanged;
        public event EventHandler<ConnectivityChangedEventArgs> ServerStatusChanged;

        public bool IsNetworkConnected => CrossConnectivity.Current.IsConnected;

        public bool IsNetworkConnectedAndServerReachable() => IsNetworkConnected && _serverReachable;

        /// <summary>
        /// Without a network or with a malformed absolute URL, the result is false and no request
        /// is sent.
        /// </summary>
        public async Task<bool> IsAddressAvailable(string url) =>
            IsNetworkConnected && Uri.IsWellFormedUriString(url, UriKind.Absolute) && await _restClient.IsReachable(url, ReachabilityTimeout).ConfigureAwait(false);

        /// <summary>Checks the active profile's server now; raises ServerStatusChanged when the answer changes.</summary>
        public async Task CheckServer()
        {
            var apiUrl = _profileService.CurrentProfile?.ApiInfo?.ApiUrl;
            // With no active profile nothing is checked and the stored state is kept.
            if (apiUrl == null)
            {
                return;
            }

            var reachable = await IsAddressAvailable(apiUrl).ConfigureAwait(false);
            // Raises the event only on change: stored true, answer false, stores false and reports
            // IsConnected false.
            if (reachable != _serverReachable)
            {
                _serverReachable = reachable;
                ServerStatusChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = IsNetworkConnectedAndServerReachable() });
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
            // The plugin's event is static, so without this it would keep the service alive and
            // calling back.
            CrossConnectivity.Current.ConnectivityChanged -= OnConnectivityChanged;
        }

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            NetworkStatusChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = e.IsConnected });
            // Reports the stored reachability at once; the fresh check below raises the event a
            // second time only if the answer differs.
            ServerStatusChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = IsNetworkConnectedAndServerReachable() });
            _ = CheckServer();
        }
    }
}
