using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.RestClient;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.SignalRService;
using VelbeRa.Fennofen.Core.Services.Storage;
using VelbeRa.Fennofen.Core.Synchronization.Jobs;
using VelbeRa.Fennofen.Core.Synchronization.Jobs.Notifications;

namespace VelbeRa.Fennofen.Core.Synchronization.JobManager
{
    /// <summary>
    /// The queue of synchronisation jobs, kept in the active profile's database. Once started (when
    /// a profile has loaded) it runs the waiting jobs one at a time in the order they were added,
    /// whenever the server is reachable; a job that cannot reach the server waits for the network
    /// to come back. A job's changes of state are published as snapshots: it finishes Done, or
    /// Failed when refused by the server, once.
    /// </summary>
    public class JobManager : IJobManager
    {
        private static readonly JobStatus[] Waiting = { JobStatus.Pending, JobStatus.QueuedToRun, JobStatus.Executing };

        private readonly SingleProfileDatabaseService _database;
        private readonly INetworkStateService _network;
        private readonly ISignalRService _signalR;
        private readonly Dictionary<JobType, Job> _jobs;
        private readonly BehaviorSubject<JobManagerStatus> _status = new BehaviorSubject<JobManagerStatus>(JobManagerStatus.Inactive);
        private readonly Subject<JobInfo> _jobStatusChanged = new Subject<JobInfo>();
        private readonly Subject<IJobNotification> _notifications = new Subject<IJobNotification>();
        private readonly Subject<string> _syncMessage = new Subject<string>();
        private int _running;
        private volatile bool _kicked;
        private bool _started;

        public JobManager(IDatabaseService database, INetworkStateService network, IProfileBasedRestClient restClient, IStorageService storage, ISignalRService signalR)
        {
            _database = (SingleProfileDatabaseService)database;
            _network = network;
            _signalR = signalR;
            var client = (ProfileBasedRestClient)restClient;
            _jobs = new Job[]
            {
                new ItemSynchronizationJob(), new CreateItemJob(), new UploadAttachmentJob(), new DownloadAttachmentJob(storage),
                new DeleteAttachmentJob(), new DeleteItemJob(), new ListScriptJob()
            }.SelectMany(j => j.Types.Select(t => (t, j))).ToDictionary(p => p.t, p => p.j.Use(client, _database));
            _network.ServerStatusChanged += (s, e) =>
            {
                if (e.IsConnected)
                {
                    Run();
                }
            };
        }

        public JobManagerStatus Status => _status.Value;
        public IObservable<JobManagerStatus> StatusChanged => _status.DistinctUntilChanged().Skip(1);
        public IObservable<JobInfo> JobStatusChanged => _jobStatusChanged.AsObservable();
        public IObservable<IJobNotification> JobCompletedNotifications => _notifications.AsObservable();
        public IObservable<string> SyncMessage => _syncMessage.AsObservable();

        /// <summary>Starts running the queue of the loaded profile (jobs left over from an earlier session first) and the server's push channel.</summary>
        public void Start()
        {
            _started = true;
            _signalR?.CheckConnection();
            Run();
        }

        /// <summary>Queues the job. A field update waiting for the same field takes the place of the earlier one.</summary>
        public async Task Add(JobInfo job)
        {
            await Task.Run(() => _database.Run<JobInfo, int>(c =>
            {
                var earlier = job.AlternativeId == null ? null : c.Table<JobInfo>().ToList()
                    .FirstOrDefault(j => j.AlternativeId == job.AlternativeId && j.JobType == job.JobType && j.Status == JobStatus.Pending);
                var merged = earlier == null ? null : Handler(job)?.Merge(earlier.SerializedData, job.SerializedData);
                if (merged != null)
                {
                    job.Id = earlier.Id;
                    job.DateCreated = earlier.DateCreated;
                    job.SerializedData = merged;
                }

                job.Status = JobStatus.Pending;
                job.Time = DateTime.Now;
                return job.Id == 0 ? c.Insert(job) : c.Update(job);
            })).ConfigureAwait(false);
            _jobStatusChanged.OnNext(Snapshot(job, job.Status));
            Run();
        }

        public List<JobInfo> GetAllJobs() => Query(jobs => jobs.OrderByDescending(j => j.Id).ToList()) ?? new List<JobInfo>();

        public bool HasJobsInQueue() => Query(jobs => jobs.Any(IsWaiting));

        public bool HasJobsInQueue(int itemId) => Query(jobs => jobs.Any(j => j.ItemId == itemId && IsWaiting(j)));

        /// <summary>Action-button and script jobs carry their list's id as AlternativeId.</summary>
        public bool HasQueuedOrRunnigActionButtonListScripts(string listId) =>
            Query(jobs => jobs.Any(j => (j.JobType == JobType.Action || j.JobType == JobType.Scripting) && j.AlternativeId == listId && IsWaiting(j)));

        /// <summary>The waiting or running job with the key, e.g. "12_sf7" for a change of item 12's status field; null when none.</summary>
        public JobInfo FindByAlternativeId(string alternativeId) =>
            Query(jobs => jobs.FirstOrDefault(j => j.AlternativeId == alternativeId && IsWaiting(j)));

