/*
 * Integration tests that drive the Core data services against a real in-process HTTP server and
 * check both the device copy and what the server returns afterwards. Each test gets its own
 * container, temporary storage folder, signed-in profile and running job queue. InitializeAsync
 * starts the server, registers Core, points storage at the folder, signs in, loads the profile and
 * only then starts the queue. Writes travel through that queue, so tests call Settled before
 * reading server state back. DisposeAsync stops the server, closes the database and deletes the
 * folder.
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
using Prism.DryIoc;
using Prism.Ioc;
using VelbeRa.Fennofen.Core;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services.AttachmentService;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.GridService;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ItemService.InfiniteLoading;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.MapService;
using VelbeRa.Fennofen.Core.Services.PickerService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.ShortcutService;
using VelbeRa.Fennofen.Core.Services.Storage;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto;
using Xunit;

namespace Fennofen.Tests.CoreData
{
    /// <summary>
    /// The Core list, item, picker, attachment, tile, search and map services as CoreInitializer
    /// registers them, signed in to the server stand-in, with the job queue running (beside the
    /// sync tests, which switch the device's network).
    /// </summary>
    [Collection("SyncTests")]
    public class CoreDataServicesTests : IAsyncLifetime
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets a fresh folder and no
        /// database or file carries over.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "fennofen-data-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One container per test, so singletons such as the job manager and the database service
        /// are never shared between tests.
        /// </summary>
        private readonly DryIocContainerExtension _container = new DryIocContainerExtension(DryIocContainerExtension.DefaultRules);
        private WebApplication _server;

        private IListService Lists => _container.Resolve<IListService>();
        /// <summary>
        /// The cast fails if Core registers a different IItemService implementation.
        /// </summary>
        private ItemService Items => (ItemService)_container.Resolve<IItemService>();
        private IJobManager Jobs => _container.Resolve<IJobManager>();

        /// <summary>Waits until the queue has run every change.</summary>
        private async Task Settled()
        {
            // Polls every 50 ms and fails once 15 s pass with jobs still queued. An empty queue
            // returns at once, so only jobs that are already enqueued are waited for.
            for (var waited = 0; Jobs.HasJobsInQueue(); waited += 50)
            {
                Assert.True(waited < 15000, "The job queue did not finish.");
                await Task.Delay(50);
            }
        }

        public async Task InitializeAsync()
        {
            // Port 0 lets the system choose a free port; BaseUrl then reports the address actually
            // bound.
            _server = await ServerHost.StartAsync("http://127.0.0.1:0");
            CoreInitializer.Register(_container);
            // Storage is rooted at this test's folder, so its files live under _root, which
            // DisposeAsync deletes.
            _container.RegisterInstance<IStorageService>(new FolderStorage(_root));
            var profiles = _container.Resolve<IProfileService>();
            // Sign-in: the API info is fetched from the server's address, a profile is created
            // from the credentials, saved, and then loaded as the active profile.
            var profile = await profiles.CreateByUserInput(await profiles.GetApiInfo(_server.BaseUrl()), "demo", "fennofen");
            await _container.Resolve<IProfileLoader>().LoadProfile(await profiles.Save(profile));
            // Started only after the profile is loaded; Settled polls this queue.
            Jobs.Start();
        }

        public async Task DisposeAsync()
        {
            // Some tests stop the server earlier; disposing still runs afterwards.
            await _server.DisposeAsync();
            ((SingleProfileDatabaseService)_container.Resolve<IDatabaseService>()).Close();
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        /// <summary>
        /// String-typed criterion or new-item value; with no selected ids given, SelectedValueIds
        /// is an empty list, not null.
        /// </summary>
        private static Field F(string id, object value = null, params int[] selected) =>
            new Field(new ItemProperty { PropertyId = id, Value = value, SelectedValueIds = selected.ToList() });

        /// <summary>
        /// Titles in the order the service returns them, so assertions on this list also check
        /// sorting.
        /// </summary>
        private async Task<List<string>> ListTitles(string listId = "list1") => (await Items.GetListItems(listId, true)).Select(i => i.Title).ToList();

        [Fact]
        public async Task AListsItemsComeBackFilteredAndSortedAsSet()
        {
            // Every criterion of the list's filter is kept, but cf12 is replaced by a selection of
            // value 12, so the criteria count stays the same.
            var fields = (await Lists.GetFilter("list1")).Criteria;
            await Lists.SetFilter(fields.Select(c => c.PropertyId == "cf12" ? F("cf12", null, 12) : new Field(c)), "list1");
            await Lists.SetSorting(new SortModel { FieldId = "cf11", Ascending = false }, "list1");

            // Only two items pass the filter, and the descending cf11 sort puts them in this
            // order.
            Assert.Equal(new[] { "Replace pump seal", "Lubricate conveyor" }, await ListTitles());
            var filter = await Lists.GetFilter("list1");
            var sorting = await Lists.GetSorting("list1");
            Assert.Equal((2, true, fields.Count), (filter.TotalNumberOfItems, filter.HasFilteringCriteria, filter.Criteria.Count));
            // SortFields holds the sorting just set, while OriginalSortFields keeps the list's own
            // ascending cf11 with 5 columns.
            Assert.Equal(("cf11", false, "cf11", true, 5), (sorting.SortFields.Single().FieldId, sorting.SortFields.Single().Ascending,
                sorting.OriginalSortFields.Single().FieldId, sorting.OriginalSortFields.Single().Ascending, sorting.SortFields.Single().Columns.Count));

            // Resetting restores all four items in the list's default order, with no filtering
            // criteria and ascending sorting.
            await Lists.ResetFilter("list1");
            await Lists.ResetSorting("list1");
            Assert.Equal(new[] { "Check fire extinguishers", "Lubricate conveyor", "Replace pump seal", "Fix lighting hall B" }, await ListTitles());
            Assert.Equal((4, false, true), ((await Lists.GetFilter("list1")).TotalNumberOfItems, (await Lists.GetFilter("list1")).HasFilteringCriteria, (await Lists.GetSorting("list1")).SortFields.Single().Ascending));
        }

        [Theory]
        [InlineData("sf7", null, 1, "Check fire extinguishers|Lubricate conveyor")]
        [InlineData("cf10", "3", 0, "Fix lighting hall B")]
        [InlineData("sf2", "PUMP", 0, "Replace pump seal")]
        public async Task TheDeviceFiltersItemsByEachKindOfCriterion(string field, string value, int selected, string expected)
        {
            var all = await Items.GetListItems("list1", true);
            await Lists.SetFilter(new[] { selected > 0 ? F(field, value, selected) : F(field, value) }, "list1");
            // All items are loaded first and then filtered on the device with the stored filter
            // and an empty search text. Titles are ordered before joining, so the filter's output
            // order does not matter.
            var local = await Items.SearchAndFilterItemsLocally(all, "", await Lists.GetFilter("list1"), false);

            Assert.Equal(expected, string.Join("|", local.Select(i => i.Title).OrderBy(t => t)));
        }

        [Fact]
        public async Task SortingTheServerRefusesKeepsTheListsSorting()
        {
            // The server refuses cf99, so SetSorting throws, and both the stored sorting and the
            // item order stay as they were.
            await Assert.ThrowsAsync<FennofenApiException>(() => Lists.SetSorting(new SortModel { FieldId = "cf99", Ascending = true }, "list1"));

            Assert.Equal("cf11", (await Lists.GetSorting("list1")).SortFields.Single().FieldId);
            Assert.Equal(new[] { "Check fire extinguishers", "Lubricate conveyor", "Replace pump seal", "Fix lighting hall B" }, await ListTitles());
        }

        [Fact]
        public async Task AFieldUpdateIsStoredOnTheServerAndReadBack()
        {
            var item = await Items.GetByServerId(102, true);

            // The text field is updated by value and the status field by ValueId 2; both go
            // through the job queue.
            await _container.Resolve<IUpdateService>().UpdateItemField(new PropertyUpdateRequest("cf17", item.Id, "Two extinguishers replaced", null));
            await _container.Resolve<IUpdateService>().UpdateItemField(new PropertyUpdateRequest("sf7", item.Id, null, 2));
            await Settled();

            var fresh = await Items.GetUpdatedItemByServerId(102);
            // The fresh server copy shows the text, status id 2 and that id's label, and the
            // device copy is marked synchronized once the queue is done.
            Assert.Equal(("Two extinguishers replaced", 2, "In progress"), (ItemStore.Text(fresh.GetProperty("cf17").Value), fresh.GetProperty("sf7").ValueId, ItemStore.Text(fresh.GetProperty("sf7").Value)));
            Assert.Equal(SyncStatus.Synchronized, (await Items.GetById(item.Id)).SyncStatus);
        }

        [Theory]
        [InlineData("sf1", "7", null)]
        public async Task ARefusedFieldUpdateLeavesTheItemAsItWas(string field, string value, int? valueId)
        {
            var item = await Items.GetByServerId(102, true);

            // Record.ExceptionAsync accepts the refusal whether it surfaces here or later in the
            // queue; only the outcome afterwards is checked.
            await Record.ExceptionAsync(() => _container.Resolve<IUpdateService>().UpdateItemField(new PropertyUpdateRequest(field, item.Id, value, valueId)));
            await Settled();

            foreach (var kept in new[] { await Items.GetById(item.Id), await Items.GetUpdatedItemByServerId(102) })
            {
                // Both the device copy and the server copy keep sf1 as "102" and status 1.
                Assert.Equal(("102", 1), (ItemStore.Text(kept.GetProperty("sf1").Value), kept.GetProperty("sf7").ValueId));
            }
        }

        [Fact]
        public async Task ACreatedItemAppearsInItsList()
        {
            var list = await Lists.GetListById("list1");

            // Created with a title and cf10. The result carries both a local and a server id, and
            // sf1 on the device equals the new ServerId as text.
            var item = await Items.CreateItem(list, null, new List<IProperty> { F("sf2", "Inspect roof drains"), F("cf10", "1") });

            Assert.True(item.IsNewItemCreated && item.ServerId > 0 && item.Id > 0);
            Assert.Contains("Inspect roof drains", await ListTitles());
            Assert.Equal(item.ServerId.ToString(), ItemStore.Text((await Items.GetById(item.Id)).GetProperty("sf1").Value));
        }

        [Fact]
        public async Task AnItemWithoutItsRequiredTitleIsNotCreated()
        {
            var list = await Lists.GetListById("list1");

            // CreateItem returns an observable; ToTask turns its error into a faulted task that
            // ThrowsAsync can await. The list still holds its four items afterwards.
            var error = await Assert.ThrowsAsync<FennofenApiException>(() => Items.CreateItem(list, null, new List<IProperty> { F("cf10", "1") }).ToTask());

            Assert.Equal(("Title is required.", 4), (error.Message, (await ListTitles()).Count));
        }

        [Fact]
        public async Task AChildItemIsCreatedUnderItsParentOnlyInAChildList()
        {
            var parent = await Items.GetByServerId(101, true);
            var update = _container.Resolve<IUpdateService>();

            // Child creation returns the local id at once. The creation in list 4 is accepted; the
            // one in list 2 is queued and then refused.
            var id = await update.CreateNewChildItem(4, "Check gasket", parent.Id, parent.ServerId, new ItemUpdateRequest { Properties = new List<ItemPropertyDTO>() });
            var refused = await update.CreateNewChildItem(2, "Pump P-102", parent.Id, parent.ServerId, null);
            await Settled();

            // List 4 already held "Order seal kit", so the parent now has two children there.
            Assert.Equal(new[] { "Check gasket", "Order seal kit" }, (await Items.GetChildItems(parent, 4, true, false)).Select(c => c.Title).OrderBy(t => t));
            Assert.Equal((parent.Id, 2), ((await Items.GetById(id)).ParentId.Value, await Items.GetChildItemsCount(parent.Id, 4)));
            // The refused child stays a new, unsynchronized item, and its job is kept as failed
            // rather than removed.
            Assert.True((await Items.GetById(refused)).IsNew && Jobs.GetAllJobs().Single(j => j.ItemId == refused).IsFailed);
        }

        [Fact]
        public async Task APickerSearchReturnsTheMatchingValuesAndItems()
        {
            var pickers = _container.Resolve<IPickerService>();

            // Picker values are matched without regard to case, items of list2 are searched under
            // parent 101, and the selected values come back in the order of the ids asked for.
            var values = await pickers.SearchPickerItems("tags", null, "MECH", null, new FilterModel(), null, null, null);
            var items = await pickers.SearchPickerItems("list2", 101, "conv", null, new FilterModel(), null, null, null);
            var selected = await pickers.GetPickerSelectedValues("status", null, new List<int> { 1, 3 });

            Assert.Equal("Mechanical", values.Values.Single().Label);
            Assert.Equal("Conveyor C-7", items.ItemValues.Single().Title);
            Assert.Equal(new[] { "Open", "Done" }, selected.Values.Select(v => v.Value));
        }

        [Fact]
        public async Task AStoredPickerIsSearchedOnTheDeviceWhenTheServerIsGone()
        {
            var pickers = _container.Resolve<IPickerService>();
            // Loading the picker once stores it on the device, so the search after the server
            // stops is answered from that stored copy.
            await pickers.GetPickerModelAsync("tags", null);
            await _server.StopAsync();

            var values = await pickers.SearchPickerItems("tags", null, "cal", null, new FilterModel(), null, null, null);

            Assert.Equal(new[] { "Electrical", "Mechanical" }, values.Values.Select(v => v.Label));
        }

        [Fact]
        public async Task AnAttachmentAddedFromAFileIsListedAndCanBeDeleted()
        {
            var attachments = _container.Resolve<IAttachmentService>();
            var item = await Items.GetByServerId(104, true);
            // The file is written inside _root, so cleanup removes it with everything else.
            var file = Path.Combine(_root, "belt.txt");
            File.WriteAllText(file, "belt tension 12 N");

            // The file is moved into the attachments folder before it is saved as a new attachment
            // of the item; the upload runs in the queue.
            var added = await Items.SaveNewAttachment(item.Id, attachments.MoveImageToAttachmentsFolder(file), "Belt check");
            await Settled();

            var listed = (await attachments.GetAttachmentThumbnails(await Items.GetUpdatedItem(item))).Single();
            Assert.Equal(("Belt check", added.Id, "belt.txt"), (listed.Description, listed.Id, listed.FileName));
            // A ServerId above zero shows the upload finished.
            Assert.True(listed.ServerId > 0);

            // Deleting also goes through the queue, so the list is read again only after it
            // settles.
            await Items.TriggerDeleteAttachment(item.Id, listed, null);
            await Settled();

            Assert.Empty(await attachments.GetAttachmentThumbnails(await Items.GetUpdatedItem(item)));
        }

        [Fact]
        public async Task ACommentIsSentAndShownInTheFeed()
        {
            var item = await Items.GetByServerId(102, true);
            var comment = new Comment { ItemId = item.Id, Description = "Extinguisher 3 is missing its seal.", CreationDate = DateTime.Now };

            // The comment is saved on the device, then uploaded directly as an item attachment, so
            // the feed can be read without waiting on the queue.
            await Items.SaveComment(comment);
            await _container.Resolve<IUpdateService>().CreateItemAttachment(new VelbeRa.Fennofen.Core.Models.Synchronization.UploadAttachmentData { AttachmentId = comment.Id, ItemId = item.Id });

            var feed = await _container.Resolve<IAttachmentService>().GetAttachmentThumbnails(await Items.GetUpdatedItem(item));
            // CreatedBy is the user signed in during InitializeAsync.
            Assert.Equal(("Extinguisher 3 is missing its seal.", "demo"), (feed.OfType<CommentAttachment>().Single().Description, feed.OfType<CommentAttachment>().Single().CreatedBy));
        }

        [Fact]
        public async Task AServerAttachmentIsDownloadedIntoTheAttachmentsFolder()
        {
            var attachments = _container.Resolve<IAttachmentService>();
            // Item 101's only attachment that is not a comment.
            var attachment = (await attachments.GetAttachmentThumbnails(await Items.GetByServerId(101, true))).Single(a => !(a is CommentAttachment));

            await attachments.DownloadAttachment(attachment, default);

            Assert.StartsWith("Seal type: PTFE", File.ReadAllText(attachment.LocalFilePath));
            // The download path is stored, since reading the attachment back by id returns the
            // same LocalFilePath.
            Assert.Equal(attachment.LocalFilePath, (await attachments.GetAttachmentById(attachment.Id)).LocalFilePath);
        }

        [Fact]
        public async Task AGlobalSearchPagesThroughTheMatchingItems()
        {
            var stream = _container.Resolve<IItemStreaming>();
            // A page size of 1 makes the two matching items arrive one per Next call. TotalCount
            // is known from the first page, and HasMore is false after the last.
            await stream.Init(await Items.GetGlobalSearchSmartList("pump"), 1);

            var first = await stream.Next();
            var second = await stream.Next();

            Assert.Equal((2, true, false), (first.TotalCount, first.HasMore, second.HasMore));
            Assert.Equal(new[] { "Pump P-101", "Replace pump seal" }, first.Data.Concat(second.Data).Select(i => i.Title));
        }

        [Fact]
        public async Task AnActionButtonRunsTheListScriptAndStoresWhatItSets()
        {
            var item = await Items.GetByServerId(101, true);
            var button = new ActionButtonWithParameters
            {
                ActionButton = new ActionButton { ListScriptId = 11 },
                ScriptParameters = new List<ScriptParameter> { new ScriptParameter { ParameterId = "p1", Value = "seal fitted" } }
            };

            // Script 11 runs with parameter p1. After the queue settles, the server has set the
            // status to 3 and written cf17 from the parameter's text.
            Assert.True(await Items.TryExecuteActionButton(item, button));
            // Until the server answers, the device holds the chosen status with its label, as a picker stores it.
            Assert.Equal("Done", ItemStore.Text((await Items.GetById(item.Id)).GetProperty("sf7").Value));
            await Settled();

            var fresh = await Items.GetUpdatedItemByServerId(101);
            Assert.Equal((3, "Closed: seal fitted"), (fresh.GetProperty("sf7").ValueId, ItemStore.Text(fresh.GetProperty("cf17").Value)));
        }

        [Fact]
        public async Task StateTransitionsFollowTheStatusAndWaitForTheirRequiredFields()
        {
            var item = await Items.GetByServerId(101, true);
            // Tries to move the status to 3 and returns the status the server reports once the
            // queue has settled.
            Func<Task<int?>> complete = async () =>
            {
                await Items.SaveItemProperty(new PropertyUpdateRequest("sf7", item.Id, null, 3));
                await Settled();
                return (await Items.GetUpdatedItemByServerId(101)).GetProperty("sf7").ValueId;
            };

            var transitions = (await Items.GetStateTransitions(item)).StateTransitions.ToList();
            // Status 3 still requires cf17 at this point, so the first attempt is refused and the
            // status stays at 2.
            var before = await Items.GetRequiredFieldsIds(101, 3);
            var refused = await complete();
            // With cf17 filled in, nothing is required any more, and the second attempt reaches
            // status 3.
            await Items.SaveItemProperty(new PropertyUpdateRequest("cf17", item.Id, "ok", null));
            await Settled();

            Assert.Equal((3, "Complete", 2), (transitions.Single().ToItemStatusId.Value, transitions.Single().ScreenLabel, refused.Value));
            Assert.Equal(new[] { "cf17" }, before);
            Assert.Empty(await Items.GetRequiredFieldsIds(101, 3));
            Assert.Equal(3, await complete());
            // Asking for the parameters of a move to status 1 is refused by the server.
            await Assert.ThrowsAsync<FennofenApiException>(() => Items.GetStateTransitionParameters(101, "sf7", 1));
        }

        [Fact]
        public async Task AnAuditAnswerIsSetOnTheServerAndKeptOnTheDevice()
        {
            var item = await Items.GetByServerId(301, true);
            var answer = new Field(new ItemProperty { PropertyId = "q2a", ItemId = 301, ValueId = 41 });

            // Sets answer 41 on question q2a of the item's audit. Fetching the item again
            // refreshes the device copy, so GetAudit(701) reads the new answer.
            await _container.Resolve<IUpdateService>().UpdateAuditQuestion(item.Audit.Id, answer, false);
            await Items.GetUpdatedItemByServerId(301);
            var audit = await Items.GetAudit(701);

            Assert.Equal(41, audit.Root.Topics.Single().Questions.Single().AnswerFields.Single().ValueId);
            // A question unknown to the server makes SaveAuditQuestion throw.
            await Assert.ThrowsAsync<FennofenApiException>(() => Items.SaveAuditQuestion(701, new PropertyUpdateRequest("q9a", 301, "x", null)));
        }

        [Fact]
        public async Task TheMapShowsTheMarkersInTheRegionAndOpensTheirItems()
        {
            var map = _container.Resolve<IMapService>();
            // The region is given as latitude and longitude bounds; items 101 and 102 lie inside
            // it.
            var region = new VisibleRegionProperty { TopCorner = 52.40, BottomCorner = 52.30, LeftCorner = 4.80, RightCorner = 5.00 };

            var data = await map.LoadMapItems("list1", region, 12, new DateTime(2026, 1, 1));
            // The markers are turned back into items of the same list.
            var pins = await map.LoadPinItems(data.Markers, "list1");

            Assert.Equal(new[] { "101", "102" }, data.Markers.Select(m => m.Id).OrderBy(i => i));
            Assert.Equal(new[] { "Check fire extinguishers", "Replace pump seal" }, pins.Data.Select(i => i.Title).OrderBy(t => t));
        }

        [Fact]
        public async Task TheNavigatorAndAWorkspaceShowTheListsThatHoldTheSearch()
        {
            // The navigator's one group, Maintenance, holds list2, and the same list is the one
            // found in workspace 1 with server id 2.
            var menu = await Lists.GetNavigationMenu("asset", 5);
            var lists = await Lists.GetListsByWorkspaceIdAndFilter(1, 1, 1, null, false);

            Assert.Equal(("Maintenance", "list2"), (menu.Groups.Single().Label, menu.Groups.Single().Children.Single().ListId));
            Assert.Equal(("list2", 2), (lists.Single().Id, lists.Single().ServerListId));
        }

        [Fact]
        public async Task TheWelcomeAndCoverGridsShowTheBookmarkAndShortcutTiles()
        {
            var welcome = await _container.Resolve<IGridService>().GetOrCreateWelcomePageGrid();
            var cover = await _container.Resolve<IGridService>().GetOrCreateWorkspaceCoverPageGrid(2);
            var shortcuts = await _container.Resolve<IShortcutService>().GetShortcutsByWorkspaceId(1, true);

            // The welcome grid comes from the server with id 801 and nine tiles.
            Assert.Equal((801, 9), (welcome.GridId, welcome.Tiles.Count()));
            // The cover of workspace 2 holds a bookmark tile followed by a shortcut tile, in that
            // order.
            Assert.Equal(new[] { GridTileType.BookmarkGridTile, GridTileType.ShortcutGridTile }, cover.Tiles.Select(t => t.Type));
            Assert.Equal(101, shortcuts.Select(s => s.Data).OfType<VelbeRa.Fennofen.Core.Models.Shortcut.ActionButtonShortcut>().Single().ItemId);
        }

        /// <summary>
        /// String-typed Property used to pass filter criteria and new item values to the services.
        /// </summary>
        private class Field : Property<string>
        {
            public Field(ItemProperty property) : base(property)
            {
            }
        }

        /// <summary>
        /// Base storage rooted at the test's folder; RootFolder is get-only and set once in the
        /// constructor.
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
