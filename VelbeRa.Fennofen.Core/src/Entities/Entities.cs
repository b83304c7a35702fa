using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Entities
{
    public enum ProfileType
    {
        Manual,
        Qr,
        QRLogin,
        Desktop,
        Saml
    }

    /// <summary>
    /// A server profile (one per server and user). The parts are stored as JSON columns, so the
    /// profile is one row of the profiles database.
    /// </summary>
    public class Profile
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public bool IsActive { get; set; }
        public ProfileType ProfileType { get; set; }

        /// <summary>Minutes of inactivity after which the session ends; null for no limit.</summary>
        public int? InactiveSessionDuration { get; set; }
        public DateTime Created { get; set; } = DateTime.Now;
        public DateTime LastUsed { get; set; } = DateTime.Now;

        [Ignore]
        public virtual string AutomationId => "AutomationId_ProfileMGMT_ProfileCard_" + UserInfo?.Name;

        [Ignore]
        public ProfileInfo ProfileInfo { get; set; } = new ProfileInfo();

        [Ignore]
        public UserInfo UserInfo { get; set; } = new UserInfo();

        [Ignore]
        public UserData UserData { get; set; } = new UserData();

        [Ignore]
        public ApiInfo ApiInfo { get; set; } = new ApiInfo();

        public string SerializedProfileInfo
        {
            get => JsonConvert.SerializeObject(ProfileInfo);
            set => ProfileInfo = string.IsNullOrEmpty(value) ? new ProfileInfo() : JsonConvert.DeserializeObject<ProfileInfo>(value);
        }

        public string SerializedUserInfo
        {
            get => JsonConvert.SerializeObject(UserInfo);
            set => UserInfo = string.IsNullOrEmpty(value) ? new UserInfo() : JsonConvert.DeserializeObject<UserInfo>(value);
        }

        public string SerializedUserData
        {
            get => JsonConvert.SerializeObject(UserData);
            set => UserData = string.IsNullOrEmpty(value) ? new UserData() : JsonConvert.DeserializeObject<UserData>(value);
        }

        public string SerializedApiInfo
        {
            get => JsonConvert.SerializeObject(ApiInfo);
            set => ApiInfo = string.IsNullOrEmpty(value) ? new ApiInfo() : JsonConvert.DeserializeObject<ApiInfo>(value);
        }

        /// <summary>Same server (case-insensitive, without a trailing slash) and same user name.</summary>
        public bool IsSameAccount(Profile other) =>
            other != null
            && string.Equals(ApiInfo?.ApiUrl?.TrimEnd('/'), other.ApiInfo?.ApiUrl?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)
            && string.Equals(UserInfo?.Name, other.UserInfo?.Name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Sign-in state of a profile: token and PIN lock.</summary>
    public class ProfileInfo
    {
        public string Token { get; set; }
        public string Pin { get; set; }
        public DateTime? LastAdvancedLogin { get; set; }
        public DateTime PinEntryUnlockTime { get; set; } = DateTime.MinValue;
        public int IncorrectPinAttempts { get; set; }
        public DateTime LastActiveTime { get; set; }

        public bool HasPin => !string.IsNullOrEmpty(Pin);
        public bool IsPinLocked(DateTime now) => PinEntryUnlockTime > now;
    }

    public class UserSettings
    {
        public HomePageType HomePageType { get; set; }
        public string HomepageListId { get; set; }
        public string Culture { get; set; }
        public int? InactiveSessionDuration { get; set; }
    }

    public class UserInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string HomepageListId { get; set; }
        public string LocaleCode { get; set; }
        public string LanguageCode { get; set; }
        public string TimeZoneIanaId { get; set; }
        public UserSettings UserSettings { get; set; } = new UserSettings();
        public List<WorkspaceDTO> Workspaces { get; set; } = new List<WorkspaceDTO>();
        public NavigationMenuModel Menu { get; set; }
        public List<CustomMapMarkerDTO> CustomMarkers { get; set; } = new List<CustomMapMarkerDTO>();
    }

    /// <summary>What the user left behind on the device for this profile.</summary>
    public class UserData
    {
        public string GlobalSearchString { get; set; }
        public string LastVisitedListId { get; set; }
    }

    public enum JobType
    {
        ItemSynchronization,
        Sync,
        Upload,
        UploadAttachment,
        DownloadAttachment,
        CreateItem,
        Action,
        Scripting,
        Calculation,
        SendEmail,
        ImportItemProps,
        DownloadListV1,
        RefreshTabsList,
        SyncItemRelation,
        SyncItemCountList,
        SyncDeclineList,
        DeleteItem,
        DeleteAttachment,
        UpdateItemField
    }

    public enum JobStatus
    {
        Pending,
        QueuedToRun,
        Executing,
        Done,
        Failed,
        Complete = Done,
        Completed = Done,
        JobFinished = Done,
        CompletedWithErrors = Failed,
        JobFailed = Failed
    }

    /// <summary>A queued synchronisation job.</summary>
    public class JobInfo
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public JobType JobType { get; set; }
        public JobStatus Status { get; set; } = JobStatus.Pending;
        public int ItemId { get; set; }

        /// <summary>A key of the job's subject other than an item id, e.g. an attachment id or "12_sf7".</summary>
        [Indexed]
        public string AlternativeId { get; set; }
        public string DisplayTitle { get; set; }
        public string SerializedData { get; set; }
        public string ErrorMessage { get; set; }
        public int Attempts { get; set; }
        public DateTime DateCreated { get; set; } = DateTime.Now;

        /// <summary>When the job last changed state.</summary>
        public DateTime Time { get; set; } = DateTime.Now;

        public bool IsFinished => Status == JobStatus.Done || Status == JobStatus.Failed;

        public bool IsFailed => Status == JobStatus.Failed;
    }

    public class CreateItemInfo
    {
        public bool? HideCreateButton { get; set; }
    }

    public class ListActionButton
    {
        public int ScriptId { get; set; }
        public string ButtonCaption { get; set; }
        public bool HasParameters { get; set; }
    }

    public enum AggregationType
    {
        None,
        Count,
        Sum,
        Average,
        Min,
        Max
    }

    /// <summary>
    /// A list (collection) as cached on the device. Id is the app's list key, "list12" for a list
    /// and "smartlist7" for a smart list; ServerListId is the number the server uses.
    /// </summary>
    public class ListEntity
    {
        [PrimaryKey]
        public string Id { get; set; }
        public int ServerListId { get; set; }
        public string Label { get; set; }
        public string Workspace { get; set; }
        public int? WorkspaceId { get; set; }
        public DateTime? LastUpdateDateTime { get; set; }
        public bool ShowAttachmentsOnCni { get; set; }
        public bool CanCreateItem { get; set; }
        public string SerializedColumns { get; set; }
        public string SerializedActionButtons { get; set; }
        public string SerializedCreateItemInfo { get; set; }

        /// <summary>The server's whole list definition (tabs and fields too), for offline use.</summary>
        public string SerializedDefinition { get; set; }

        public bool IsSmartList => Extensions.ListExtensions.IsSmartListId(Id);

        [Ignore]
        public List<ColumnDTO> Columns
        {
            get => string.IsNullOrEmpty(SerializedColumns) ? new List<ColumnDTO>() : JsonConvert.DeserializeObject<List<ColumnDTO>>(SerializedColumns);
            set => SerializedColumns = value == null ? null : JsonConvert.SerializeObject(value);
        }

        [Ignore]
        public List<ListActionButton> ActionButtons
        {
            get => string.IsNullOrEmpty(SerializedActionButtons) ? new List<ListActionButton>() : JsonConvert.DeserializeObject<List<ListActionButton>>(SerializedActionButtons);
            set => SerializedActionButtons = value == null ? null : JsonConvert.SerializeObject(value);
        }

        [Ignore]
        public CreateItemInfo CreateItemInfo
        {
            get => string.IsNullOrEmpty(SerializedCreateItemInfo) ? null : JsonConvert.DeserializeObject<CreateItemInfo>(SerializedCreateItemInfo);
            set => SerializedCreateItemInfo = value == null ? null : JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// The list as a picker value: its number as id and its label as text; grouped by
        /// workspace when the picker shows groups.
        /// </summary>
        public PickerValueModelCore ToPickerValueModel(bool withGroup) => new PickerValueModelCore
        {
            Id = Extensions.ListExtensions.GetListOrSmartListId(Id),
            Value = Label,
            GroupId = withGroup ? WorkspaceId ?? 0 : (int?)null
        };
    }

    /// <summary>A map pin image for a marker code, as the server defines it.</summary>
    public class CustomPinEntity
    {
        [PrimaryKey]
        public string MarkerCode { get; set; }
        public double AnchorX { get; set; }
        public double AnchorY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public byte[] Image { get; set; }

        /// <summary>A marker can be drawn only with a code, an image and a size.</summary>
        public bool IsValidMarker => !string.IsNullOrEmpty(MarkerCode) && Image != null && Image.Length > 0 && Width > 0 && Height > 0;

        [Ignore]
        public Stream DownloadedImageAsStream => Image == null ? null : new MemoryStream(Image, false);

        public static CustomPinEntity FromDto(CustomMapMarkerDTO dto, double width, double height) => new CustomPinEntity
        {
            MarkerCode = dto.Code,
            AnchorX = dto.AnchorX,
            AnchorY = dto.AnchorY,
            Image = dto.Image,
            Width = width,
            Height = height
        };
    }

    public class Comment
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int? ServerId { get; set; }
        public int ItemId { get; set; }
        public string Description { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreationDate { get; set; }
        public int? PersonIdToNotify { get; set; }
    }

    public class AuditEntity
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string SerializedQuestions { get; set; }
    }

    /// <summary>An item's state transitions (Id: its server id) as last read from the server, for offline use.</summary>
    public class StateTransitionsEntity
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string SerializedTransitions { get; set; }
    }
}
