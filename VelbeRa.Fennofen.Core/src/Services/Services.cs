using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Plugin.Permissions.Abstractions;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.GridModels;
using VelbeRa.Fennofen.Core.Models.Notification;
using VelbeRa.Fennofen.Core.Models.StateTransitions;
using VelbeRa.Fennofen.Core.Models.Synchronization;
using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ItemService.InfiniteLoading;
using VelbeRa.Fennofen.Core.Services.MapService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Synchronization.Jobs.Notifications;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Services
{
    public interface IImageService
    {
        Task<List<MediaFile>> PickPhotosAsync();

        /// <summary>The picture of a map cluster showing the given count.</summary>
        Stream GetClusterImage(string clusterSize);

        /// <summary>Hands a platform activity result (the data is the platform's intent) to a pending pick.</summary>
        Task OnActivityResult(int requestCode, int resultCode, object data);
    }

    /// <summary>Builds the field view objects from stored fields; the app's field factory implements it.</summary>
    public interface IItemFieldFactory
    {
        IProperty GetItemField(ItemProperty itemProperty);
        IProperty GetScriptParameter(ScriptParameterDTO scriptParameterDTO);
        IProperty GetCreateItemField(ItemProperty itemProperty);
    }

    public interface ISettingsService
    {
        /// <summary>Emits when the app comes back to the foreground.</summary>
        Subject<bool> OnAppResume { get; }
    }

    public class SettingsService : ISettingsService
    {
        public Subject<bool> OnAppResume { get; } = new Subject<bool>();
    }

    public interface IDeviceSpecificService
    {
        bool SoftKeysVisibility { get; }
        string DeviceId { get; }
        Xamarin.Forms.Size ScreenSize { get; }
    }
}

namespace VelbeRa.Fennofen.Core.Services.AppLinksService
{
    public interface IAppLinksService
    {
        IAppLink CurrentAppLink { get; }
        void InitializeAppLink(Uri uri);
        bool AppLinkIsInitialized();
        bool AppLinkAndActionAreInitialized();
        void SetAppLinkAction(IAppLinkAction appLinkAction);
        Task ExecuteAppLinkAction();
        Task ProceedWithExecutingAppLinkAction();
        void ClearCurrentAppLink();
        Task NavigateToExternalBrowser(string url);
    }
}

namespace VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks
{
    using System.Linq;

    public enum AppLinkActionType
    {
        Default,
        Collection,
        Workspace,
        Item,
        Profile,
        RedirectToLoginScreen
    }

    public interface IAppLink
    {
        Uri Uri { get; }
        AppLinkActionType LinkActionType { get; }
    }

    /// <summary>What the app does for an app link; the app's link actions implement it.</summary>
    public interface IAppLinkAction
    {
        Task ExecuteAppLink();

        /// <summary>Continues an action that had to wait (e.g. for the user to sign in).</summary>
        Task ProceedExecutingAppLinkAction();
    }

    public static class AppLinkRoutes
    {
        public const string Workspace = "workspace/";
        public const string Item = "item/";
        public const string Profile = "profile";
        public const string Dashboard = "dashboard/";
        public const string Collection = "collection";
        public const string Login = "login";
    }

    public class AppLink : IAppLink
    {
        public AppLink(Uri uri, AppLinkActionType linkActionType = AppLinkActionType.Default)
        {
            Uri = uri;
            LinkActionType = linkActionType;
        }

        public Uri Uri { get; }
        public AppLinkActionType LinkActionType { get; }
    }

    /// <summary>A link whose last path segment is the id of what it opens ("…/workspace/12" has Id "12").</summary>
    public class AppLinkWithId : AppLink
    {
        public AppLinkWithId(Uri uri, AppLinkActionType linkActionType) : base(uri, linkActionType)
        {
            Id = uri?.Segments.LastOrDefault()?.Trim('/');
        }

        public string Id { get; }
    }
}

namespace VelbeRa.Fennofen.Core.Services.ApplicationSettingsService
{
    public interface IApplicationSettingsService
    {
        int NumberOfItemsPerPage { get; set; }
        bool OptimizeForOnline { get; set; }
        string ProxyUsername { get; set; }
        string ProxyPassword { get; set; }
        bool HasProxyCredentials { get; }
    }
}

