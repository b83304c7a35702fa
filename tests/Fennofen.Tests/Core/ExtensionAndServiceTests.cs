/*
 * Checks core helpers and services against fixed inputs: list key parsing and building, text and
 * collection extensions, navigation parameters and page mapping, and API error kinds. It also
 * checks the inactivity countdown of UserActivityService under a controlled clock, and the
 * analytics pipeline over a temporary event database file. The analytics tests share the static
 * Analytics.Current. They therefore run outside parallel execution and clear it after each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Prism.Navigation;
using VelbeRa.Fennofen;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Data;
using EventLog = VelbeRa.Fennofen.Core.Analytics.Data.EventLog;
using VelbeRa.Fennofen.Core.Analytics.EventBuilder;
using VelbeRa.Fennofen.Core.Analytics.Storage;
using VelbeRa.Fennofen.Core.Analytics.Sync;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.UserActivityService;
using Xunit;

namespace Fennofen.Tests.Core
{
    /// <summary>
    /// A list key is a prefix, list or smartlist, followed by a number. The rows show that a
    /// smartlist key is not also a plain list key, and that a bare number is neither kind yet still
    /// yields its number. A prefix with no number yields -1.
    /// </summary>
    public class ListKeyTests
    {
        [Theory]
        [InlineData("list12", false, true, 12)]
        [InlineData("smartlist7", true, false, 7)]
        [InlineData("12", false, false, 12)]
        [InlineData("list", false, false, -1)]
        public void List_keys_are_read(string key, bool smart, bool plain, int number)
        {
            Assert.Equal(smart, key.IsSmartListId());
            Assert.Equal(plain, key.IsListId());
            Assert.Equal(number, key.GetListOrSmartListId());
        }

        [Fact]
        public void List_keys_are_written() =>
            Assert.Equal(new[] { "list5", "smartlist5", "list9" }, new[] { 5.ToFennofenListId(), 5.ToFennofenListId(true), ListExtensions.GetStringListId(9) });

        /// <summary>
        /// The part before "_sf" names the list, and a bare number there gets the "list" prefix. An
        /// id with no list part gives null.
        /// </summary>
        [Theory]
        [InlineData("list12_sf3", "list12")]
        [InlineData("12_sf3", "list12")]
        [InlineData("sf3", null)]
        public void A_picker_id_names_its_list(string pickerId, string expected) => Assert.Equal(expected, pickerId.ExtractListStringIdFromPickerId());
    }

    public class TextAndCollectionExtensionTests
    {
        /// <summary>
        /// Only the text before the first underscore is read. A non-number there, as in "x_1",
        /// gives 0, as does an empty string.
        /// </summary>
        [Theory]
        [InlineData("12_3", 12)]
        [InlineData("x_1", 0)]
        [InlineData("", 0)]
        public void ToInt_reads_the_number_before_the_first_underscore(string text, int expected) => Assert.Equal(expected, text.ToInt());

        /// <summary>
        /// Counts below 1000 stay as they are. 1299 is 1.299 thousand and is shown as "1.2k", so
        /// the decimal is cut rather than rounded. 2500000 gives "2.5M".
        /// </summary>
        [Theory]
        [InlineData(999, "999")]
        [InlineData(1299, "1.2k")]
        [InlineData(2500000, "2.5M")]
        public void SmartRound_shortens_large_counts(int value, string expected) => Assert.Equal(expected, value.SmartRound());

        [Fact]
        public void SortBy_follows_the_given_order_and_keeps_the_rest_after_it()
        {
            // The given order matches without regard to case, so "a" picks "A" and "B" picks "b".
            // Fields not in the order, x and y, follow in their original relative order.
            var fields = new[] { "c", "x", "A", "b", "y" };

            Assert.Equal(new[] { "A", "b", "c", "x", "y" }, fields.SortBy(new[] { "a", "B", "c" }, f => f));
        }

        [Fact]
        public void JoinWithComma_gives_nothing_for_nothing() =>
            Assert.Equal(("", "Fill in the fields Title, Site"), (new string[0].JoinWithComma("Fill in the fields"), new[] { "Title", "Site" }.JoinWithComma("Fill in the fields")));

        [Fact]
        public void ToSafeList_wraps_a_single_value_and_keeps_a_list()
        {
            // An existing list comes back as the same instance, a single value is wrapped in a new
            // list, and null gives an empty list.
            var list = new List<int> { 1, 2 };

            Assert.Same(list, list.ToSafeList());
            Assert.Equal(new[] { "a" }, "a".ToSafeList());
            Assert.Empty(((string)null).ToSafeList());
        }

        [Theory]
        [InlineData(null, null, true)]
        [InlineData(new[] { 1, 2 }, new[] { 2, 1 }, false)]
        public void IsEqualTo_compares_in_order(int[] a, int[] b, bool expected) => Assert.Equal(expected, a.IsEqualTo(b));

        [Theory]
        [InlineData("Café Ærø", "Cafe Ærø")]
        public void RemoveDiacritics_drops_accents(string text, string expected) => Assert.Equal(expected, text.RemoveDiacritics());

        [Fact]
        public void Html_tags_and_camel_case_are_taken_apart()
        {
            // Tags are dropped and the entity &amp; is decoded to &. The camel-case split breaks
            // before each capital letter.
            Assert.Equal("a & b", "<p>a &amp; <b>b</b></p>".StripHtmlTags());
            Assert.Equal(new[] { "List", "Page", "View", "Model" }, "ListPageViewModel".SplitCamelCase());
        }

        [Theory]
        [InlineData(30, "just now")]
        [InlineData(5 * 60, "5 min ago")]
        [InlineData(3 * 3600, "3 h ago")]
        [InlineData(2 * 86400, "2 d ago")]
        public void TimeAgo_uses_the_largest_whole_unit(int secondsAgo, string expected)
        {
            // A fixed "now" keeps results off the real clock. 30 s is under a minute, giving "just
            // now"; 300 s gives 5 min; 10800 s gives 3 h; 172800 s gives 2 d.
            var now = new DateTime(2024, 5, 10, 12, 0, 0);
            Assert.Equal(expected, now.AddSeconds(-secondsAgo).TimeAgo(now));
        }

        [Fact]
        public void ForEach_runs_on_a_copy_so_the_action_may_change_the_source()
        {
            // An ObservableCollection throws if it changes during a live enumeration. Emptying it
            // through ForEach only works because ForEach walks a copy.
            IList<int> numbers = new System.Collections.ObjectModel.ObservableCollection<int> { 1, 2, 3 };

            numbers.ForEach(n => numbers.Remove(n));

            Assert.Empty(numbers);
        }
    }

    public class NavigationAndErrorTests
    {
        [Fact]
        public void Navigation_data_travels_under_Data()
        {
            // A plain value is stored under the "Data" key. GetData<string> gives null when the
            // stored value has another type, and the untyped GetData gives the object itself. An
            // existing NavigationParameters passes through as the same instance.
            var parameters = NavigationUtils.ToNavigationParameters(42);

            Assert.Equal(42, parameters.GetData<int>());
            Assert.Null(parameters.GetData<string>());
            Assert.Equal(42, parameters.GetData());
            var given = new NavigationParameters { { "x", 1 } };
            Assert.Same(given, NavigationUtils.ToNavigationParameters(given));
        }

        [Fact]
        public void A_view_model_is_reached_by_its_page_name_relative_or_as_new_stack()
        {
            // MapViewModel ties the type to "TestPage". A relative URI is just the page name,
            // while a new stack is an absolute URI rooted at NavigationPage. A type that was never
            // mapped, such as ListKeyTests, makes GetPageName throw.
            NavigationUtils.MapViewModel(typeof(NavigationAndErrorTests), "TestPage");

            Assert.Equal(("TestPage", "/NavigationPage/TestPage"),
                (NavigationUtils.GetNavigationUri(typeof(NavigationAndErrorTests), false), NavigationUtils.GetNavigationUri(typeof(NavigationAndErrorTests), true)));
            Assert.Throws<InvalidOperationException>(() => NavigationUtils.GetPageName(typeof(ListKeyTests)));
        }

        [Theory]
        [InlineData(401, FennofenApiException.ErrorEnum.Unauthorized)]
        [InlineData(403, FennofenApiException.ErrorEnum.NO_ACCESS)]
        [InlineData(404, FennofenApiException.ErrorEnum.ITEM_NOT_FOUND)]
        [InlineData(407, FennofenApiException.ErrorEnum.ProxyAuthRequired)]
        [InlineData(504, FennofenApiException.ErrorEnum.Timeout)]
        [InlineData(500, FennofenApiException.ErrorEnum.ServerError)]
        [InlineData(418, FennofenApiException.ErrorEnum.UNKNOWN_ERROR)]
        public void Status_codes_map_to_error_kinds(int status, FennofenApiException.ErrorEnum expected) =>
            Assert.Equal(expected, FennofenApiException.FromStatusCode(status));

        [Fact]
        public void Both_spellings_of_an_error_kind_match()
        {
            // ItemNotFound and ITEM_NOT_FOUND are two names for one enum value, as are
            // ProxyAuthenticationRequired and ProxyAuthRequired. IsKnownException holds for
            // FennofenApiException and not for other exception types.
            var notFound = new FennofenApiException(FennofenApiException.ErrorEnum.ItemNotFound);

            Assert.Equal(FennofenApiException.ErrorEnum.ITEM_NOT_FOUND, notFound.ErrorType);
            Assert.Equal(FennofenApiException.ErrorEnum.ProxyAuthenticationRequired, FennofenApiException.ErrorEnum.ProxyAuthRequired);
            Assert.False(string.IsNullOrEmpty(notFound.Message));
            Assert.True(notFound.IsKnownException());
            Assert.False(new InvalidOperationException().IsKnownException());
        }
    }

    public class UserActivityTests
    {
        /// <summary>
        /// The service reads time only through the lambda over this field. Moving _now therefore
        /// moves the service's clock, with no real waiting.
        /// </summary>
        private DateTime _now = new DateTime(2024, 1, 1, 8, 0, 0, DateTimeKind.Utc);

        private UserActivityService Service(int? minutes)
        {
            var service = new UserActivityService(() => _now);
            service.SetSessionDuration(minutes);
            service.StartInactivityCountdown();
            return service;
        }

        [Fact]
        public void The_session_expires_after_its_duration_without_activity()
        {
            var service = Service(10);
            // At exactly 10 idle minutes the session is still alive, and one second later it has
            // expired. Expiry therefore needs strictly more idle time than the duration.
            _now = _now.AddMinutes(10);
            Assert.False(service.IsTimerExpired());

            _now = _now.AddSeconds(1);
            Assert.True(service.IsTimerExpired());
        }

        [Fact]
        public void Activity_restarts_the_countdown_but_does_not_revive_an_expired_session()
        {
            var service = Service(10);
            // The restart at minute 9 moves the deadline to minute 19, so minute 18 is still
            // alive. At minute 23 the deadline has passed, and restarting then does not clear the
            // expiry.
            _now = _now.AddMinutes(9);
            service.RestartInactivityCountdown();
            _now = _now.AddMinutes(9);
            Assert.False(service.IsTimerExpired());

            _now = _now.AddMinutes(5);
            service.RestartInactivityCountdown();
            Assert.True(service.IsTimerExpired());
        }

        [Theory]
        [InlineData(null)]
        public void No_duration_means_no_limit(int? minutes)
        {
            // With no duration set, even three idle days leave the session unexpired.
            var service = Service(minutes);
            _now = _now.AddDays(3);
            Assert.False(service.IsTimerExpired());
        }
    }

    /// <summary>
    /// The analytics tests replace the static Analytics.Current. Their collection therefore runs on
    /// its own, never beside other test collections.
    /// </summary>
    [CollectionDefinition(nameof(AnalyticsTests), DisableParallelization = true)]
    public class AnalyticsCollection
    {
    }

    [Collection(nameof(AnalyticsTests))]
    public class AnalyticsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own file and never
        /// sees another test's events.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), $"fennofen-events-{Guid.NewGuid():N}.db3");
        private readonly EventStorage _storage;
        private readonly AnalyticsService _analytics;

        public AnalyticsTests()
        {
            _storage = new EventStorage(_file);
            _analytics = new AnalyticsService(_storage, new EventBuilder());
        }

        public void Dispose()
        {
            // Clearing the static here keeps a later test from finding this test's service still
            // installed.
            Analytics.Current = null;
        }

        /// <summary>
        /// Events reach storage asynchronously, so storage is polled up to 100 times, 20 ms apart
        /// (about 2 s), until at least the expected count is stored. After that the current logs
        /// are returned anyway, so the assertion reports the actual count.
        /// </summary>
        private async Task<List<EventLog>> Logs(int expected)
        {
            for (var i = 0; i < 100; i++)
            {
                var logs = await _storage.GetLogs();
                if (logs.Count >= expected)
                {
                    return logs;
                }

                await Task.Delay(20);
            }

            return await _storage.GetLogs();
        }

        [Fact]
        public async Task Exceptions_and_timed_work_are_stored_newest_first()
        {
            // The exception is logged before the timed block ends. Newest first therefore puts the
            // metric at index 0 and the exception at 1. The 30 ms delay is checked against 25 to
            // allow for timer granularity.
            _analytics.Exception(new InvalidOperationException("boom"), "Load");
            using (_analytics.GetTimeMetric("NavigateTo<ListPage>"))
            {
                await Task.Delay(30);
            }

            var logs = await Logs(2);

            Assert.Equal(2, logs.Count);
            Assert.Equal("NavigateTo<ListPage>", logs[0].Message);
            Assert.True(logs[0].EventDuration >= 25);
            Assert.False(logs[0].IsException);
            // The stored message joins the context and the exception message with ": ", giving
            // "Load: boom".
            Assert.Equal(("Load: boom", true), (logs[1].Message, logs[1].IsException));
            Assert.Contains("InvalidOperationException", logs[1].StackTrace);
        }

        [Fact]
        public async Task Exceptions_logged_before_analytics_exists_are_kept_for_it()
        {
            // With no Current, Analytics.Exception writes nothing to storage. Assigning Current
            // afterwards must still bring the earlier exception into storage.
            Analytics.Current = null;
            Analytics.Exception(new Exception("early"), "Start");
            Assert.Empty(await _storage.GetLogs());

            Analytics.Current = _analytics;

            Assert.Contains(await Logs(1), l => l.IsException && l.Message.EndsWith("early"));
        }

        [Fact]
        public async Task A_finished_activity_of_the_app_source_is_recorded_with_its_tags()
        {
            // Init must run before the activity starts so that its end is observed. Disposing the
            // activity finishes it, and the test expects one log whose message prefixes the
            // description with the interaction text and whose properties hold the page name.
            OpenTelemetryUtils.Init();
            Analytics.Current = _analytics;

            using (OpenTelemetryUtils.FennofenActivitySource.StartActivity(ActivityKind.Internal,
                       tags: OpenTelemetryUtils.GetLogProperties("List Page", "User tapped on a card."), name: OpenTelemetryUtils.UserInteractionActivityName))
            {
            }

            var log = (await Logs(1)).Single();
            Assert.Equal("User interacted with UI. User tapped on a card.", log.Message);
            Assert.Contains("List Page", log.SerializedProperties);
        }

        /// <summary>
        /// A fake upload target. It returns Accept as the result and records a batch size only when
        /// it accepts.
        /// </summary>
        private sealed class Uploader : IEventLogUploader
        {
            public List<int> Batches { get; } = new List<int>();
            public bool Accept { get; set; } = true;

            public Task<bool> Upload(IReadOnlyList<EventLog> logs)
            {
                if (Accept)
                {
                    Batches.Add(logs.Count);
                }

                return Task.FromResult(Accept);
            }
        }

        [Fact]
        public async Task Pending_events_are_uploaded_once_in_batches_and_kept_when_refused()
        {
            var builder = new EventBuilder();
            // BatchSize + 5 events make one full batch and a second batch of 5.
            for (var i = 0; i < AzureEventLogSync.BatchSize + 5; i++)
            {
                await _storage.Add(builder.Build("e" + i));
            }

            var uploader = new Uploader { Accept = false };
            using (var sync = new AzureEventLogSync(_storage, uploader))
            {
                // A refused upload counts as zero synced and leaves all events unsynced; 1000 is
                // just a limit above the number stored. Once uploads are accepted, one Sync sends
                // everything, and a further Sync finds nothing left.
                Assert.Equal(0, await sync.Sync());
                Assert.Equal(AzureEventLogSync.BatchSize + 5, (await _storage.GetUnsynced(1000)).Count);

                uploader.Accept = true;
                Assert.Equal(AzureEventLogSync.BatchSize + 5, await sync.Sync());
                Assert.Equal(0, await sync.Sync());
            }

            // The refused attempt recorded no batch. Exactly one full batch and one of 5 therefore
            // shows each event was uploaded once.
            Assert.Equal(new[] { AzureEventLogSync.BatchSize, 5 }, uploader.Batches);
        }
    }
}
