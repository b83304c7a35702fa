/*
 * Device-side models for list items, their fields, attachments and small value types. Item and
 * ItemProperty are SQLite rows: members marked Ignore are not table columns, and are carried as
 * JSON text instead. SerializeProperties runs before a row is stored and DeserializeProperties
 * after it is read. Each of them runs the per-field SerializeObjects or DeserializeObjects.
 * Attachment derives from NotifyingModel so bound screens see its changes, and gets its type from
 * the file extension through AttachmentTypes unless a subclass fixes it. The rest are enums and
 * plain data holders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Models
{
    /// <summary>
    /// Synchronized is the zero value, so an Item built without setting SyncStatus counts as
    /// synchronized.
    /// </summary>
    public enum SyncStatus
    {
        Synchronized,
        NotSynced
    }

    /// <summary>
    /// An item (record) of a list as stored on the device: Id is the local id, ServerId the id
    /// the server gave it (none while it was created offline).
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Local key that SQLite assigns on insert; ServerId is separate and stays 0 for an item
        /// made offline, which is what IsNew tests.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ServerId { get; set; }
        public int ListId { get; set; }
        public string ListName { get; set; }
        public string WorkspaceName { get; set; }
        public string Title { get; set; }
        public int? ParentServerId { get; set; }
        public int? ParentId { get; set; }
        public bool IsReadOnly { get; set; }
        public bool CanDelete { get; set; }
        public bool HasChildren { get; set; }
        public bool IsFullyLoaded { get; set; }
        public DateTime? LastModified { get; set; }
        public SyncStatus SyncStatus { get; set; }
        /// <summary>
        /// JSON text of Properties, the only column that holds the fields; SerializeProperties
        /// writes it and DeserializeProperties reads it back.
        /// </summary>
        public string SerializedProperties { get; set; }

        /// <summary>
        /// Ignore keeps this and the following members out of the table; of them only Properties
        /// has a text column, SerializedProperties.
        /// </summary>
        [Ignore]
        public List<ItemProperty> Properties { get; set; } = new List<ItemProperty>();

        [Ignore]
        public List<Item> ChildItems { get; set; } = new List<Item>();

        [Ignore]
        public AuditModel Audit { get; set; }

        [Ignore]
        public List<ActionButtonFieldDTO> ActionButtonFields { get; set; } = new List<ActionButtonFieldDTO>();

        /// <summary>Set on an item the create-item job has just made.</summary>
        [Ignore]
        public bool IsNewItemCreated { get; set; }

        /// <summary>An item the server does not know yet.</summary>
        public bool IsNew => ServerId <= 0;

        /// <summary>
        /// Case-insensitive match on PropertyId, so "Status" finds a field stored as "STATUS"; the
        /// first match wins, and null comes back when Properties is null or nothing matches.
        /// </summary>
        public ItemProperty GetProperty(string propertyId) =>
            Properties?.FirstOrDefault(p => string.Equals(p.PropertyId, propertyId, StringComparison.OrdinalIgnoreCase));

        /// <summary>Writes Properties into SerializedProperties for storage.</summary>
        public void SerializeProperties()
        {
            // Each field first fills its own text columns; those columns are JsonIgnore'd, so the
            // JSON below carries Value, SelectedValueIds, LocationValue and ToggleButtonOptions
            // directly.
            Properties?.ForEach(p => p.SerializeObjects());
            // A null Properties is stored as an empty JSON array rather than as null.
            SerializedProperties = JsonConvert.SerializeObject(Properties ?? new List<ItemProperty>());
        }

        /// <summary>Turns the stored text of every field (and of the child items' fields) back into objects.</summary>
        public void DeserializeNestedObjects()
        {
            // Works on the Properties already in memory, not on SerializedProperties, and recurses
            // into each child item, so a whole tree is restored in one call.
            Properties?.ForEach(p => p.DeserializeObjects());
            ChildItems?.ForEach(c => c.DeserializeNestedObjects());
        }

        /// <summary>Reads Properties back from SerializedProperties.</summary>
        public void DeserializeProperties()
        {
            // Null or empty text gives an empty list, and stored JSON null does too through the ??
            // fallback, so Properties is never null afterwards.
            Properties = string.IsNullOrEmpty(SerializedProperties)
                ? new List<ItemProperty>()
                : JsonConvert.DeserializeObject<List<ItemProperty>>(SerializedProperties) ?? new List<ItemProperty>();
            // The JSON read leaves the JsonIgnore'd Serialized* columns null, so here Value,
            // SelectedExternalIds and LocationValue stay as read and only a null SelectedValueIds
            // becomes an empty list.
            Properties.ForEach(p => p.DeserializeObjects());
        }
    }

    /// <summary>
    /// The stored and transported form of a field. The list members are kept in serialized
    /// columns too, so the row can live in SQLite (SerializeObjects / DeserializeObjects).
    /// </summary>
    public class ItemProperty
    {
        /// <summary>
        /// Row key of the field in its own table; JsonIgnore keeps this device-local key out of the
        /// field's JSON.
        /// </summary>
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int LocalId { get; set; }
        public int ItemId { get; set; }
        public string PropertyId { get; set; }
        public string ScreenLabel { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public ItemFieldTypeDTO ItemFieldType { get; set; }
        public int? ValueId { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsRequired { get; set; }
        public bool IsHidden { get; set; }
        public bool IsExternal { get; set; }
        public bool SetDefaultValueByClient { get; set; }
        public string PickerId { get; set; }

        /// <summary>
        /// After DeserializeObjects this is a plain string, number or bool, or a JToken for JSON
        /// arrays and objects.
        /// </summary>
        [Ignore]
        public object Value { get; set; }

        [Ignore]
        public List<int> SelectedValueIds { get; set; }

        [Ignore]
        public List<string> SelectedExternalIds { get; set; }

        [Ignore]
        public LocationValue LocationValue { get; set; }

        [Ignore]
        public List<ToggleButtonOption> ToggleButtonOptions { get; set; }

        /// <summary>
        /// The Serialized* columns are the table form of the Ignore'd members above and are left
        /// out of JSON.
        /// </summary>
        [JsonIgnore]
        public string SerializedValue { get; set; }

        [JsonIgnore]
        public string SerializedSelectedValueIds { get; set; }

        [JsonIgnore]
        public string SerializedSelectedExternalIds { get; set; }

        [JsonIgnore]
        public string SerializedLocationValue { get; set; }

        /// <summary>Writes the object members into their text columns.</summary>
        public void SerializeObjects()
        {
            // Null members give null columns rather than the text "null", and DeserializeObjects
            // reads a null column as leave-unchanged.
            SerializedValue = Value == null ? null : JsonConvert.SerializeObject(Value);
            SerializedSelectedValueIds = SelectedValueIds == null ? null : JsonConvert.SerializeObject(SelectedValueIds);
            SerializedSelectedExternalIds = SelectedExternalIds == null ? null : JsonConvert.SerializeObject(SelectedExternalIds);
            // Only Latitude and Longitude are written, as a small object that LocationValue is
            // read back from.
            SerializedLocationValue = LocationValue == null ? null : JsonConvert.SerializeObject(new { LocationValue.Latitude, LocationValue.Longitude });
        }

        /// <summary>
        /// Fills the object members from their text columns. A JSON array or object comes back as
        /// a JToken and a JSON string as text; columns that are empty leave the member as it is.
        /// </summary>
        public void DeserializeObjects()
        {
            if (SerializedValue != null)
            {
                // Examples: "\"abc\"" gives the string abc, "42" gives a long 42 because Json.NET
                // reads integers as Int64, and "[1,2]" stays a JArray.
                var token = JToken.Parse(SerializedValue);
                Value = token is JValue jValue ? jValue.Value : token;
            }

            // These three columns are skipped when empty as well as null, so an empty string keeps
            // the current member.
            if (!string.IsNullOrEmpty(SerializedSelectedValueIds))
            {
                SelectedValueIds = JsonConvert.DeserializeObject<List<int>>(SerializedSelectedValueIds);
            }

            if (!string.IsNullOrEmpty(SerializedSelectedExternalIds))
            {
                SelectedExternalIds = JsonConvert.DeserializeObject<List<string>>(SerializedSelectedExternalIds);
            }

            if (!string.IsNullOrEmpty(SerializedLocationValue))
            {
                LocationValue = JsonConvert.DeserializeObject<LocationValue>(SerializedLocationValue);
            }

            // Whatever the columns held, SelectedValueIds is never null after this call; the other
            // members can still be null.
            SelectedValueIds = SelectedValueIds ?? new List<int>();
        }
    }

    /// <summary>Base of the models the screens bind to directly.</summary>
    public abstract class NotifyingModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns false and raises no event when the new value equals the current one by the
        /// type's default equality; callers use the result to raise dependent properties.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public enum AttachmentType
    {
        Image,
        Video,
        File,
        LoadingPlaceholder
    }

    /// <summary>A file attached to an item: Id is local, ServerId the server's.</summary>
    public class Attachment : NotifyingModel
    {
        private bool _isBusy;
        private bool _isDeleting;
        private bool _canDelete;
        private bool _canAnnotate;
        private string _thumbnailPath;
        private string _description;

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int? ServerId { get; set; }
        public int ItemId { get; set; }
        public string CustomFieldId { get; set; }
        public string LocalFilePath { get; set; }
        public string FullSizeImagePath { get; set; }
        public string FileName { get; set; }
        public string MimeType { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Stored column that still raises change events when set.
        /// </summary>
        public string ThumbnailPath
        {
            get => _thumbnailPath;
            set => SetProperty(ref _thumbnailPath, value);
        }

        public string Description
        {
            get => _description;
            set
            {
                // DisplayText is built from Description, so its change is raised only when
                // Description actually changed.
                if (SetProperty(ref _description, value))
                {
                    RaisePropertyChanged(nameof(DisplayText));
                }
            }
        }

        /// <summary>The extension with its dot, taken from the file name, or the local path.</summary>
        public string Extension => System.IO.Path.GetExtension(FileName ?? LocalFilePath ?? string.Empty);

        /// <summary>The description, or the file name when there is none.</summary>
        public string DisplayText => string.IsNullOrWhiteSpace(Description) ? FileName : Description;

        /// <summary>
        /// IsBusy, IsDeleting, CanDelete and CanAnnotate are screen state only; Ignore keeps them
        /// out of the table.
        /// </summary>
        [Ignore]
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        [Ignore]
        public bool IsDeleting
        {
            get => _isDeleting;
            set => SetProperty(ref _isDeleting, value);
        }

        [Ignore]
        public bool CanDelete
        {
            get => _canDelete;
            set => SetProperty(ref _canDelete, value);
        }

        [Ignore]
        public bool CanAnnotate
        {
            get => _canAnnotate;
            set => SetProperty(ref _canAnnotate, value);
        }

        /// <summary>
        /// Worked out again on every read: "photo.JPG" gives ".JPG", which the case-insensitive
        /// image set maps to Image; subclasses may override with a fixed type.
        /// </summary>
        public virtual AttachmentType AttachmentType => AttachmentTypes.FromExtension(Extension);
    }

    public class ImageAttachment : Attachment
    {
        /// <summary>
        /// Always Image, whatever extension the file name has.
        /// </summary>
        public override AttachmentType AttachmentType => AttachmentType.Image;
    }

    public class FileAttachment : Attachment
    {
    }

    public class CommentAttachment : Attachment
    {
    }

    /// <summary>Stands in the attachment list while the real entries load.</summary>
    public class AttachmentLoadingPlaceholder : Attachment
    {
        /// <summary>
        /// Fixed type, so a placeholder with no file name is not reported as File.
        /// </summary>
        public override AttachmentType AttachmentType => AttachmentType.LoadingPlaceholder;
    }

    public static class AttachmentTypes
    {
        private static readonly HashSet<string> Images = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".heic", ".webp" };
        private static readonly HashSet<string> Videos = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".mp4", ".mov", ".avi", ".3gp", ".mkv", ".wmv" };

        /// <summary>
        /// Null or unknown extensions fall through to File, and so does the empty string from a
        /// name without an extension; the image set is checked before the video set.
        /// </summary>
        public static AttachmentType FromExtension(string extension) =>
            extension != null && Images.Contains(extension) ? AttachmentType.Image
            : extension != null && Videos.Contains(extension) ? AttachmentType.Video
            : AttachmentType.File;
    }

    /// <summary>A photo or file picked on the device.</summary>
    public class MediaFile
    {
        public MediaFile()
        {
        }

        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; set; }
    }

    /// <summary>A device position.</summary>
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public double? Speed { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class SignatureModel
    {
        public string Label { get; set; }
        public string WhoSigned { get; set; }

        /// <summary>The signature image, base64 encoded.</summary>
        public string EncodedData { get; set; }
        public string Location { get; set; }
        public DateTime? Timestamp { get; set; }
    }

    public class Tag
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
    }

    public class ScriptParameter
    {
        public string ParameterId { get; set; }
        public string Code { get; set; }
        public object Value { get; set; }
        public int? ValueId { get; set; }
        public List<int> SelectedValueIds { get; set; }
        public ItemFieldTypeDTO Type { get; set; }
    }

    /// <summary>Marks models that carry UI-test automation ids.</summary>
    public interface IAutomationItem
    {
    }

    public enum PanelPosition
    {
        FirstPanelPosition,
        SecondPanelPosition,
        ThirdPanelPosition
    }

    public enum ListPanelPosition
    {
        DataPanel,
        MapPanel
    }

    public enum SortOrder
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>What a filter popup asks for; its callers name the one "set the filter" command three ways.</summary>
    public enum FilterCommandType
    {
        None,
        SetFilter,
        /// <summary>
        /// Apply and ApplyFilter have the same value, 1, as SetFilter, so they compare equal and a
        /// switch can carry only one of the three as a case label.
        /// </summary>
        Apply = SetFilter,
        ApplyFilter = SetFilter
    }
}