namespace VelbeRa.Fennofen.Core.Services.AttachmentService
{
    public interface IAttachmentService
    {
        Task<List<Attachment>> GetAttachmentThumbnails(Item item);
        Task<Attachment> GetAttachmentById(int attachmentId);
        Task DownloadAttachment(Attachment attachment, CancellationToken cancellationToken);
        Task DeleteAttachment(Attachment attachment);

        /// <summary>Moves a picked or taken photo into the attachments folder; returns its new path.</summary>
        string MoveImageToAttachmentsFolder(string path);

        IObservable<Attachment> OnImageAdded { get; }
        IObservable<Attachment> OnImageRemoved { get; }
        IObservable<Attachment> OnAttachmentRemoving { get; }
    }
}

namespace VelbeRa.Fennofen.Core.Services.BookmarkService
{
    public interface IBookmarkService
    {
        Task<List<Bookmark>> GetBookmarks();
        Task<List<Bookmark>> GetBookmarksByWorkspaceId(int workspaceId);
    }
}

namespace VelbeRa.Fennofen.Core.Services.ControlsService
{
    /// <summary>A global lock on taps while a navigation or dialog is under way.</summary>
    public interface IControlsService
    {
        bool AreControlsEnabled();
        void EnableControls();
        void DisableControls();
    }

    public class ControlsService : IControlsService
    {
        private int _disabled;

        public bool AreControlsEnabled() => Volatile.Read(ref _disabled) == 0;
        public void EnableControls() => Interlocked.Exchange(ref _disabled, 0);
        public void DisableControls() => Interlocked.Exchange(ref _disabled, 1);
    }
}

namespace VelbeRa.Fennofen.Core.Services.Database
{
    /// <summary>The SQLite database of the active profile.</summary>
    public interface IDatabaseService
    {
        bool IsInitialized { get; }
        Task InsertAsync<T>(T entity) where T : new();
        Task<T> GetAsync<T>(int id) where T : new();
    }

    /// <summary>The database that holds the profiles.</summary>
    public interface IProfilesDatabaseService
    {
        Task InitializeDatabase();
    }
}

namespace VelbeRa.Fennofen.Core.Services.Feedback
{
    /// <summary>Messages the server pushes about lists and items.</summary>
    public interface IFeedbackServiceBase
    {
        IObservable<FeedbackMessage> MessageReceived { get; }
    }
}

namespace VelbeRa.Fennofen.Core.Services.FileService
{
    public interface IFileService
    {
        bool Exists(string path);
        void Delete(string path);
        string Move(string sourcePath, string targetFolder);
        Task<byte[]> ReadAllBytes(string path);
        Task WriteAllBytes(string path, byte[] bytes);
    }

    /// <summary>File operations on the device's file system.</summary>
    public class FileService : IFileService
    {
        public bool Exists(string path) => !string.IsNullOrEmpty(path) && File.Exists(path);

        public void Delete(string path)
        {
            if (Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>Moves the file into the folder (created when missing); a name already taken there gets a number.</summary>
        public string Move(string sourcePath, string targetFolder)
        {
            Directory.CreateDirectory(targetFolder);
            var name = Path.GetFileNameWithoutExtension(sourcePath);
            var extension = Path.GetExtension(sourcePath);
            var target = Path.Combine(targetFolder, name + extension);
            for (var i = 1; File.Exists(target); i++)
            {
                target = Path.Combine(targetFolder, $"{name}_{i}{extension}");
            }

            File.Move(sourcePath, target);
            return target;
        }

        public Task<byte[]> ReadAllBytes(string path) => Task.Run(() => File.ReadAllBytes(path));

        public Task WriteAllBytes(string path, byte[] bytes) => Task.Run(() =>
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, bytes);
        });
    }
}

namespace VelbeRa.Fennofen.Core.Services.GridService
{
    public interface IGridService
    {
        Task<WelcomePageGrid> GetOrCreateWelcomePageGrid();
        Task<WorkspaceCoverPageGrid> GetOrCreateWorkspaceCoverPageGrid(int workspaceId);
        Task<DashboardCoverPageGrid> GetOrCreateDashboardCoverPageGrid();
    }
}

