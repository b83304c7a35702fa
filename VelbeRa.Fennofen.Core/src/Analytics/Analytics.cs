/*
 * Collects the app's analytics: handled exceptions, messages and timed operations become EventLog
 * rows in a local SQLite file kept to the newest thousand, which are later uploaded in batches to
 * the signed-in profile's server. AnalyticsService is reached either injected or through the
 * static Analytics.Current, which it sets when constructed or initialized; exceptions reported
 * earlier are queued and replayed into it. EventBuilder stamps each event with times and managed
 * memory, EventStorage stores it without blocking the caller, and AzureEventLogSync reads unsynced
 * rows oldest first and marks them once uploaded. After OpenTelemetryUtils.Init, finished
 * activities of the app's source are recorded too.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using VelbeRa.Fennofen.Core.Analytics.Data;
using VelbeRa.Fennofen.Core.Analytics.EventBuilder;
using VelbeRa.Fennofen.Core.Analytics.Storage;
using VelbeRa.Fennofen.Core.Services.Storage;

namespace VelbeRa.Fennofen.Core.Analytics
{
    /// <summary>Records what the app does: handled exceptions and timed operations.</summary>
    public interface IAnalytics
    {
        void Initialize(IEventBuilder eventBuilder);
        void Exception(Exception exception, [CallerMemberName] string methodName = null);
        void Event(string message, double duration = 0, IDictionary<string, object> properties = null);

        /// <summary>Times the work until the returned object is disposed, then records it.</summary>
        IDisposable GetTimeMetric([CallerMemberName] string name = null);
    }

    /// <summary>Writes events built by the event builder into the event storage.</summary>
    public class AnalyticsService : IAnalytics
    {
        private readonly IEventStorage _storage;
        private IEventBuilder _eventBuilder;

        public AnalyticsService(IEventStorage storage, IEventBuilder eventBuilder)
        {
            _storage = storage;
            _eventBuilder = eventBuilder;
            // Registering here hands this instance any exceptions that were queued in Analytics
            // before it existed.
            Analytics.Current = this;
        }

        public void Initialize(IEventBuilder eventBuilder)
        {
            // A null builder keeps the one given to the constructor. The service is registered as
            // Current again either way, so the instance that called Initialize is the one that
            // receives queued exceptions.
            _eventBuilder = eventBuilder ?? _eventBuilder;
            Analytics.Current = this;
        }

        public void Exception(Exception exception, [CallerMemberName] string methodName = null)
        {
            // Null exceptions are dropped here, so the builder never has to handle them.
            if (exception == null)
            {
                return;
            }

            Store(_eventBuilder.BuildException(exception, methodName));
        }

        public void Event(string message, double duration = 0, IDictionary<string, object> properties = null) =>
            Store(_eventBuilder.Build(message, duration, properties));

        /// <summary>
        /// The callback captures name, so disposing the metric records an event named after the
        /// calling member with the elapsed milliseconds. For example, 250 ms of work in LoadAsync
        /// becomes Event("LoadAsync", 250).
        /// </summary>
        public IDisposable GetTimeMetric([CallerMemberName] string name = null) =>
            new TimeMetric(elapsed => Event(name, elapsed.TotalMilliseconds));

        private void Store(EventLog log)
        {
            Debug.WriteLine($"[Analytics] {log.Message}");
            // The write is not awaited, so callers return at once. A failed write only reaches the
            // debug output and is never thrown to the caller.
            _storage.Add(log).ContinueWith(t => Debug.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        private sealed class TimeMetric : IDisposable
        {
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
            private Action<TimeSpan> _onStop;

            public TimeMetric(Action<TimeSpan> onStop) => _onStop = onStop;

            public void Dispose()
            {
                _stopwatch.Stop();
                // Swapping the callback out means Dispose records only once. A second Dispose
                // finds null and does nothing beyond stopping the stopwatch again.
                Interlocked.Exchange(ref _onStop, null)?.Invoke(_stopwatch.Elapsed);
            }
        }
    }

    /// <summary>Static access to the app's analytics for code that has no injected instance.</summary>
    public static class Analytics
    {
        /// <summary>
        /// Holds exceptions reported while no analytics instance is set. It is guarded by locking
        /// the list itself.
        /// </summary>
        private static readonly List<Exception> Pending = new List<Exception>();

        /// <summary>The running analytics; exceptions logged before it exists are kept and handed over.</summary>
        public static IAnalytics Current
        {
            get => _current;
            set
            {
                _current = value;
                Exception[] pending;
                lock (Pending)
                {
                    // The queue is copied and emptied under the lock but replayed outside it, so
                    // the new instance's Exception calls never run while the lock is held.
                    // Replayed entries carry "Pending" as their method name.
                    pending = Pending.ToArray();
                    Pending.Clear();
                }

                foreach (var exception in pending)
                {
                    value?.Exception(exception, nameof(Pending));
                }
            }
        }

        private static IAnalytics _current;

        public static void Exception(Exception exception, [CallerMemberName] string methodName = null)
        {
            // The field is read once, so the null check and the call use the same instance even if
            // Current changes meanwhile.
            var current = _current;
            if (current != null)
            {
                current.Exception(exception, methodName);
                return;
            }

            lock (Pending)
            {
                Pending.Add(exception);
            }
        }

        /// <summary>Managed memory in use, in MB with two decimals, e.g. "12.34".</summary>
        public static string GetUsedMemoryInMegabytes() =>
            (GC.GetTotalMemory(false) / 1024d / 1024d).ToString("0.00", CultureInfo.InvariantCulture);
    }

    /// <summary>Short-hand logging into the app's analytics.</summary>
    public static class Log
    {
        /// <summary>
        /// Without a current instance the message is dropped. Error is different: it queues the
        /// exception until an instance is set.
        /// </summary>
        public static void Info(string message) => Analytics.Current?.Event(message);

        public static void Error(Exception exception, [CallerMemberName] string methodName = null) => Analytics.Exception(exception, methodName);
    }
}

namespace VelbeRa.Fennofen.Core.Analytics.Data
{
    /// <summary>A recorded event: a message, when it happened, how long it took and the memory then in use.</summary>
    public class EventLog
    {
        /// <summary>
        /// Row ids grow with each insert, so storage uses them as the order of arrival for
        /// trimming, for newest-first reads and for oldest-first syncing.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Message { get; set; }
        public DateTime EventLocalTimeStamp { get; set; }
        public DateTime EventUtcTimeStamp { get; set; }

        /// <summary>Duration in milliseconds; 0 for events that were not timed.</summary>
        public double EventDuration { get; set; }

        /// <summary>Managed memory in MB when the event was recorded.</summary>
        public double AppMemory { get; set; }
        public bool IsException { get; set; }
        public string ExceptionType { get; set; }
        public string StackTrace { get; set; }
        /// <summary>
        /// JSON of the event's properties, or null when there were none.
        /// </summary>
        public string SerializedProperties { get; set; }
        /// <summary>
        /// False on insert; MarkSynced sets it once the server has taken the event.
        /// </summary>
        public bool IsSynced { get; set; }
    }
}

namespace VelbeRa.Fennofen.Core.Analytics.EventBuilder
{
    using VelbeRa.Fennofen.Core.Analytics.Data;

    public interface IEventBuilder
    {
        EventLog Build(string message, double duration = 0, IDictionary<string, object> properties = null);
        EventLog BuildException(Exception exception, string methodName = null);
    }

    public class EventBuilder : IEventBuilder
    {
        public EventLog Build(string message, double duration = 0, IDictionary<string, object> properties = null)
        {
            // Both timestamps come from one DateTime.Now reading, so the local and UTC values
            // describe the same instant.
            var now = DateTime.Now;
            // Negative durations are clamped to 0, and an empty or null property map is stored as
            // null rather than "{}". Memory is rounded to two decimals of MB, so 13,107,200 bytes
            // gives 12.5.
            return new EventLog
            {
                Message = message ?? string.Empty,
                EventDuration = Math.Max(0, duration),
                EventLocalTimeStamp = now,
                EventUtcTimeStamp = now.ToUniversalTime(),
                AppMemory = Math.Round(GC.GetTotalMemory(false) / 1024d / 1024d, 2),
                SerializedProperties = properties == null || properties.Count == 0 ? null : JsonConvert.SerializeObject(properties)
            };
        }

        public EventLog BuildException(Exception exception, string methodName = null)
        {
            // With a method name the message reads, for example, "Save: Disk full"; without one it
            // is the bare exception message. StackTrace keeps exception.ToString(), which includes
            // the type, message, stack and inner exceptions.
            var log = Build(string.IsNullOrEmpty(methodName) ? exception.Message : $"{methodName}: {exception.Message}");
            log.IsException = true;
            log.ExceptionType = exception.GetType().FullName;
            log.StackTrace = exception.ToString();
            return log;
        }
    }
}

namespace VelbeRa.Fennofen.Core.Analytics.Storage
{
    using VelbeRa.Fennofen.Core.Analytics.Data;

    public interface IEventStorage
    {
        Task Add(EventLog log);

        /// <summary>The newest events first, at most count of them.</summary>
        Task<List<EventLog>> GetLogs(int count = EventStorage.MaxEvents);

        Task<List<EventLog>> GetUnsynced(int count);
        Task MarkSynced(IEnumerable<EventLog> logs);
    }

    /// <summary>Keeps the last MaxEvents events in an SQLite file in the app's storage folder.</summary>
    public class EventStorage : IEventStorage
    {
        /// <summary>
        /// Add deletes the oldest rows beyond this cap, and GetLogs returns this many rows by
        /// default.
        /// </summary>
        public const int MaxEvents = 1000;
        public const string FileName = "analytics.db3";

        private readonly Lazy<SQLiteAsyncConnection> _connection;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set once the table exists, so later calls skip the semaphore.
        /// </summary>
        private bool _tableCreated;

        public EventStorage(IStorageService storageService) : this(Path.Combine(storageService.RootFolder, FileName))
        {
        }

        internal EventStorage(string databasePath)
        {
            // The SQLite provider is initialised and the folder created only when the database is
            // first used, not when the storage is constructed.
            _connection = new Lazy<SQLiteAsyncConnection>(() =>
            {
                SQLitePCL.Batteries_V2.Init();
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databasePath)));
                return new SQLiteAsyncConnection(databasePath);
            });
        }

        public async Task Add(EventLog log)
        {
            var db = await Connection();
            await db.InsertAsync(log);
            var count = await db.Table<EventLog>().CountAsync();
            // After each insert, rows beyond the cap are removed oldest-first by Id. At 1,003 rows
            // the 3 lowest ids are deleted, leaving 1,000.
            if (count > MaxEvents)
            {
                await db.ExecuteAsync("DELETE FROM EventLog WHERE Id IN (SELECT Id FROM EventLog ORDER BY Id LIMIT ?)", count - MaxEvents);
            }
        }

        public async Task<List<EventLog>> GetLogs(int count = MaxEvents)
        {
            var db = await Connection();
            // Newest first: a count of 50 gives the rows with the 50 highest ids.
            return await db.Table<EventLog>().OrderByDescending(e => e.Id).Take(count).ToListAsync();
        }

        public async Task<List<EventLog>> GetUnsynced(int count)
        {
            var db = await Connection();
            // Oldest unsynced rows come first, so uploads follow the order in which the events
            // happened.
            return await db.Table<EventLog>().Where(e => !e.IsSynced).OrderBy(e => e.Id).Take(count).ToListAsync();
        }

        public async Task MarkSynced(IEnumerable<EventLog> logs)
        {
            var db = await Connection();
            // Each row is updated on its own, and the flag is also set on the objects passed in.
            foreach (var log in logs)
            {
                log.IsSynced = true;
                await db.UpdateAsync(log);
            }
        }

        private async Task<SQLiteAsyncConnection> Connection()
        {
            var db = _connection.Value;
            // This is the fast path once the table exists. Otherwise the semaphore lets only one
            // caller create the table, and the second check stops a caller that was waiting from
            // creating it again.
            if (_tableCreated)
            {
                return db;
            }

            await _lock.WaitAsync();
            try
            {
                if (!_tableCreated)
                {
                    await db.CreateTableAsync<EventLog>();
                    _tableCreated = true;
                }
            }
            finally
            {
                _lock.Release();
            }

            return db;
        }
    }
}

namespace VelbeRa.Fennofen.Core.Analytics.Sync
{
    using VelbeRa.Fennofen.Core.Analytics.Data;
    using VelbeRa.Fennofen.Core.Analytics.Storage;

    /// <summary>Sends stored events to the app's own server.</summary>
    public interface IEventLogUploader
    {
        /// <summary>True when the server took the events.</summary>
        Task<bool> Upload(IReadOnlyList<EventLog> logs);
    }

    /// <summary>Uploads the stored events that were not sent yet, in batches.</summary>
    public interface IAzureEventLogSync
    {
        /// <summary>Sends pending events; returns how many were sent.</summary>
        Task<int> Sync();
    }

    public class AzureEventLogSync : IAzureEventLogSync, IDisposable
    {
        public const int BatchSize = 100;
        /// <summary>
        /// The timer first fires one interval after construction and then every five minutes.
        /// </summary>
        public static readonly TimeSpan Interval = TimeSpan.FromMinutes(5);

        private readonly IEventStorage _storage;
        private readonly IEventLogUploader _uploader;
        private readonly Timer _timer;
        /// <summary>
        /// Holds 1 while a Sync runs. It is swapped atomically, so timer ticks and manual calls
        /// never overlap.
        /// </summary>
        private int _running;

        public AzureEventLogSync(IEventStorage storage, IEventLogUploader uploader)
        {
            _storage = storage;
            _uploader = uploader;
            // Timer ticks don't await Sync; a faulted run is only written to the debug output.
            _timer = new Timer(_ => Sync().ContinueWith(t => Debug.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted), null, Interval, Interval);
        }

        public async Task<int> Sync()
        {
            // A call made while another run is in progress returns 0 at once instead of waiting.
            if (Interlocked.Exchange(ref _running, 1) == 1)
            {
                return 0;
            }

            try
            {
                var sent = 0;
                while (true)
                {
                    var batch = await _storage.GetUnsynced(BatchSize);
                    // The loop stops on an empty batch or a refused upload. With 250 pending
                    // events it sends batches of 100, 100 and 50, then finds none and returns 250.
                    // A refused batch stays unsynced for the next run.
                    if (batch.Count == 0 || !await _uploader.Upload(batch))
                    {
                        return sent;
                    }

                    await _storage.MarkSynced(batch);
                    sent += batch.Count;
                }
            }
            finally
            {
                // The flag is reset in finally, so an exception from storage or the uploader
                // doesn't block every later run.
                Interlocked.Exchange(ref _running, 0);
            }
        }

        public void Dispose() => _timer.Dispose();
    }

    /// <summary>Sends the events to the signed-in profile's server; without one, or when it refuses, they stay pending.</summary>
    public class ServerEventLogUploader : IEventLogUploader
    {
        private readonly RestClient.ProfileBasedRestClient _restClient;
        private readonly Services.ProfileService.IProfileService _profileService;

        public ServerEventLogUploader(RestClient.IProfileBasedRestClient restClient, Services.ProfileService.IProfileService profileService)
        {
            _restClient = (RestClient.ProfileBasedRestClient)restClient;
            _profileService = profileService;
        }

        public async Task<bool> Upload(IReadOnlyList<EventLog> logs)
        {
            // Without a signed-in profile nothing is sent, and Sync stops with the events still
            // pending.
            if (_profileService.CurrentProfile == null)
            {
                return false;
            }

            try
            {
                await _restClient.Post<object>("analytics/events", logs).ConfigureAwait(false);
                return true;
            }
            catch (Exceptions.FennofenApiException)
            {
                // Only API errors count as a refusal; any other exception passes up through Sync.
                return false;
            }
        }
    }
}

namespace VelbeRa.Fennofen.Core.Analytics.LogProperties
{
    /// <summary>Pages named in log properties.</summary>
    public enum Page
    {
        /// <summary>
        /// Pages are logged by name through ToString, so "ListPage" is what gets logged, and
        /// renaming a member changes the logged text.
        /// </summary>
        ListHeaderPopupPage,
        ListPage,
        ItemDetailsPage,
        WelcomePage
    }

    /// <summary>What the user did on a page, as logged.</summary>
    public static class PageFunction
    {
        /// <summary>
        /// Used as the LogType of a user-interaction activity, so this text ends up in the recorded
        /// message.
        /// </summary>
        public const string UserTappedOnMapButton = "User tapped on the map button.";
        public const string UserTappedOnListButton = "User tapped on the list button.";
    }
}

namespace VelbeRa.Fennofen.Core.Analytics.Utils
{
    using VelbeRa.Fennofen.Core.Analytics.LogProperties;

    /// <summary>
    /// The app's ActivitySource and the tags its activities carry. Init listens to the source, so
    /// every finished activity is recorded as an event with its duration and tags.
    /// </summary>
    public static class OpenTelemetryUtils
    {
        public const string SourceName = "VelbeRa.Fennofen";
        public const string UserInteractionActivityName = "User interacted with UI.";

        /// <summary>
        /// Activities started on this source are only recorded once Init has added the listener.
        /// </summary>
        public static FennofenActivitySource FennofenActivitySource { get; } = new FennofenActivitySource(new ActivitySource(SourceName));

        private static ActivityListener _listener;

        public static void Init()
        {
            // Repeated calls keep the first listener, so activities are never recorded twice.
            if (_listener != null)
            {
                return;
            }

            // The listener hears only this source and samples everything, so tags are kept and
            // ActivityStopped fires for each finished activity.
            _listener = new ActivityListener
            {
                ShouldListenTo = source => source.Name == SourceName,
                Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllDataAndRecorded,
                ActivityStopped = Record
            };
            ActivitySource.AddActivityListener(_listener);
        }

        /// <summary>Records a finished activity: its name and log type as message, its tags as properties.</summary>
        internal static void Record(Activity activity)
        {
            var tags = activity.TagObjects.ToDictionary(t => t.Key, t => t.Value);
            // An activity named "User interacted with UI." with LogType "User tapped on the map
            // button." gives "User interacted with UI. User tapped on the map button.". An
            // ExceptionMessage tag then appends " Error: " and that message.
            var message = tags.TryGetValue(LogTypeKey, out var logType) && logType != null
                ? $"{activity.DisplayName} {logType}"
                : activity.DisplayName;
            if (tags.TryGetValue(ExceptionKey, out var error) && error != null)
            {
                message += $" Error: {error}";
            }

            // The duration is recorded in milliseconds and the tags become the event's JSON
            // properties. With no current analytics nothing is recorded.
            Analytics.Current?.Event(message, activity.Duration.TotalMilliseconds, tags);
        }

        public const string ActivityTypeKey = "ActivityType";
        public const string LogTypeKey = "LogType";
        public const string ExceptionKey = "ExceptionMessage";

        public static Dictionary<string, object> GetLogProperties(string activityType, string logType, string exceptionMessage = null,
            string stackTrace = null, string details = null)
        {
            // ActivityType and LogType are always present, even when null; the optional keys are
            // added only when a value is given.
            var properties = new Dictionary<string, object>
            {
                [ActivityTypeKey] = activityType,
                [LogTypeKey] = logType
            };
            Add(properties, ExceptionKey, exceptionMessage);
            Add(properties, "StackTrace", stackTrace);
            Add(properties, "Details", details);
            return properties;
        }

        /// <summary>
        /// The origin and message become ActivityType and LogType.
        /// </summary>
        public static Dictionary<string, object> GetLogProperties(string origin, string message) => GetLogProperties(origin, message, null);

        /// <summary>
        /// The page goes in by enum name: Page.ListPage gives ActivityType "ListPage".
        /// </summary>
        public static Dictionary<string, object> GetLogProperties(Page page, string pageFunction) => GetLogProperties(page.ToString(), pageFunction, null);

        private static void Add(IDictionary<string, object> properties, string key, string value)
        {
            if (value != null)
            {
                properties[key] = value;
            }
        }
    }

    /// <summary>
    /// The app's ActivitySource with the call shapes the app uses: a kind-first form (name or
    /// summary as display name), a name-first form with tags (also passed as "parameters"), and
    /// ActivitySource's own name-kind-context form. Null comes back when nothing listens.
    /// </summary>
    public class FennofenActivitySource
    {
        public FennofenActivitySource(ActivitySource source) => Source = source;

        public ActivitySource Source { get; }

        /// <summary>
        /// The display name falls back from name to summary, then to an empty string.
        /// </summary>
        public Activity StartActivity(ActivityKind kind, ActivityContext parentContext = default, IEnumerable<KeyValuePair<string, object>> tags = null,
            IEnumerable<ActivityLink> links = null, DateTimeOffset startTime = default, string name = null, string summary = null) =>
            Source.StartActivity(kind, parentContext, tags, links, startTime, name ?? summary ?? string.Empty);

        public Activity StartActivity(string name, ActivityKind kind, ActivityContext parentContext, IEnumerable<KeyValuePair<string, object>> tags = null) =>
            Source.StartActivity(name, kind, parentContext, tags);

        /// <summary>
        /// When both are given, tags are used and parameters are ignored. A null name becomes
        /// empty.
        /// </summary>
        public Activity StartActivity(string name = "", ActivityContext parentContext = default, IEnumerable<KeyValuePair<string, object>> tags = null,
            IEnumerable<KeyValuePair<string, object>> parameters = null) =>
            Source.StartActivity(name ?? string.Empty, ActivityKind.Internal, parentContext, tags ?? parameters);
    }

    /// <summary>Crash reporting for the platform heads.</summary>
    public static class AnalyticsHelper
    {
        public static void Exception(Exception exception, [CallerMemberName] string methodName = null) => Analytics.Exception(exception, methodName);

        /// <summary>An exception nobody caught: recorded as such before the process goes down.</summary>
        public static void UnhandledException(Exception exception)
        {
            // The exception goes to the debug output first because storing the event is not
            // awaited.
            Debug.WriteLine($"[Unhandled] {exception}");
            // Recorded with "Unhandled" as the method name, so the message reads "Unhandled: "
            // followed by the exception message. If no analytics is set yet, the exception is
            // queued instead.
            Analytics.Exception(exception, "Unhandled");
        }
    }
}
