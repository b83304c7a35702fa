using Prism.Ioc;
using VelbeRa.Fennofen.Core.RestClient;
using VelbeRa.Fennofen.Core.Services.ApplicationSettingsService;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.MaintenanceService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.ProfileService;

namespace VelbeRa.Fennofen.Core
{
    /// <summary>
    /// Registers the profile, sign-in, database and REST services (part of CoreInitializer.Register).
    /// Some implementations reach the others' fuller members through these Core classes, so an
    /// interface here is replaced only together with the ones that use it.
    /// </summary>
    public static class CoreServices
    {
        public static void Register(IContainerRegistry registry)
        {
            registry.RegisterSingleton<IHttpClientSettings, HttpClientSettings>();
            registry.RegisterSingleton<IRestClient, RestClient.RestClient>();
            registry.RegisterSingleton<IProfileBasedRestClient, ProfileBasedRestClient>();
            registry.RegisterSingleton<IProfilesDatabaseService, ProfilesDatabaseService>();
            registry.RegisterSingleton<IDatabaseService, SingleProfileDatabaseService>();
            registry.RegisterSingleton<IApplicationSettingsService, ApplicationSettingsService>();
            registry.RegisterSingleton<IProfileService, ProfileService>();
            registry.RegisterSingleton<IProfileLoader, ProfileLoader>();
            registry.RegisterSingleton<IMaintenanceService, MaintenanceService>();
            registry.RegisterSingleton<INetworkStateService, NetworkStateService>();
        }
    }
}