namespace VelbeRa.Fennofen.Core.Services.ItemService
{
    using System.Linq;

    public interface IItemService
    {
        /// <summary>By local id; when none has it, the id is tried as a server id.</summary>
        Task<Item> GetById(int id, bool fromRemote = false, bool deleteLocalItem = false);
        Task<Item> GetByServerId(int? serverId, bool fromRemote = false);
        Task<Item> GetByAvailableId(int id, int serverId);
        Task<Item> GetUpdatedItem(Item item);
        Task<Item> GetUpdatedItemByServerId(int serverId);
        Task<ItemType> GetItemType(int serverId);
        Task<List<Item>> GetChildItems(Item parent, int listId, bool fromRemote, bool includeNested);

        /// <summary>The items of a list ("list12") or smart list: fetched from the server (and kept) or the device's copies.</summary>
        Task<List<Item>> GetListItems(string listId, bool fromRemote);
        Task<int> GetChildItemsCount(int parentItemId, int childListId);
        Task<TabInfo> GetTabInfo(int itemId, int listId);
        Task<bool> IsItemLocked(int itemId);
        Task<bool> IsItemReadOnly(int itemId);
        Task<List<Item>> SearchAndFilterItemsLocally(List<Item> items, string searchText, FilterModel filter, bool isExternal);
        Task<string> GetGlobalSearchSmartList(string searchText);
        Task<List<CustomPinEntity>> GetCustomPinIcons();

        IObservable<Item> CreateItem(ListEntity list, ListEntity smartList, List<IProperty> properties);
        Task TriggerDeleteItem(Item item);
        Task SaveItemProperty(PropertyUpdateRequest request);
        Task<ItemProperty> UpdateItemProperty(int itemId, string propertyId);
        Task SaveComment(Comment comment);

        Task<Attachment> SaveNewAttachment(int itemId, string path, string description, int attachmentId = 0, string propertyId = null);
        Task<List<Attachment>> SaveMultipleAttachments(int itemId, List<MediaFile> files, string propertyId);
        Task TriggerDeleteAttachment(int itemId, Attachment attachment, string propertyId);

        Task<IReadOnlyCollection<IProperty>> GetScriptParameters(int listScriptId, Item item);

        /// <summary>False when the script is already running for this item.</summary>
        Task<bool> TryExecuteActionButton(Item item, ActionButtonWithParameters actionButtonWithParameters);
        Task UpdateScriptParametersAndUploadFiles(AttachmentScriptParameterData attachmentData, ActionButtonWithParameters actionButtonWithParameters, Item item);

        Task<ItemStateTransitions> GetStateTransitions(Item item);
        Task<ScriptParametersModel> GetStateTransitionParameters(int itemServerId, string propertyId, int valueId);
        Task<List<string>> GetRequiredFieldsIds(int itemServerId, int? toItemStatusId);

        Task<AuditModel> GetAudit(int auditId);
        Task SaveAuditQuestion(int auditId, PropertyUpdateRequest request);
        Task<IEnumerable<QuestionChildList>> GetQuestionChildLists(Item item, List<QuestionChildrenData> childLists, bool fromRemote);
    }

    /// <summary>A change of one field of an item.</summary>
    public class PropertyUpdateRequest
    {
        public PropertyUpdateRequest()
        {
        }

        public PropertyUpdateRequest(string propertyId, int itemId, object value, int? valueId, List<int> selectedValueIds = null)
        {
            PropertyId = propertyId;
            ItemId = itemId;
            Value = value;
            ValueId = valueId;
            SelectedValueIds = selectedValueIds;
        }

        public int ItemId { get; set; }
        public string PropertyId { get; set; }
        public object Value { get; set; }
        public int? ValueId { get; set; }
        public List<int> SelectedValueIds { get; set; }
        public List<PropertyValue> Parameters { get; set; }
    }

    public class TabInfo
    {
        public int ListId { get; set; }
        public int NumberOfChildItems { get; set; }
    }
}

