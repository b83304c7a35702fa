/*
 * Registers the Android implementations of the shared service interfaces in the Prism container.
 * It extends AppSetup and runs its registrations first. It then maps each interface to one
 * concrete class as a singleton, so the container hands out one shared instance per interface.
 */
using VelbeRa.Fennofen.Android.Services;
using VelbeRa.Fennofen.Core.RestClient;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.FileService;
using VelbeRa.Fennofen.Core.Services.NetworkStatisticsService;
using VelbeRa.Fennofen.Core.Services.NotificationService;
using VelbeRa.Fennofen.Core.Services.PermissionService;
using VelbeRa.Fennofen.Core.Services.Storage;
using VelbeRa.Controls;
using VelbeRa.Controls.Droid;
using Prism.Ioc;
using VelbeRa.Fennofen.Forms;
using VelbeRa.Fennofen.Forms.Services;

namespace VelbeRa.Fennofen.Android
{
    public class Setup : AppSetup
    {
        public override void RegisterTypes(IContainerRegistry builder)
        {
            // The shared registrations from AppSetup come first, so the platform services below
            // are added on top of them.
            base.RegisterTypes(builder);

            builder.RegisterSingleton<IIntentService, AndroidIntentService>();
            builder.RegisterSingleton<IStorageService, AndroidStorageService>();
            builder.RegisterSingleton<IFileService, FileService>();
            builder.RegisterSingleton<IImageService, AndroidImageService>();
            builder.RegisterSingleton<ISettingsService, SettingsService>();
            builder.RegisterSingleton<IDeviceSpecificService, AndroidDeviceSpecificService>();
            builder.RegisterSingleton<IAttachmentHelper, AttachmentHelper>();
            builder.RegisterSingleton<INotificationService, AndroidNotificationService>();
            builder.RegisterSingleton<IDatabaseService, SingleProfileDatabaseService>();
            builder.RegisterSingleton<IHttpClientSettings, AndroidHttpClientSettings>();
            builder.RegisterSingleton<IPermissionService, AndroidPermissionService>();
            // These two services back the network statistics interfaces with the Android
            // connectivity and telephony lookups defined in this assembly.
            builder.RegisterSingleton<INetworkTypeService, AndroidNetworkTypeService>();
            builder.RegisterSingleton<INetworkSignalService, AndroidNetworkSignalService>();
        }
    }
}
