/*
 * Runs Core's job queue, notifications and server push against a loopback server, with a profile
 * signed in and loaded in InitializeAsync so the database and the profile-based REST client are
 * ready. Network state is switched through the process-wide CrossConnectivity instance, so tests
 * that go offline hold jobs in the queue until they come back online. StoreItem and ChangeField
 * store an item and a job the way the app does, and tests then observe the job manager's status
 * and notification streams. Each awaited stream is subscribed before the action that triggers it
 * and is bounded by Wait, so a missing event fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using FennofenServer;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Prism.DryIoc;
using Prism.Ioc;
using VelbeRa.Fennofen.Core;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.RestClient;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.Feedback;
using VelbeRa.Fennofen.Core.Services.NotificationsAlertService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.SignalRService;
using VelbeRa.Fennofen.Core.Services.Storage;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Core.Synchronization.Jobs;
using VelbeRa.Fennofen.Core.Synchronization.Jobs.Notifications;
using VelbeRa.Fennofen.Dto;
using Xunit;

namespace Fennofen.Tests.CoreSync
{
    /// <summary>The device's network is switched off and on here, so these run alone.</summary>
    [CollectionDefinition(nameof(SyncTests), DisableParallelization = true)]
    public class SyncCollection
    {
    }

    /// <summary>The job queue, notifications and server push of Core as CoreInitializer registers them, against the server stand-in on a free loopback port.</summary>
    [Collection(nameof(SyncTests))]
    public class SyncTests : IAsyncLifetime
    {
        /// <summary>
        /// Upper bound for every awaited event, used by Next and by the collected status lists.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);
        private readonly string _root = Path.Combine(Path.GetTempPath(), "fennofen-sync-" + Guid.NewGuid().ToString("N"));
        private readonly DryIocContainerExtension _container = new DryIocContainerExtension(DryIocContainerExtension.DefaultRules);
        private WebApplication _server;

        private IJobManager Jobs => _container.Resolve<IJobManager>();
        /// <summary>
        /// The concrete type is needed for Run and Close, which the tests use directly.
        /// </summary>
        private SingleProfileDatabaseService Database => (SingleProfileDatabaseService)_container.Resolve<IDatabaseService>();
        private ProfileBasedRestClient Rest => (ProfileBasedRestClient)_container.Resolve<IProfileBasedRestClient>();

        public async Task InitializeAsync()
        {
            _server = await ServerHost.StartAsync("http://127.0.0.1:0");
            CoreInitializer.Register(_container);
            _container.RegisterInstance<IStorageService>(new FolderStorage(_root));
            var profiles = _container.Resolve<IProfileService>();
            var profile = await profiles.CreateByUserInput(await profiles.GetApiInfo(_server.BaseUrl()), "demo", "fennofen");
            profile.ProfileInfo.Pin = "1234";
            // Loading the saved profile opens its database and gives the REST client a token, and
            // every test relies on both.
            await _container.Resolve<IProfileLoader>().LoadProfile(await profiles.Save(profile));
        }

        public async Task DisposeAsync()
        {
            // Connectivity is process-wide, so it is restored for the next test; the database is
            // closed before its folder is deleted.
            SetOnline(true);
            Database.Close();
            await _server.DisposeAsync();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// The connectivity implementation in use exposes SetConnected, and its change is what the
        /// job manager reacts to.
        /// </summary>
        private static void SetOnline(bool online) => ((ConnectivityImplementation)CrossConnectivity.Current).SetConnected(online);

        /// <summary>The server's item as the device keeps it.</summary>
        private async Task<Item> StoreItem(int serverId)
        {
            // Fetches the server's item, converts it, and stores it with a new local Id.
            var item = (await Rest.Get<ItemDTO>($"items/{serverId}")).ToItem();
            Save(item);
            return item;
        }

        private void Save(Item item)
        {
            // Properties are kept serialized in the row, so they are serialized before writing and
            // must be deserialized after reading, as the refused-change test does.
            item.SerializeProperties();
            // Id 0 means the item has no row yet; Insert then fills item.Id, which later steps use
            // as the job key.
            Database.Run<Item, int>(c => item.Id == 0 ? c.Insert(item) : c.Update(item));
        }

        /// <summary>What UpdateService does with a field the user changed: the job first (it keeps the old value), then the change stored.</summary>
        private async Task ChangeField(Item item, string propertyId, object value)
        {
            // A JSON round trip gives an independent copy, so setting Value leaves the item's
            // current property untouched while the job is created.
            var changed = JsonConvert.DeserializeObject<ItemProperty>(JsonConvert.SerializeObject(item.GetProperty(propertyId)));
            changed.Value = value;
            // The job is made before the item is changed, so it records the old value as the
            // original, e.g. "Replace pump seal" in the two-changes test.
            var job = ItemSynchronizationJob.Create(item, new[] { changed });
            // The changed property takes the old one's place in the list, keeping its position.
            item.Properties[item.Properties.FindIndex(p => p.PropertyId == propertyId)] = changed;
            Save(item);
            // The job is queued only after the change is stored.
            await Jobs.Add(job);
        }

        /// <summary>
        /// FirstAsync().ToTask() subscribes immediately, so callers create this before triggering
        /// the event.
        /// </summary>
        private static Task<T> Next<T>(IObservable<T> source) => source.FirstAsync().Timeout(Wait).ToTask();

        [Fact]
        public async Task AFieldChangedOfflineWaitsInTheQueueAndIsSentWithItsNotificationOnceTheServerIsReachable()
        {
            // Offline before Start, so the job cannot run until SetOnline(true).
            SetOnline(false);
            Jobs.Start();
            var item = await StoreItem(101);
            await ChangeField(item, "sf2", "Replace pump seal and gasket");

            Assert.True(Jobs.HasJobsInQueue(item.Id));
            // The job's alternative id is the local item Id joined to the property id, e.g. item 1
            // and "sf2" give "1_sf2".
            Assert.NotNull(Jobs.FindByAlternativeId(item.Id + "_sf2"));
            // The three status changes expected once the queue runs are collected from now on.
            var statuses = Jobs.StatusChanged.Take(3).ToList().Timeout(Wait).ToTask();
            var notification = Next(Jobs.JobCompletedNotifications.OfType<ItemStatusJobNotification>());
            SetOnline(true);

            // The new sf2 value shows up as the item title in the completion notification and on
            // the server.
            Assert.Equal("Replace pump seal and gasket", (await notification).Item.Title);
            Assert.Equal(new[] { JobManagerStatus.JobSyncInProgress, JobManagerStatus.JobSyncDone, JobManagerStatus.Inactive }, await statuses);
            Assert.Equal("Replace pump seal and gasket", (await Rest.Get<ItemDTO>("items/101")).Title);
            // The queue is empty, yet the job stays listed with status Completed.
            Assert.False(Jobs.HasJobsInQueue());
            Assert.Equal(JobStatus.Completed, Jobs.GetAllJobs().Single().Status);
        }

        [Fact]
        public async Task ARefusedChangeRestoresTheStoredItemAndReportsTheFailureWithTheOriginalItem()
        {
            Jobs.Start();
            var item = await StoreItem(101);
            // Both streams are subscribed before the change so the failure events cannot be
            // missed.
            var failed = Next(Jobs.JobCompletedNotifications.OfType<UpdatePropertyFailedJobNotification>());
            var statuses = new List<JobStatus>();
            using var finished = Jobs.JobStatusChanged.Where(j => j.IsFinished).Subscribe(j => statuses.Add(j.Status));
            var message = Next(Jobs.SyncMessage);

            // The server refuses the change to sf1, which was 101 before.
            await ChangeField(item, "sf1", 999L);

            var original = (await failed).OriginalItem;
            // The failure notification carries the item as it was before the change, with 101
            // still in sf1.
            Assert.Equal(("sf1", 101L), ((await failed).PropertyId, original.GetProperty("sf1").Value));
            Assert.Contains("read-only", await message);
            // Only one job finished, and it finished as Failed.
            Assert.Equal(new[] { JobStatus.Failed }, statuses);
            // The stored row is read back and deserialized to show the local change was rolled
            // back to 101.
            var stored = Database.Run<Item, Item>(c => c.Find<Item>(item.Id));
            stored.DeserializeProperties();
            Assert.Equal(101L, stored.GetProperty("sf1").Value);
            // The listed job is marked CompletedWithErrors, while the status stream reported
            // Failed.
            Assert.Equal(JobStatus.CompletedWithErrors, Jobs.GetAllJobs().Single().Status);

            // Clearing the session's jobs empties the list.
            Jobs.ClearActiveJobsForSession();
            Assert.Empty(Jobs.GetAllJobs());
        }

        [Fact]
        public async Task NotificationsAreListedNewestFirstMarkedReadAndAcknowledged()
        {
            var service = _container.Resolve<INotificationsAlertService>();

            // The server's two notifications come back newest first, ids 2 then 1.
            Assert.Equal(new[] { 2, 1 }, (await service.GetNotifications()).Select(n => n.Id));
            Assert.True(await service.UserHasUnreadNotifications());
            await service.MarkAllNotificationsAsRead();
            Assert.False(await service.UserHasUnreadNotifications());
            // After acknowledging, the list is empty, not merely read.
            await service.AcknowledgeNotifications();
            Assert.Empty(await service.GetNotifications());
        }

        [Fact]
        public async Task AnItemUpdatedByAJobIsPushedToTheFeedbackService()
        {
            var feedback = _container.Resolve<IFeedbackServiceBase>();
            // Connect is on the concrete service; the push must be connected before a job runs.
            await ((SignalRService)_container.Resolve<ISignalRService>()).Connect();
            Assert.True(_container.Resolve<ISignalRService>().IsConnected);
            var pushed = Next(feedback.MessageReceived);

            Jobs.Start();
            await ChangeField(await StoreItem(102), "sf2", "Check all extinguishers");

            // The push names the update and the item's server id, 102.
            Assert.Equal((FeedbackMessageType.UpdateItem, 102), ((await pushed).Type, (await pushed).ItemId));
        }

        [Fact]
        public async Task APushedErrorAndWarningBecomeAlertsAndDataItsAction()
        {
            await ((SignalRService)_container.Resolve<ISignalRService>()).Connect();
            // Exactly three messages are expected from one push.
            var received = _container.Resolve<IFeedbackServiceBase>().MessageReceived.Take(3).ToList().Timeout(Wait).ToTask();

            // The information-level message is not expected among the three, so only the error,
            // the warning and the data message are checked.
            await SyncRoutes.Push(_server.Services, new FeedbackMessageDto
            {
                Error = "Script failed",
                Messages = new List<FeedbackMessageInfoDto>
                {
                    new FeedbackMessageInfoDto { Level = LogLevel.Information, Message = "ignored" },
                    new FeedbackMessageInfoDto { Level = LogLevel.Warning, Message = "Check the date" }
                },
                Data = JsonConvert.SerializeObject(new FeedbackMessage { Type = FeedbackMessageType.OpenFile, FilePath = "report.pdf" })
            });

            // Alerts carry their text in Message, while the OpenFile message carries FilePath,
            // hence the fallback.
            Assert.Equal(new[] { (FeedbackMessageType.error, "Script failed"), (FeedbackMessageType.warning, "Check the date"), (FeedbackMessageType.OpenFile, "report.pdf") },
                (await received).Select(m => (m.Type, m.Message ?? m.FilePath)));
        }

        [Fact]
        public async Task TwoChangesOfAFieldWhileOfflineAreSentOnceWithTheLaterValue()
        {
            SetOnline(false);
            Jobs.Start();
            var item = await StoreItem(101);
            await ChangeField(item, "sf2", "First");
            await ChangeField(item, "sf2", "Second");

            // Two offline changes to the same field leave a single job.
            var job = Assert.Single(Jobs.GetAllJobs());
            // The job's original is the value before the first change, not the intermediate
            // "First".
            Assert.Equal("Replace pump seal", JsonConvert.DeserializeObject<ItemSynchronizationData>(job.SerializedData).Original.Single().Value);
            var done = Next(Jobs.JobCompletedNotifications);
            SetOnline(true);
            await done;

            // Only the later value reaches the server.
            Assert.Equal("Second", (await Rest.Get<ItemDTO>("items/101")).Title);
        }

        [Fact]
        public async Task AnItemCreatedOfflineIsCreatedBeforeItsLaterChangeIsSent()
        {
            SetOnline(false);
            Jobs.Start();
            // A new item with no server id, marked NotSynced.
            var item = new Item
            {
                ListId = 1, Title = "Oil leak", SyncStatus = SyncStatus.NotSynced,
                Properties = new List<ItemProperty> { new ItemProperty { PropertyId = "sf2", Value = "Oil leak" }, new ItemProperty { PropertyId = "sf7", ValueId = 1 } }
            };
            // Save inserts it, giving the local Id the create job refers to.
            Save(item);
            await Jobs.Add(new JobInfo { JobType = JobType.CreateItem, ItemId = item.Id });
            // The field change is queued after the create job.
            await ChangeField(item, "sf2", "Oil leak at pump 3");
            var created = Next(Jobs.JobCompletedNotifications.OfType<CreateItemJobNotification>());
            var updated = Next(Jobs.JobCompletedNotifications.OfType<ItemStatusJobNotification>());
            SetOnline(true);

            // Creation assigns a server id, and the later update is sent to that same server item.
            Assert.True((await created).Item.ServerId > 0);
            Assert.Equal(1, (await created).ListId);
            Assert.Equal("Oil leak at pump 3", (await Rest.Get<ItemDTO>($"items/{(await updated).Item.ServerId}")).Title);
        }

        [Fact]
        public async Task AJobWhoseTokenExpiredWaitsInsteadOfFailing()
        {
            Jobs.Start();
            var item = await StoreItem(101);
            // Tokens are expired before the change so its first attempt is refused.
            _server.Data().ExpireTokens();
            // Success here is the job returning to Pending after one attempt, not Failed.
            var waiting = Next(Jobs.JobStatusChanged.Where(j => j.Status == JobStatus.Pending && j.Attempts == 1));

            await ChangeField(item, "sf2", "Later");

            await waiting;
            // The job stays queued for a later retry.
            Assert.True(Jobs.HasJobsInQueue());
        }

        [Fact]
        public async Task ADownloadedAttachmentIsSavedUnderItsNameAndReportedComplete()
        {
            Jobs.Start();
            var complete = Next(Jobs.JobStatusChanged.Where(j => j.Status == JobStatus.Complete));

            // The download job is identified only by its AlternativeId.
            await Jobs.Add(new JobInfo { JobType = JobType.DownloadAttachment, AlternativeId = "501" });

            // The attachment's file name becomes the job's title and the saved file's name in
            // AttachmentsFolder.
            Assert.Equal("seal-spec.txt", (await complete).DisplayTitle);
            Assert.StartsWith("Seal type", File.ReadAllText(Path.Combine(_container.Resolve<IStorageService>().AttachmentsFolder, "seal-spec.txt")));
        }

        [Fact]
        public async Task AnAttachmentIsUploadedThenDeletedThroughTheQueue()
        {
            Jobs.Start();
            var item = await StoreItem(101);
            // The file sits under _root, so DisposeAsync removes it.
            var path = Path.Combine(_root, "note.txt");
            File.WriteAllText(path, "pump noise at start");
            var attachment = new Attachment { ItemId = item.Id, FileName = "note.txt", LocalFilePath = path, CustomFieldId = "cf14" };
            // Insert gives the attachment its local Id, which the upload job takes as its
            // AlternativeId.
            Database.Run<Attachment, int>(c => c.Insert(attachment));
            var saved = Next(Jobs.JobCompletedNotifications.OfType<SaveAttachmentNotification>());

            await Jobs.Add(new JobInfo { JobType = JobType.UploadAttachment, ItemId = item.Id, AlternativeId = attachment.Id.ToString() });

            // The server id from the upload is what the delete job needs below.
            var serverId = (await saved).ServerId;
            // The notification links the local item, the server item 101, the local attachment and
            // its field cf14.
            Assert.Equal((item.Id, 101, attachment.Id, "cf14"), ((await saved).ItemId, (await saved).ItemServerId, (await saved).AttachmentId, (await saved).PropertyId));
            Assert.Contains((await Rest.Get<ItemDTO>("items/101")).Attachments, a => a.Id == serverId && a.Filename == "note.txt");
            var deleted = Next(Jobs.JobCompletedNotifications.OfType<DeleteAttachmentNotification>());

            // The delete job carries both the local and the server ids in its serialized data.
            await Jobs.Add(new JobInfo
            {
                JobType = JobType.DeleteAttachment, ItemId = item.Id,
                SerializedData = JsonConvert.SerializeObject(new DeleteAttachmentData { ItemId = item.Id, AttachmentId = attachment.Id, ServerId = serverId, PropertyId = "cf14" })
            });

            Assert.Equal(attachment.Id, (await deleted).AttachmentId);
            Assert.DoesNotContain((await Rest.Get<ItemDTO>("items/101")).Attachments, a => a.Id == serverId);
            // A completed delete also removes the local attachment row.
            Assert.Null(Database.Run<Attachment, Attachment>(c => c.Find<Attachment>(attachment.Id)));
        }

        /// <summary>
        /// Storage whose root is the test's temporary folder, so the database and attachments
        /// folder fall under _root.
        /// </summary>
        private class FolderStorage : BaseStorageService
        {
            public FolderStorage(string root)
            {
                RootFolder = root;
            }

            public override string RootFolder { get; }
        }
    }
}