namespace VelbeRa.Fennofen.Core.Services.ItemService.InfiniteLoading
{
    /// <summary>Pages of items from a URL, one page per Next().</summary>
    public interface IItemStreaming
    {
        Task Init(string url, int pageSize);
        IObservable<StreamingResponse> Next();
    }

    public class StreamingResponse
    {
        public List<Item> Data { get; set; } = new List<Item>();
        public int TotalCount { get; set; }
        public bool HasMore { get; set; }
    }
}

namespace VelbeRa.Fennofen.Core.Services.ListService
{
    public interface IListService
    {
        Task<ListEntity> GetListById(string listId);
        Task<ListDTO> GetListByServerListId(int serverListId);
        Task<NavigationMenuModel> GetNavigationMenu(string searchText, int workspacesLimit);
        Task<List<ListEntity>> GetListsByWorkspaceIdAndFilter(int workspaceId, int limit, int offset, string filter, bool includeSmartLists);
        Task<IEnumerable<ListEntity>> GetListsForItemCreation(string smartListId);
        Task RefreshListStructure(int serverListId);
        Task RefreshSmartlistForItemCreation(ListEntity smartList, bool force);
        Task UpdateLastVisitedListId(int serverListId);
        Task UpdateLastUpdateTime(string listId);

        Task<IEnumerable<IProperty>> GetCreateItemProperties(string listId);
        Task<IEnumerable<IProperty>> GetCreateItemPropertiesRemote(string listId, int parentItemServerId = 0, List<(string, string)> properties = null);

        Task<IReadOnlyCollection<IProperty>> GetListScriptParameters(string listId, int listScriptId);
        Task<bool> TryExecuteListActionButton(string listId, ActionButtonWithParameters actionButtonWithParameters);

        Task<FilterModel> GetFilter(string listId);
        Task SetFilter(IEnumerable<IProperty> filterProperties, string listId);
        Task ResetFilter(string listId);
        Task<FilterModel> UpdateFilter(string listId);

        Task<SortingModel> GetSorting(string listId);
        Task SetSorting(SortModel sortModel, string listId);
        Task ResetSorting(string listId);
        Task<SortingModel> UpdateSorting(string listId);
    }
}

namespace VelbeRa.Fennofen.Core.Services.LocationService
{
    using Xamarin.Essentials;

    public interface ILocationService
    {
        Task<Models.Location> GetLastKnownLocation();
        Task<Models.Location> GetAccurateLocation(GeolocationAccuracy accuracy);
        Task<bool> HasLocationPermission();
        Task<PermissionStatus> RequestLocationPermission();
    }
}

namespace VelbeRa.Fennofen.Core.Services.MaintenanceService
{
    public interface IMaintenanceService
    {
        /// <summary>The server's maintenance notice; null when there is none.</summary>
        Task<MaintenanceModel> GetMaintenanceModel();
        Task SetIsAlreadyShown();
    }

    public class MaintenanceModel
    {
        public string Message { get; set; }
        public bool IsAlreadyShown { get; set; }
    }
}

namespace VelbeRa.Fennofen.Core.Services.MapService
{
    public interface IMapService
    {
        IObservable<MapData> LoadMapItems(string listId, VisibleRegionProperty region, int zoomLevel, DateTime lastTimeStamp);
        IObservable<StreamingResponse> LoadPinItems(List<Marker> markers, string listId);
    }

    public class MapData
    {
        public List<Marker> Markers { get; set; } = new List<Marker>();
        public DateTime LastTimeStamp { get; set; }
    }
}

namespace VelbeRa.Fennofen.Core.Services.MapService.MapServiceRemote
{
    public interface IMapServiceRemote
    {
        Task<List<MarkerDTO>> GetMapData(MapDataRequest request);
    }
}

namespace VelbeRa.Fennofen.Core.Services.NetworkStateService
{
    public interface INetworkStateService
    {
        bool IsNetworkConnected { get; }
        bool IsNetworkConnectedAndServerReachable();
        Task<bool> IsAddressAvailable(string url);
        event EventHandler<ConnectivityChangedEventArgs> NetworkStatusChanged;
        event EventHandler<ConnectivityChangedEventArgs> ServerStatusChanged;
    }
}