        /// <summary>Removes the finished jobs from the activity list; waiting ones stay queued.</summary>
        public void ClearActiveJobsForSession() => WithJobs((c, jobs) =>
            jobs.Where(j => j.Status == JobStatus.Completed || j.Status == JobStatus.CompletedWithErrors).Sum(j => c.Delete<JobInfo>(j.Id)));

        public void SubscribeToJobStatusChanged(IEnumerable<JobType> jobTypes, Action<JobInfo> handler, CompositeDisposable disposables)
        {
            var types = jobTypes.ToList();
            disposables.Add(_jobStatusChanged.Where(j => types.Contains(j.JobType)).Subscribe(handler));
        }

        private static bool IsWaiting(JobInfo job) => Waiting.Contains(job.Status);

        private T Query<T>(Func<List<JobInfo>, T> query) => WithJobs((c, jobs) => query(jobs));

        /// <summary>Works on the stored jobs of the loaded profile; default when no profile is loaded.</summary>
        private T WithJobs<T>(Func<SQLite.SQLiteConnection, List<JobInfo>, T> work) =>
            _database.IsInitialized ? _database.Run<JobInfo, T>(c => work(c, c.Table<JobInfo>().ToList())) : default;

        private Job Handler(JobInfo job) => _jobs.TryGetValue(job.JobType, out var handler) ? handler : null;

        /// <summary>
        /// Starts the runner unless it runs already; it stops when the queue is empty or the server
        /// out of reach, and starts again on the next job, start or return of the server.
        /// </summary>
        private void Run()
        {
            _kicked = true;
            if (_started && Interlocked.CompareExchange(ref _running, 1, 0) == 0)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        _kicked = false;
                        while (await RunNext().ConfigureAwait(false))
                        {
                        }
                    }
                    finally
                    {
                        _status.OnNext(JobManagerStatus.Inactive);
                        Interlocked.Exchange(ref _running, 0);
                    }

                    // A job added while the runner was finishing is not left waiting.
                    if (_kicked)
                    {
                        Run();
                    }
                });
            }
        }

        /// <summary>Runs the oldest waiting job; false when there is none to run now.</summary>
        private async Task<bool> RunNext()
        {
            // Taken in one step, so that a change queued meanwhile is not merged into a running job.
            var job = _network.IsNetworkConnectedAndServerReachable() ? WithJobs((c, jobs) =>
            {
                var next = jobs.Where(IsWaiting).OrderBy(j => j.Id).FirstOrDefault();
                if (next != null)
                {
                    next.Status = JobStatus.Executing;
                    next.Time = DateTime.Now;
                    c.Update(next);
                }

                return next;
            }) : null;
            if (job == null)
            {
                return false;
            }

            _status.OnNext(JobManagerStatus.JobSyncInProgress);
            _jobStatusChanged.OnNext(Snapshot(job, JobStatus.Executing));
            try
            {
                var handler = Handler(job) ?? throw new FennofenException($"Jobs of type {job.JobType} cannot run on this device.");
                var notification = await handler.Execute(job).ConfigureAwait(false);
                Finish(job, JobStatus.Done, notification);
                return true;
            }
            catch (FennofenApiException e) when (IsOutOfReach(e))
            {
                // Tried again when the server can be reached (or the user signed in) again; the
                // network service is asked to look, so that it reports the server's return.
                job.Attempts++;
                Save(job, JobStatus.Pending);
                _ = (_network as Services.NetworkStateService.NetworkStateService)?.CheckServer();
                return false;
            }
            catch (Exception e)
            {
                job.ErrorMessage = e.Message;
                var notification = await SafeOnFailed(job, e).ConfigureAwait(false);
                Finish(job, JobStatus.Failed, notification);
                _syncMessage.OnNext(string.IsNullOrEmpty(job.DisplayTitle) ? e.Message : $"{job.DisplayTitle}: {e.Message}");
                return true;
            }
            finally
            {
                _status.OnNext(JobManagerStatus.JobSyncDone);
            }
        }

        private async Task<IJobNotification> SafeOnFailed(JobInfo job, Exception error)
        {
            try
            {
                return await (Handler(job)?.OnFailed(job, error) ?? Task.FromResult<IJobNotification>(null)).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool IsOutOfReach(FennofenApiException e) =>
            e.IsOutOfReach || e.ErrorType == FennofenApiException.ErrorEnum.ProxyAuthenticationRequired || e.ErrorType == FennofenApiException.ErrorEnum.Unauthorized;

        private void Finish(JobInfo job, JobStatus status, IJobNotification notification)
        {
            Save(job, status);
            if (notification != null)
            {
                _notifications.OnNext(notification);
            }
        }

        private void Save(JobInfo job, JobStatus status)
        {
            job.Status = status;
            job.Time = DateTime.Now;
            WithJobs((c, jobs) => c.Update(job));
            _jobStatusChanged.OnNext(Snapshot(job, status));
        }

        /// <summary>A copy with the status: listeners read it later, on their own thread.</summary>
        private static JobInfo Snapshot(JobInfo job, JobStatus status) => new JobInfo
        {
            Id = job.Id, JobType = job.JobType, Status = status, ItemId = job.ItemId, AlternativeId = job.AlternativeId, DisplayTitle = job.DisplayTitle,
            SerializedData = job.SerializedData, ErrorMessage = job.ErrorMessage, Attempts = job.Attempts, DateCreated = job.DateCreated, Time = job.Time
        };
    }
}
