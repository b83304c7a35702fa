/*
 * Turns a user's bookmarks and shortcuts into the list of tiles shown on a grid, and decides what
 * happens when a tile is tapped. GetFinalGrid filters bookmarks, appends shortcuts when enabled,
 * and reorders the result to match a grid model's tiles. A tap goes through SelectGridItemCommand
 * to SelectCommandInternal, which records a telemetry activity and dispatches to OpenBookmark or
 * OpenShortcut. These route by resource type or shortcut data to workspace, list, selection, item,
 * create-item, action-button, attachment-download or external-link handlers, and HandleException
 * turns errors raised during the tap into dialogs. Feature flags read once in the constructor
 * control filtering, ordering, shortcut inclusion and cover pages. OnAppearing subscribes to job
 * status changes, so attachment downloads and finished item-creation jobs are reported while the
 * page is shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using LocalizationResources;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.GridModels;
using VelbeRa.Fennofen.Core.Models.GridModels.TileModels;
using VelbeRa.Fennofen.Core.Models.Shortcut;
using VelbeRa.Fennofen.Core.Models.Synchronization;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Core.Services.Feedback;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.UserActivityService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.MessagingService;
using VelbeRa.Fennofen.Forms.Services.NavigationHandler;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.Pages.WorkspaceCover;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateItem;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    /// <summary>
    /// View model for grid screens; derived view models can use the protected feature flags and
    /// GetFinalGrid to build their tile list, and bind tiles to SelectGridItemCommand.
    /// </summary>
    public class GridTilesViewModel : FennofenViewModel
    {
        /// <summary>
        /// Used for item lookups by server id, script parameters, attachment uploads and item-level
        /// action button execution.
        /// </summary>
        private readonly IItemService _itemService;
        private readonly IAppLinksService _appLinksService;

        /// <summary>
        /// _jobManager receives attachment-download jobs and supplies the job status stream
        /// subscribed to in OnAppearing; _fennofenScheduler supplies the task pool and dispatcher
        /// schedulers that stream is subscribed and observed on.
        /// </summary>
        private readonly IJobManager _jobManager;
        private readonly IFennofenScheduler _fennofenScheduler;
        /// <summary>
        /// Performs list and selection navigation for bookmarks and shortcuts, while workspace,
        /// item and create-item navigation go through the inherited NavigateTo.
        /// </summary>
        private readonly INavigationHandler _navigationHandler;

        /// <summary>
        /// Read once from a feature flag in the constructor. When it is false, HandleWorkspaceOpen
        /// never shows the cover page and goes to the first workspace tab instead, even if the
        /// workspace has its cover page visible.
        /// </summary>
        private readonly bool _shouldNavigateToWorkspaceCoverPage;

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// These flags are captured once at construction, so a flag that changes later affects only
        /// view models created afterwards. IsShortcutEnabled decides whether shortcuts join the
        /// grid, IsOrderedGridTilesEnabled whether the grid model's tile order is applied, and
        /// IsWorkspaceCoverPageEnabled whether workspace bookmarks survive GetFilteredBookmarks.
        /// </summary>
        protected bool IsShortcutEnabled;
        protected bool IsOrderedGridTilesEnabled;
        protected bool IsWorkspaceCoverPageEnabled;
        public SingleClickCommandAsync SelectGridItemCommand { get; }

        public GridTilesViewModel(
            INavigationService navigationService,
            IListService listService,
            IFeedbackServiceBase feedbackService,
            IEventAggregator eventAggregator,
            IFeatureChecker featureChecker,
            IAnalytics analytics,
            IProfileService profileService,
            IDialogService dialogService,
            IMessagingService messagingService,
            IUserActivityService userActivityService,
            IItemService itemService,
            INetworkStateService networkStateService,
            ErrorCatcher errorCatcher,
            IJobManager jobManager,
            IFennofenScheduler fennofenScheduler,
            IAppLinksService appLinksService,
            INavigationHandler navigationHandler
        ) : base(feedbackService, listService, messagingService, profileService, userActivityService,
            featureChecker, analytics, navigationService, networkStateService, errorCatcher, eventAggregator,
            dialogService)
        {
            _itemService = itemService;
            _jobManager = jobManager;
            _fennofenScheduler = fennofenScheduler;
            _jobManager = jobManager;
            _appLinksService = appLinksService;
            _navigationHandler = navigationHandler;
            IsShortcutEnabled = featureChecker.IsEnabled(Features.Shortcut);
            IsOrderedGridTilesEnabled = featureChecker.IsEnabled(Features.Mobile_Bug_362_Ios_Grid_Tiles_Order);
            IsWorkspaceCoverPageEnabled = featureChecker.IsEnabled(Features.WorkspaceCoverPage);
            _shouldNavigateToWorkspaceCoverPage = featureChecker.IsEnabled(Features.Mobile_Bug_481_Don_t_show_Cover_page_if_coverpage_option_is_turned_off_in_portal);

            // Created with immediate: false; SelectCommandInternal calls
            // SingleClickCommandAsync.ResetLastClick after its work has been awaited.
            SelectGridItemCommand =
                new SingleClickCommandAsync(SelectCommandInternal, immediate: false);
        }

        /// <summary>
        /// Builds the result in tile order. For each tile, the first grid item with the same Id and
        /// Type is taken, and items that match no tile are dropped. Example: tiles [B, A] and items
        /// [A, B, C] give [B, A], and C is left out. The bookmarks list passed in is changed,
        /// because matched entries are removed from it.
        /// </summary>
        protected List<GridItem> GetOrderedBookmarks(List<BaseGridTileModel> bookmarkTiles,
            List<GridItem> bookmarks)
        {
            var orderedBookmarks = new List<GridItem>();

            foreach (var tile in bookmarkTiles)
            {
                var bookmark = bookmarks.FirstOrDefault(gridItem =>
                    gridItem.Id.Equals(tile.GridItemId) && gridItem.Type.Equals(tile.Type));
                if (bookmark != null)
                {
                    orderedBookmarks.Add(bookmark);
                    // Removing the match means a second tile with the same Id and Type finds the
                    // next matching item, if there is one, instead of repeating this one.
                    bookmarks.Remove(bookmark);
                }
            }

            return orderedBookmarks;
        }

        /// <summary>
        /// The steps run in a fixed order: filter bookmarks, append shortcuts when enabled, then
        /// reorder by tiles when ordering is enabled and the grid has tiles. Reordering keeps only
        /// items that have a tile, so in that case shortcuts without a matching tile disappear too.
        /// With ordering off, or with a null grid or Tiles, bookmarks come first in their input
        /// order, followed by shortcuts.
        /// </summary>
        protected IList<GridItem> GetFinalGrid(List<Bookmark> bookmarks, BaseGridModel grid, List<Shortcut> shortcut)
        {
            IEnumerable<BaseGridTileModel> bookmarkTiles = null;

            if (IsOrderedGridTilesEnabled)
            {
                // When grid is null, grid?.Tiles leaves bookmarkTiles null, which skips the
                // reordering below.
                bookmarkTiles = grid?.Tiles;
            }

            bookmarks = GetFilteredBookmarks(bookmarks);
            // Bookmarks are cast to the GridItem base so that shortcuts can be appended to the
            // same list.
            var gridList = bookmarks.Cast<GridItem>().ToList();

            if (IsShortcutEnabled)
            {
                // Concat throws when its second sequence is null, so callers must pass a list,
                // even an empty one, whenever shortcuts are enabled.
                gridList = gridList.Concat(shortcut).ToList();
            }

            if (bookmarkTiles != null)
            {
                // A copy of gridList is passed because GetOrderedBookmarks removes matched entries
                // from the list it receives.
                gridList = GetOrderedBookmarks(bookmarkTiles.ToList(), gridList.ToList());
            }
            
            return gridList;
        }

        /// <summary>
        /// Tutorial page, action and concept bookmarks are always dropped, and workspace bookmarks
        /// are dropped unless IsWorkspaceCoverPageEnabled is set. Every other type, such as List,
        /// Selection, Item and Cni, passes through in its original order. The result is a new list,
        /// so the input is left unchanged.
        /// </summary>
        protected List<Bookmark> GetFilteredBookmarks(IList<Bookmark> bookmarks) =>
            new(bookmarks.Where(bmark =>
                bmark.ResourceType != ResourceType.TutorialPage && bmark.ResourceType != ResourceType.Action &&
                bmark.ResourceType != ResourceType.Concept && (IsWorkspaceCoverPageEnabled || bmark.ResourceType != ResourceType.Workspace)));

        /// <summary>
        /// The tap runs inside ErrorCatcher.WrapAsync with HandleException as the error handler, so
        /// a failure while opening a bookmark or shortcut shows a dialog built from that tile. The
        /// two type checks are separate ifs; an object that is neither a Bookmark nor a Shortcut
        /// does nothing.
        /// </summary>
        protected async Task SelectCommandInternal(object gridItemObject)
        {
            await ErrorCatcher.WrapAsync(async () =>
            {
                // Handle click on bookmark
                if (gridItemObject is Bookmark typedBookmark)
                {
                    using Activity? onBookmarkSelectActivity =
                        OpenTelemetryUtils.FennofenActivitySource.StartActivity(
                            kind: ActivityKind.Internal,
                            name: "User interacted with UI.",
                            tags: OpenTelemetryUtils.GetLogProperties("Grid Tiles View",
                                $"User tapped on bookmark tile '{typedBookmark.Title}'."));

                    // StartActivity returns null when nothing listens to the source, which the
                    // nullable using declaration allows. The activity is disposed at the end of
                    // this if block, so it spans the whole OpenBookmark await.
                    await OpenBookmark(typedBookmark);
                }

                // Handle click on shortcut
                if (gridItemObject is Shortcut typedShortcut)
                {
                    using Activity? onShortcutSelectActivity =
                        OpenTelemetryUtils.FennofenActivitySource.StartActivity(
                            kind: ActivityKind.Internal,
                            name: "User interacted with UI.",
                            tags: OpenTelemetryUtils.GetLogProperties("Grid Tiles View",
                                $"User tapped on shortcut tile '{typedShortcut.Title}'."));

                    await OpenShortcut(typedShortcut);
                }
            }, null, exc => HandleException(exc, gridItemObject as GridItem), null, false);

            // Reached only after the awaited WrapAsync call returns, so the click state is reset
            // once the navigation or dialog for this tap has been handled.
            SingleClickCommandAsync.ResetLastClick();
        }

        /// <summary>
        /// Routes by resource type. A type with no case, such as the ones GetFilteredBookmarks
        /// removes, does nothing.
        /// </summary>
        public async Task OpenBookmark(Bookmark bookmark)
        {
            switch (bookmark.ResourceType)
            {
                case ResourceType.Workspace:
                    await HandleWorkspaceOpen(bookmark.ResourceId, bookmark.Title);
                    break;

                case ResourceType.List:
                    await _navigationHandler.HandleListNavigation(bookmark.ResourceId);
                    break;

                case ResourceType.Selection:
                    // 0 is passed as the second argument; OpenShortcut passes the collection
                    // shortcut's WorkspaceId in that position.
                    await _navigationHandler.HandleSelectionNavigation(bookmark.ResourceId, 0);
                    break;

                case ResourceType.Item:
                    // Handle click on item
                    await HandleItemOpen(bookmark.ResourceId, bookmark);
                    break;

                case ResourceType.Cni:
                    // Handle click on item to be created
                    await HandleCniOpen(bookmark.ResourceId, bookmark);
                    break;
            }
        }

        /// <summary>
        /// Receives only Complete or Failed jobs from the filtered stream set up in OnAppearing,
        /// and only CreateItem jobs lead to an alert. GetById is called with deleteLocalItem: true
        /// and awaited first; the item it returns is then passed, together with the job, to
        /// GetAlertMessageForCNI.
        /// </summary>
        private async Task OnJobCompleted(JobInfo jobInfo)
        {
            if (jobInfo.JobType == JobType.CreateItem)
            {
                // Get saved item
                var item = await _itemService.GetById(jobInfo.ItemId, deleteLocalItem: true);

                ShowAlertMessage(GetAlertMessageForCNI(jobInfo, item));
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of shortcut.Data through type patterns, and data of any
        /// other type has no effect. Unsupported cases show an error and return before any lookup
        /// or navigation: a workspace shortcut that asks for the tutorial page, and item or list
        /// shortcuts of meeting type.
        /// </summary>
        protected async Task OpenShortcut(Shortcut shortcut)
        {
            switch (shortcut.Data)
            {
                case OpenWorkspaceShortcut typedOpenWorkspace:
                    if (typedOpenWorkspace.OpenTutorialPage)
                    {
                        await DialogService.ShowErrorAsync(AppResources.TutorialPagesNotSupported);
                        return;
                    }

                    // The workspace must be in the profile. If it is missing, or ProfileService is
                    // null, the user gets the NoCoverPagePriv alert. Otherwise the profile's label
                    // is preferred over the shortcut title.
                    WorkspaceDTO? workspace = ProfileService?.GetWorkspaceById(typedOpenWorkspace.WorkspaceId);
                    if (workspace == null)
                    {
                        await DialogService.ShowAlertAsync(AppResources.NoCoverPagePriv);
                        return;
                    }

                    await HandleWorkspaceOpen(typedOpenWorkspace.WorkspaceId, workspace.Label ?? shortcut.Title);
                    break;

                case OpenItemShortcut typedOpenItem:
                    switch (typedOpenItem.ItemType)
                    {
                        case ItemType.Meeting:
                            await DialogService.ShowErrorAsync(AppResources.MeetingItemsNotSupported);
                            return;
                        default:
                            // ListId is passed as collectionId, which HandleItemOpen sends as
                            // SmartListId in the navigation request.
                            await HandleItemOpen(typedOpenItem.ItemId, shortcut, typedOpenItem.ListId);
                            break;
                    }

                    break;
                case OpenListShortcut typedOpenList:
                    switch (typedOpenList.ItemType)
                    {
                        case ItemType.Meeting:
                            await DialogService.ShowErrorAsync(AppResources.MeetingItemsNotSupported);
                            return;
                        default:
                            await _navigationHandler.HandleListNavigation(typedOpenList.ListId);
                            break;
                    }

                    break;
                case OpenCollectionShortcut typedOpenSelection:
                    await _navigationHandler.HandleSelectionNavigation(typedOpenSelection.SelectionId, typedOpenSelection.WorkspaceId);
                    break;
                case ActionButtonShortcut typedActionButton:
                    await HandleActionButtonShortcut(typedActionButton, shortcut.Title);
                    break;
                case DownloadAttachmentShortcut typedDownloadAttachment:
                    await HandleAttachmentDownload(typedDownloadAttachment.AttachmentId);
                    break;
                case CreateItemShortcut typedCreateItem:
                    // Reuses the bookmark Cni path, and HandleCniOpen picks the shortcut wording
                    // because the tile passed is a Shortcut.
                    await HandleCniOpen(typedCreateItem.ListId, shortcut);
                    break;
                case CreateChildShortcut typedCreateChildShortcut:
                    await HandleChildCniOpen(typedCreateChildShortcut.ParentId, typedCreateChildShortcut.ListId);
                    break;
                case ExternalShortcutLink typedExternalLink:
                    // Not awaited, because OpenExternalShortcutLink is async void. This case ends
                    // before the browser opens or the offline dialog shows, and its errors go
                    // through its own ErrorCatcher.WrapAsync, not through SelectCommandInternal's
                    // handler.
                    OpenExternalShortcutLink(typedExternalLink.Url, shortcut.Title);
                    break;
            }
        }

        /// <summary>
        /// Two subscriptions are added to OnAppearingDisposables after base.OnAppearing has run.
        /// Status changes of attachment downloads go to HandleAttachmentJob, and every Complete or
        /// Failed status goes to OnJobCompleted. The second stream is subscribed on the task pool
        /// and observed on the dispatcher, so OnJobCompleted and its alert run on the dispatcher
        /// scheduler.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();

            _jobManager.SubscribeToJobStatusChanged(
                new[] { JobType.DownloadAttachment },
                HandleAttachmentJob,
                OnAppearingDisposables);
            
            (await _jobManager.JobStatusChanged
                .Where(x => x.Status == JobStatus.Complete || x.Status == JobStatus.Failed)
                .SubscribeOn(_fennofenScheduler.TaskPool)
                .ObserveOn(_fennofenScheduler.Dispatcher)
                .SafeSubscribeAsync(OnJobCompleted, ErrorCatcher, catchSynchronous: true))
                .DisposeWith(OnAppearingDisposables);
        }

        /// <summary>
        /// Queues a download job keyed by the attachment id in string form in AlternativeId,
        /// stamped with local time. The job is added whether or not the network is reachable; when
        /// it is not, a warning message is also queued instead of an error dialog. Status updates
        /// arrive through the DownloadAttachment subscription made in OnAppearing.
        /// </summary>
        private async Task HandleAttachmentDownload(int attachmentId)
        {
            await _jobManager.Add(new JobInfo
            {
                JobType = JobType.DownloadAttachment,
                AlternativeId = attachmentId.ToString(),
                DateCreated = DateTime.Now
            });

            if (!NetworkStateService.IsNetworkConnectedAndServerReachable())
            {
                _messagingService.AddMessage(new AlertMessage(AppResources.AttachmentDownload,
                    AppResources.AttachmentToBeDownloaded, MessageType.Warning), true);
            }
        }

        /// <summary>
        /// Opens the browser only when the network and server are reachable; otherwise it shows the
        /// offline error with the shortcut title filled into the format string.
        /// </summary>
        private async void OpenExternalShortcutLink(string shortcutUrl, string title)
        {
            await ErrorCatcher.WrapAsync(async () =>
            {
                if (NetworkStateService.IsNetworkConnectedAndServerReachable())
                {
                    await _appLinksService.NavigateToExternalBrowser(shortcutUrl);
                }
                else
                {
                    await DialogService.ShowErrorAsync(string.Format(AppResources.NotAvailableOffline, title));
                }
            });
        }

        /// <summary>
        /// There are two paths: a nonzero ItemId runs the script against that item, and otherwise
        /// it runs as a list script on a list or selection. On both paths the parameters are
        /// fetched and awaited here, and a null result stops before any popup. The popup, uploads
        /// and execution then run in an ErrorCatcher.WrapAsync task that is not awaited, so this
        /// method returns once that task has started.
        /// </summary>
        private async Task HandleActionButtonShortcut(ActionButtonShortcut actionButtonShortcut, string title)
        {
            // Checked first, so taps made offline show the error before any item or script lookup.
            if (!NetworkStateService.IsNetworkConnectedAndServerReachable())
            {
                await DialogService.ShowErrorAsync(string.Format(AppResources.NotAvailableOffline, title));
                return;
            }

            // An ItemId of 0 selects the list path in the else branch.
            if (actionButtonShortcut.ItemId != 0)
            {
                var item = await _itemService.GetUpdatedItemByServerId(actionButtonShortcut.ItemId);

                var parameters = await _itemService.GetScriptParameters(actionButtonShortcut.ListScriptId, item);
                if (parameters == null)
                {
                    return;
                }

                {
#pragma warning disable 4014
                    // This is started without being awaited; an existing job is reported from
                    // inside once the check has run.
                    ErrorCatcher.WrapAsync(async () =>
                    {
                        var actionButtonWithParameters =
                            await GetActionButtonWithParameters(parameters, actionButtonShortcut);
                        //script has parameters but we have no parameters, cancel
                        if (parameters.Count > 0 && actionButtonWithParameters.ScriptParameters == null)
                        {
                            return;
                        }

                        // Upload potential attachment parameters
                        var attachmentFields = parameters?.Where(x => x.IsAttachment)
                            .Cast<AttachmentsProperty>()?.Select(x => x.ViewModel);

                        // Parameters flagged IsAttachment must be AttachmentsProperty instances,
                        // because Cast throws for any other type once Any enumerates the query.
                        if (attachmentFields != null && attachmentFields.Any())
                        {
                            foreach (var attachment in attachmentFields)
                            {
                                var attachmentData = new AttachmentScriptParameterData
                                {
                                    Attachments = attachment.MediaStore.ToList(),
                                    Code = attachment.Property.Code
                                };
                                // Each attachment field is uploaded separately, in parameter
                                // order, against the same request and item, and every upload
                                // finishes before execution starts.
                                await _itemService.UpdateScriptParametersAndUploadFiles(attachmentData, actionButtonWithParameters,
                                    item);
                            }
                        }

                        bool result = await _itemService.TryExecuteActionButton(item, actionButtonWithParameters);
                        // On the item path a false result from TryExecuteActionButton marks an
                        // existing job, which is reported here once the execution has finished.
                        if (!result)
                        {
                            await DialogService.ShowErrorAsync(AppResources.ScriptIsAlreadyBeingExecuted);
                        }
                    });
                }
            }
            else
            {
                // List scripts are addressed by a prefixed string id. ListId 7 gives "list7"; with
                // ListId 0 and SelectionId 12 the id is "smartlist12".
                var listId = actionButtonShortcut.ListId != 0
                    ? "list" + actionButtonShortcut.ListId.ToString()
                    : "smartlist" + actionButtonShortcut.SelectionId.ToString();
                // Unlike the item path, the parameter fetch is wrapped in ErrorCatcher.WrapAsync,
                // and a null result ends the method before any popup.
                var parameters = await ErrorCatcher.WrapAsync(async () =>
                {
                    return await ListService.GetListScriptParameters(listId,
                        actionButtonShortcut.ListScriptId);
                });
                if (parameters == null)
                {
                    return;
                }

                {
#pragma warning disable 4014
                    ErrorCatcher.WrapAsync(async () =>
                    {
                        var actionButtonWithParameters =
                            await GetActionButtonWithParameters(parameters, actionButtonShortcut);
                        //script has parameters but we have no parameters, cancel
                        if (parameters.Count > 0 && actionButtonWithParameters.ScriptParameters == null)
                        {
                            return;
                        }

                        bool result = await ErrorCatcher.WrapAsync(async () =>
                        {
                            return await ListService.TryExecuteListActionButton(listId,
                                actionButtonWithParameters);
                        });
                        // On the list path a true result from TryExecuteListActionButton marks an
                        // existing job, without negation; it is reported here once the check has run.
                        if (result)
                        {
                            await DialogService.ShowErrorAsync(AppResources.ScriptIsAlreadyBeingExecuted);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Builds the request from the shortcut's ScriptId, ListScriptId and HasParameters;
        /// HasParameters also sets ShowParameters. ScriptParameters holds whatever
        /// GetScriptParametersFromPopup returns, and both callers treat a null value as cancelled
        /// when the script has parameters.
        /// </summary>
        private async Task<ActionButtonWithParameters> GetActionButtonWithParameters(IReadOnlyCollection<IProperty> parameters, ActionButtonShortcut actionButtonShortcut)
        {
            ActionButtonWithParameters actionButtonWithParameters = new ActionButtonWithParameters
            {
                ActionButton = new ActionButton()
                {
                    HasParameters = actionButtonShortcut.HasParameters,
                    Id = actionButtonShortcut.ScriptId,
                    ListScriptId = actionButtonShortcut.ListScriptId,
                    ShowParameters = actionButtonShortcut.HasParameters,
                },
                ScriptParameters = await GetScriptParametersFromPopup(parameters)
            };
            return actionButtonWithParameters;
        }

        /// <summary>
        /// Fetches the parent by its server id, so the child popup receives the parent item's Id
        /// and ListId along with the child list id.
        /// </summary>
        private async Task HandleChildCniOpen(int parentItemId, int chlidListId)
        {
            var item = await _itemService.GetUpdatedItemByServerId(parentItemId);
            await NavigateToCreateChildItemPopup(item.Id, item.ListId, chlidListId);
        }

        /// <summary>
        /// Shows the cover page only when _shouldNavigateToWorkspaceCoverPage is set and the
        /// workspace has IsCoverPageVisible; workspaceTitle becomes the cover page's Label.
        /// Otherwise it opens the list of the first child in the workspace's navigation group, and
        /// does nothing if the group or its children are missing. When the flag is on, the
        /// workspace must exist in the profile, because IsCoverPageVisible is read without a null
        /// check.
        /// </summary>
        private async Task HandleWorkspaceOpen(int workspaceId, string workspaceTitle)
        {
            var workspace = ProfileService.GetWorkspaceById(workspaceId);
            if (_shouldNavigateToWorkspaceCoverPage && workspace.IsCoverPageVisible)
            {
                var workspaceModel = new WorkspaceModel
                {
                    ServerId = workspaceId,
                    Label = workspaceTitle
                };

                await NavigateTo<WorkspaceCoverPageViewModel>(workspaceModel);
            }
            else
            {
                var firstWorkspaceTab = ProfileService.GetNavGroupByWorkspaceId(workspaceId)?.Children?.FirstOrDefault();
                if (firstWorkspaceTab != null)
                {
                    await NavigateTo<ListPageViewModel>(firstWorkspaceTab.ListId);
                }
            }
        }

        /// <summary>
        /// Checks that the item exists through GetByServerId(itemId, true) before navigating. If
        /// the item is null and the server is reachable, the user sees NoAccess. If it is null
        /// while offline, the message depends on whether the tile is a shortcut or a bookmark.
        /// collectionId defaults to 0 and is sent as SmartListId.
        /// </summary>
        private async Task HandleItemOpen(int itemId, GridItem gridItem, int collectionId = 0)
        {
            if (await _itemService.GetByServerId(itemId, true) == null)
            {
                if (NetworkStateService.IsNetworkConnectedAndServerReachable())
                {
                    await DialogService.ShowErrorAsync(AppResources.NoAccess);
                }
                else
                {
                    string alertMessage = gridItem is Shortcut
                        ? string.Format(AppResources.ShortcutNotAvailableOffline, gridItem.Title)
                        : string.Format(AppResources.BookmarkItemNotFoundAlertMessage, gridItem.Title);
                    await DialogService.ShowErrorAsync(alertMessage);
                }

                return;
            }

            var itemDetailsObject = new NavigateToItemRequest
            {
                ServerId = itemId,
                SmartListId = collectionId
            };

            await NavigateTo<ItemDetailsPageViewModel>(itemDetailsObject);
        }

        /// <summary>
        /// The list is looked up by "list" plus the id, so 5 gives "list5". The property pattern
        /// rejects both a null list and one whose CanCreateItem is false, with the alert wording
        /// chosen by whether the tile is a shortcut or a bookmark.
        /// </summary>
        private async Task HandleCniOpen(int listId, GridItem gridItem)
        {
            var list = await ListService.GetListById("list" + listId);

            if (list is not { CanCreateItem: true })
            {
                string alertMessage = gridItem is Shortcut
                    ? string.Format(AppResources.ShortcutFailed, gridItem.Title)
                    : string.Format(AppResources.BookmarkValidationErrorAlertMessage, gridItem.Title);
                await DialogService.ShowAlertAsync(alertMessage);
                return;
            }

            var createItemObject = new CreateItemNavigationParams
            {
                SelectedList = list
            };

            await NavigateTo<CreateItemPopupViewModel>(createItemObject);
        }

        /// <summary>
        /// Only FennofenApiException gets a tailored message. Any other exception shows its raw
        /// Message.
        /// </summary>
        private async Task HandleException(Exception exception, GridItem gridItem)
        {
            string alertMessage = exception.Message;
            if (exception is FennofenApiException ex)
            {
                alertMessage = GetAlertMessage(ex, gridItem);
            }

            // The dialog shows either the mapped text or the exception's own Message, so messages
            // of unmapped exceptions reach the user unchanged.
            await DialogService.ShowErrorAsync(alertMessage);
        }

        /// <summary>
        /// For shortcuts, a generic web API error maps to ShortcutFailed, and a timeout maps to
        /// ShortcutFailed when the server is reachable or to ShortcutNotAvailableOffline when it is
        /// not. For bookmarks, only ScriptDefaultBooleanException is mapped, to the validation
        /// message. Every other error type returns ex.Message. Example: a shortcut that times out
        /// while offline shows the offline text with its title.
        /// </summary>
        private string GetAlertMessage(FennofenApiException ex, GridItem gridItem)
        {
            if (gridItem is Shortcut)
            {
                switch (ex.ErrorType)
                {
                    case FennofenApiException.ErrorEnum.GenericWebApiException:
                        return string.Format(AppResources.ShortcutFailed, gridItem.Title);
                    case FennofenApiException.ErrorEnum.Timeout:
                        return NetworkStateService.IsNetworkConnectedAndServerReachable()
                            ? string.Format(AppResources.ShortcutFailed, gridItem.Title)
                            : string.Format(AppResources.ShortcutNotAvailableOffline, gridItem.Title);
                    default:
                        return ex.Message;
                }
            }

            switch (ex.ErrorType)
            {
                case FennofenApiException.ErrorEnum.ScriptDefaultBooleanException:
                    return string.Format(AppResources.BookmarkValidationErrorAlertMessage, gridItem.Title);
                default:
                    return ex.Message;
            }
        }
    }
}