namespace VelbeRa.Fennofen.Core.Services.NetworkStatisticsService
{
    public interface INetworkSignalService
    {
        string GetNetworkSignalQuality();
    }

    public interface INetworkTypeService
    {
        string GetNetworkType();
    }
}

namespace VelbeRa.Fennofen.Core.Services.NotificationService
{
    /// <summary>Notifications of the operating system.</summary>
    public interface INotificationService
    {
        void Show(string title, string message, int id);
        void Cancel(int id);
    }
}

namespace VelbeRa.Fennofen.Core.Services.NotificationsAlertService
{
    public interface INotificationsAlertService
    {
        Task<List<NotificationModel>> GetNotifications();
        Task AcknowledgeNotifications();
        Task<bool> UserHasUnreadNotifications();
        Task MarkAllNotificationsAsRead();
    }
}

namespace VelbeRa.Fennofen.Core.Services.PermissionService
{
    /// <summary>The platform's runtime permission handling (the app asks through Plugin.Permissions; nothing calls this directly).</summary>
    public interface IPermissionService
    {
    }
}

namespace VelbeRa.Fennofen.Core.Services.PickerService
{
    public interface IPickerService
    {
        Task<PickerModel> GetPickerModelAsync(string pickerId, int? itemId, string entityId = null, bool useExternalFilteredHandling = false,
            bool isFilterCriteria = false, List<IProperty> itemProperties = null, int? listId = null);

        Task<PickerModel> SearchPickerItems(string pickerId, int? itemId, string searchText, string searchFieldId, FilterModel filter,
            string entityId, List<IProperty> itemProperties, int? listId);

        Task<PickerModelCore> GetPickerSelectedValues(string pickerId, int? itemId, List<int> selectedValueIds);
        Task SavePickersAsync(List<PickerModel> pickers);
    }
}

namespace VelbeRa.Fennofen.Core.Services.ProfileService
{
    using System.Reactive;

    public interface IProfileService
    {
        Profile CurrentProfile { get; }

        /// <summary>The host of the current profile's server, e.g. "demo.fennofen.com".</summary>
        string CurrentDomain { get; }
        bool UserIsLoggedIn { get; }

        IObservable<Profile> Get(int profileId);
        IObservable<IEnumerable<Profile>> GetAll();
        IObservable<Profile> Save(Profile profile);
        IObservable<Unit> Remove(Profile profile);
        Task RemoveAllProfiles();
        IObservable<Profile> DeactivateProfile(Profile profile);
        IObservable<Profile> DeactivateCurrentProfile();
        IObservable<Profile> ResetTokenForActiveProfile();

        IObservable<ApiInfo> GetApiInfo(string apiUrl);
        IObservable<Profile> CreateByUserInput(ApiInfo apiInfo, string userName, string password);
        IObservable<Profile> ReauthenticateByUserInput(Profile profile, string userName, string password);
        IObservable<Profile> CreateWithQrData(string qrData);
        IObservable<Profile> ReauthenticateWithQrData(Profile profile, string qrData);
        IObservable<Profile> GetUserProfileWithSaml(ApiInfo apiInfo, Cookie[] cookies, string authName);
        IObservable<Profile> GetExistingUserProfileWithSaml(Profile profile, ApiInfo apiInfo, Cookie[] cookies, string authName);

        WorkspaceDTO GetWorkspaceById(int workspaceId);
        NavigationMenuGroup GetNavGroupByWorkspaceId(int workspaceId);
        NavigationMenuItem GetFirstChildInNavGroupByWorkspaceId(int workspaceId);
    }

    /// <summary>What a server tells about itself.</summary>
    public class ApiInfo
    {
        public string ApiUrl { get; set; }
        public string ApiVersion { get; set; }
        public string CompanyName { get; set; }
        public AuthenticationType AuthenticationType { get; set; }
        public FeaturesList Features { get; set; }

