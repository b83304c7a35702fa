using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;

namespace VelbeRa.Fennofen.Android.Services
{
    /// <summary>
    /// The long-running synchronisation, started by MainActivity once a profile has loaded and stopped by
    /// StopService. While it runs, it starts the loaded profile's job queue and starts it again every
    /// <see cref="RetryInterval"/>, so changes left waiting (server out of reach, app in the background)
    /// are sent without the user opening a page.
    /// </summary>
    [Service(Exported = false)]
    public class BackgroundService : Service
    {
        private static readonly TimeSpan RetryInterval = TimeSpan.FromMinutes(1);

        private CancellationTokenSource _cancellation;

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // A second start while running changes nothing.
            if (_cancellation == null)
            {
                _cancellation = new CancellationTokenSource();
                var token = _cancellation.Token;
                Task.Run(() => Synchronize(token), token);
            }

            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            _cancellation?.Cancel();
            _cancellation = null;
            base.OnDestroy();
        }

        private static async Task Synchronize(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var jobManager = AppContainer.Resolve<IJobManager>();
                    if (jobManager.Status == JobManagerStatus.Inactive)
                    {
                        jobManager.Start();
                    }
                }
                catch (Exception ex)
                {
                    AnalyticsHelper.Exception(ex);
                }

                try
                {
                    await Task.Delay(RetryInterval, token).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }
        }
    }
}
