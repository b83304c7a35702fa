/*
 * Registers the job queue, server notifications, feedback and push services as singletons in the
 * Prism container. Every resolve of these interfaces therefore shares one instance for the app's
 * lifetime.
 */
using Prism.Ioc;
using VelbeRa.Fennofen.Core.Services.Feedback;
using VelbeRa.Fennofen.Core.Services.NotificationsAlertService;
using VelbeRa.Fennofen.Core.Services.SignalRService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;

namespace VelbeRa.Fennofen.Core
{
    /// <summary>Registers the job queue, the server's notifications and its push channel (part of CoreInitializer.Register).</summary>
    public static class CoreSync
    {
        public static void Register(IContainerRegistry registry)
        {
            registry.RegisterSingleton<IJobManager, JobManager>();
            registry.RegisterSingleton<INotificationsAlertService, NotificationsAlertService>();
            registry.RegisterSingleton<IFeedbackServiceBase, FeedbackService>();
            registry.RegisterSingleton<ISignalRService, SignalRService>();
        }
    }
}