        public static ApiInfo FromDto(ApiInfoDto dto, string apiUrl = null) => dto == null
            ? null
            : new ApiInfo { ApiUrl = string.IsNullOrEmpty(dto.ApiUrl) ? apiUrl : dto.ApiUrl, ApiVersion = dto.ApiVersion, CompanyName = dto.CompanyName, Features = dto.Features };
    }

    /// <summary>Loads a profile's data into the services.</summary>
    public interface IProfileLoader
    {
        /// <summary>Signs the profile in and makes it the current one; emits it when done.</summary>
        IObservable<Profile> LoadProfile(Profile profile);
    }
}

namespace VelbeRa.Fennofen.Core.Services.ShortcutService
{
    public interface IShortcutService
    {
        Task<List<Shortcut>> GetShortcuts(bool refresh);
        Task<List<Shortcut>> GetShortcutsByWorkspaceId(int workspaceId, bool refresh);
    }
}

namespace VelbeRa.Fennofen.Core.Services.SignalRService
{
    public interface ISignalRService
    {
        bool IsConnected { get; }
        bool IsConnecting { get; }
        string TransportName { get; }
        void CheckConnection();
    }
}

namespace VelbeRa.Fennofen.Core.Services.Storage
{
    /// <summary>Where the app keeps its files.</summary>
    public interface IStorageService
    {
        string RootFolder { get; }
        string AttachmentsFolder { get; }
        string ThumbnailsFolder { get; }
        string DatabaseFolder { get; }
        string GetDatabasePath(string fileName);
    }

    /// <summary>Folders under the platform's root folder, created on first use.</summary>
    public abstract class BaseStorageService : IStorageService
    {
        public abstract string RootFolder { get; }
        public virtual string AttachmentsFolder => Folder("Attachments");
        public virtual string ThumbnailsFolder => Folder(Path.Combine("Attachments", "Thumbnails"));
        public virtual string DatabaseFolder => Folder("Databases");

        public string GetDatabasePath(string fileName) => Path.Combine(DatabaseFolder, fileName);

        private string Folder(string name)
        {
            var path = Path.Combine(RootFolder, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}

namespace VelbeRa.Fennofen.Core.Services.UpdateService
{
    /// <summary>Local changes that are stored and then synchronised with the server.</summary>
    public interface IUpdateService
    {
        Task UpdateItemField(IProperty property);
        Task UpdateItemField(PropertyUpdateRequest request);
        Task UpdateAuditQuestion(int auditId, IProperty property, bool isAttachment);
        Task CreateItemAttachment(UploadAttachmentData data);

        /// <summary>Creates the child item locally and queues it; returns its local id.</summary>
        Task<int> CreateNewChildItem(int childListServerId, string title, int parentItemId, int parentItemServerId, ItemUpdateRequest request);
    }
}

namespace VelbeRa.Fennofen.Core.Services.UserActivityService
{
    public interface IUserActivityService
    {
        void SetSessionDuration(int? minutes);
        void StartInactivityCountdown();
        void RestartInactivityCountdown();
        void StartDeviceTimer();

        /// <summary>True once the session has been inactive longer than its duration.</summary>
        bool IsTimerExpired();
    }

    public static class Constants
    {
        /// <summary>Session length when the profile sets none, in minutes.</summary>
        public const int DefaultSessionDurationMinutes = 30;

    }

    /// <summary>
    /// Counts inactivity: every user interaction restarts the countdown, and the session is
    /// expired once the set duration passes without one. No duration (null or 0) means no limit.
    /// </summary>
    public class UserActivityService : IUserActivityService
    {
        private readonly Func<DateTime> _now;
        private readonly object _lock = new object();
        private TimeSpan? _duration = TimeSpan.FromMinutes(Constants.DefaultSessionDurationMinutes);
        private DateTime? _lastActivity;
        private DateTime _deviceTimerStart;

        public UserActivityService() : this(() => DateTime.UtcNow)
        {
        }

        internal UserActivityService(Func<DateTime> now)
        {
            _now = now;
            _deviceTimerStart = now();
        }

        /// <summary>How long the device timer has been running.</summary>
        public TimeSpan DeviceUptime => _now() - _deviceTimerStart;

        public void SetSessionDuration(int? minutes)
        {
            lock (_lock)
            {
                _duration = minutes.HasValue && minutes.Value > 0 ? TimeSpan.FromMinutes(minutes.Value) : (TimeSpan?)null;
            }
        }

        public void StartInactivityCountdown()
        {
            lock (_lock)
            {
                _lastActivity = _now();
            }
        }

        public void RestartInactivityCountdown()
        {
            lock (_lock)
            {
                // A touch after the session ran out does not revive it.
                var now = _now();
                if (!IsExpiredAt(now))
                {
                    _lastActivity = now;
                }
            }
        }

        public void StartDeviceTimer()
        {
            lock (_lock)
            {
                _deviceTimerStart = _now();
            }
        }

        public bool IsTimerExpired()
        {
            lock (_lock)
            {
                return IsExpiredAt(_now());
            }
        }

        private bool IsExpiredAt(DateTime now) => _lastActivity.HasValue && _duration.HasValue && now - _lastActivity.Value > _duration.Value;
    }
}

namespace VelbeRa.Fennofen.Core.RestClient
{
    public interface IRestClient
    {
        void InitializeHttpClient();
    }

    /// <summary>The HTTP client of the active profile (its server and token).</summary>
    public interface IProfileBasedRestClient : IRestClient
    {
        /// <summary>Emits the profile whose token the server refused.</summary>
        IObservable<Profile> OnTokenExpired { get; }
    }

    public interface IHttpClientSettings
    {
        WebProxy ProxySettings { get; }
    }
}

namespace VelbeRa.Fennofen.Core.Synchronization.JobManager
{
    public enum JobManagerStatus
    {
        Inactive,
        JobSyncInProgress,
        JobSyncDone
    }

    /// <summary>The queue of jobs that synchronise local changes with the server.</summary>
    public interface IJobManager
    {
        JobManagerStatus Status { get; }
        IObservable<JobManagerStatus> StatusChanged { get; }
        IObservable<JobInfo> JobStatusChanged { get; }
        IObservable<IJobNotification> JobCompletedNotifications { get; }
        IObservable<string> SyncMessage { get; }

        void Start();
        Task Add(JobInfo job);
        List<JobInfo> GetAllJobs();
        bool HasJobsInQueue();
        bool HasJobsInQueue(int itemId);
        bool HasQueuedOrRunnigActionButtonListScripts(string listId);
        JobInfo FindByAlternativeId(string alternativeId);
        void ClearActiveJobsForSession();
        void SubscribeToJobStatusChanged(IEnumerable<JobType> jobTypes, Action<JobInfo> handler, CompositeDisposable disposables);
    }
}

namespace VelbeRa.Fennofen.Core.Synchronization.Jobs.Notifications
{
    /// <summary>What a finished job tells its listeners.</summary>
    public interface IJobNotification
    {
    }

    public class SaveAttachmentNotification : IJobNotification
    {
        public int ItemId { get; set; }
        public int ItemServerId { get; set; }
        public int AttachmentId { get; set; }
        public int ServerId { get; set; }
        public string PropertyId { get; set; }
    }

    public class DeleteAttachmentNotification : IJobNotification
    {
        public int ItemId { get; set; }
        public int AttachmentId { get; set; }
        public string PropertyId { get; set; }
    }

    public class CreateItemJobNotification : IJobNotification
    {
        public int ListId { get; set; }
        public Item Item { get; set; }
    }

    public class DeleteItemJobNotification : IJobNotification
    {
        public Item Item { get; set; }
    }

    public class ItemStatusJobNotification : IJobNotification
    {
        public Item Item { get; set; }
    }

    public class ActionButtonJobNotification : IJobNotification
    {
        public Item Item { get; set; }
    }

    public class UpdatePropertyFailedJobNotification : IJobNotification
    {
        /// <summary>The item as it was before the refused change.</summary>
        public Item OriginalItem { get; set; }
        public string PropertyId { get; set; }
    }
}

namespace VelbeRa.Fennofen.Core.Models.StateTransitions
{
    public class ItemStateTransitions
    {
        public IEnumerable<StateTransition> StateTransitions { get; set; } = new List<StateTransition>();
    }
}
