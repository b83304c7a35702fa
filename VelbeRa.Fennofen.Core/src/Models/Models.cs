/*
 * Defines the client models the screens bind to, and maps server DTOs into them. The static
 * FromDto/FromDTO factories and the DtoModelExtensions methods each build a new model. They turn
 * missing lists into empty ones and absent ids into 0. Picker values become rows through
 * PickerValueModelCore, and items go through ToItem, which recurses into child items and property
 * DTOs. FilterModel carries a list's paging and criteria; its copy constructor and
 * HasMatchingCriteria let a caller keep a filter and later test whether the criteria changed. The
 * other types hold grid tiles, shortcuts, map markers, action buttons and server messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Dto;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Core.Models
{
    #region Pickers

    /// <summary>A row of a picker list.</summary>
    public interface IPickerValue : IForceTableModel
    {
        /// <summary>
        /// PickerValueModelCore gives 0 here when it has no Id, so rows without a server id share
        /// ValueId 0 and differ only by ExternalValueId.
        /// </summary>
        int ValueId { get; }
        string ExternalValueId { get; }
        string Value { get; }
        bool IsSelected { get; set; }
        bool IsExpanded { get; set; }
        Color SelectionIconColor { get; set; }
    }

    /// <summary>A row of the force table view (flat or grouped picker rows).</summary>
    public interface IForceTableModel
    {
        /// <summary>
        /// HeightRequest includes this gap, so a change to it must also be announced for
        /// HeightRequest.
        /// </summary>
        double BottomMargin { get; set; }
        double HeightRequest { get; }
        int LeftPadding { get; set; }
        Color BackgroundColor { get; set; }
    }

    /// <summary>
    /// A bindable picker row. Its setters go through NotifyingModel.SetProperty, whose result is
    /// used to chain dependent notifications.
    /// </summary>
    public class PickerValueModelCore : NotifyingModel, IPickerValue, IForceTableModel
    {
        private bool _isSelected;
        private bool _isExpanded;
        /// <summary>
        /// Rows start visible and clickable; only these setters turn that off.
        /// </summary>
        private bool _isVisible = true;
        private bool _isActionClickable = true;
        private Color _selectionIconColor;
        /// <summary>
        /// Rows start with a transparent background until a caller sets one.
        /// </summary>
        private Color _backgroundColor = Color.Transparent;
        private double _bottomMargin;
        private int _leftPadding;

        public int? Id { get; set; }
        public int? GroupId { get; set; }
        public int SequenceNr { get; set; }
        public string Value { get; set; }

        /// <summary>The text shown for the value (same as Value).</summary>
        public string Label
        {
            // Label and Value share one store, so setting either changes both, and neither raises
            // a change notification.
            get => Value;
            set => Value = value;
        }

        public string SelectedIcon { get; set; }
        public string DeselectedIcon { get; set; }
        public string ExternalId { get; set; }
        public string FieldCode { get; set; }
        public bool IsRoot { get; set; }

        /// <summary>
        /// Every value without a server id gets 0 here, so Equals tells such rows apart only by
        /// ExternalValueId.
        /// </summary>
        public int ValueId => Id ?? 0;
        public string ExternalValueId => ExternalId;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public bool IsActionClickable
        {
            get => _isActionClickable;
            set => SetProperty(ref _isActionClickable, value);
        }

        public Color SelectionIconColor
        {
            get => _selectionIconColor;
            set => SetProperty(ref _selectionIconColor, value);
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => SetProperty(ref _backgroundColor, value);
        }

        public double BottomMargin
        {
            get => _bottomMargin;
            set
            {
                // HeightRequest is computed from BottomMargin and has no setter of its own, so a
                // margin change must announce it again. Without this, a bound row keeps its old
                // height; for example, a margin of 8 gives 58.
                if (SetProperty(ref _bottomMargin, value))
                {
                    RaisePropertyChanged(nameof(HeightRequest));
                }
            }
        }

        public int LeftPadding
        {
            get => _leftPadding;
            set => SetProperty(ref _leftPadding, value);
        }

        /// <summary>A row is 50 high plus the gap below it.</summary>
        public double HeightRequest => 50d + BottomMargin;

        /// <summary>
        /// Copies only the ids, the order and the label. Selection, expansion, colours and layout
        /// keep their defaults, and FieldCode, IsRoot and the icons stay unset. The DTO's Label
        /// becomes Value, and so also Label and ToString.
        /// </summary>
        public static PickerValueModelCore FromDto(PickerValueModel dto) => new PickerValueModelCore
        {
            Id = dto.Id,
            GroupId = dto.GroupId,
            SequenceNr = dto.SequenceNr,
            Value = dto.Label,
            ExternalId = dto.ExternalId
        };

        /// <summary>Two rows are the same value when their ids (or external ids) match.</summary>
        public override bool Equals(object obj) =>
            obj is IPickerValue other && other.ValueId == ValueId && string.Equals(other.ExternalValueId, ExternalValueId);

        /// <summary>
        /// Combines the same two fields that Equals compares, so equal rows hash alike. Equals
        /// needs both ValueId and ExternalValueId (ordinal) to match; for example, two rows with a
        /// null Id and ExternalId "A" are equal.
        /// </summary>
        public override int GetHashCode() => ValueId.GetHashCode() ^ (ExternalValueId?.GetHashCode() ?? 0);

        /// <summary>
        /// Returns Value, which may be null.
        /// </summary>
        public override string ToString() => Value;
    }

    public class PickerGroupModelCore
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public int Sequence { get; set; }
    }

    /// <summary>A picker as the popups use it: plain values, item values, groups and the paging filter.</summary>
    public class PickerModelCore
    {
        public string PickerId { get; set; }
        /// <summary>
        /// Lists start empty, so a model built without FromDto can be enumerated without null
        /// checks.
        /// </summary>
        public List<PickerValueModelCore> Values { get; set; } = new List<PickerValueModelCore>();
        /// <summary>
        /// Filled instead of Values when the picker offers items; ContainsItems tests only this
        /// list.
        /// </summary>
        public List<Item> ItemValues { get; set; } = new List<Item>();
        public List<PickerGroupModelCore> Groups { get; set; } = new List<PickerGroupModelCore>();
        /// <summary>
        /// Holds the paging state and the criteria; FromDto never leaves it null.
        /// </summary>
        public FilterModel Filter { get; set; } = new FilterModel();
        public bool ShowAllValuesInOffline { get; set; }

        /// <summary>True when the picker offers items instead of plain values.</summary>
        public bool ContainsItems => ItemValues != null && ItemValues.Count > 0;

        /// <summary>
        /// A null DTO gives null; otherwise every list is non-null. Groups are sorted by SequenceNr
        /// with a stable sort, so ties keep the server's order. Filter is never null, because
        /// FilterModel.FromDto returns a new filter for a null DTO. Item values go through ToItem,
        /// so a null entry in the DTO list stays a null entry here.
        /// </summary>
        public static PickerModelCore FromDto(PickerModel dto)
        {
            if (dto == null)
            {
                return null;
            }

            return new PickerModelCore
            {
                PickerId = dto.PickerId,
                ShowAllValuesInOffline = dto.ShowAllValuesInOffline,
                Values = dto.Values?.Select(PickerValueModelCore.FromDto).ToList() ?? new List<PickerValueModelCore>(),
                Groups = dto.Groups?.Select(g => new PickerGroupModelCore { Id = g.Id, Label = g.Label, Sequence = g.SequenceNr }).OrderBy(g => g.Sequence).ToList()
                         ?? new List<PickerGroupModelCore>(),
                ItemValues = dto.ItemValues?.Select(i => i.ToItem()).ToList() ?? new List<Item>(),
                Filter = FilterModel.FromDto(dto.Filter)
            };
        }
    }

    /// <summary>The filter of a list or item picker: criteria plus the paging state.</summary>
    public class FilterModel
    {
        /// <summary>
        /// The default page length, used for a new filter and when the server sends a page size of
        /// zero or less.
        /// </summary>
        public const int PageSize = 20;

        public FilterModel()
        {
        }

        /// <summary>A deep copy, so editing the copy leaves the source as it was.</summary>
        public FilterModel(FilterModel source)
        {
            // A null source leaves page 1, a page size of 20 and empty criteria.
            if (source == null)
            {
                return;
            }

            CurrentPage = source.CurrentPage;
            ItemsPerPage = source.ItemsPerPage;
            TotalNumberOfItems = source.TotalNumberOfItems;
            HasFilteringCriteria = source.HasFilteringCriteria;
            // Each criterion is copied through CopyCriterion, so the copy shares no list or JSON
            // token with the source.
            Criteria = source.Criteria?.Select(CopyCriterion).ToList() ?? new List<ItemProperty>();
        }

        /// <summary>
        /// Pages count from 1. HasMorePages multiplies CurrentPage by ItemsPerPage: 45 items on
        /// page 2 of 20 gives 45 &gt; 40, so more pages exist, while page 3 gives 45 &gt; 60, so
        /// none. An unknown total counts as 0, which means no further page.
        /// </summary>
        public int CurrentPage { get; set; } = 1;
        public int ItemsPerPage { get; set; } = PageSize;
        public int? TotalNumberOfItems { get; set; }
        public bool HasFilteringCriteria { get; set; }
        public List<ItemProperty> Criteria { get; set; } = new List<ItemProperty>();

        /// <summary>True while more pages than the loaded ones exist.</summary>
        public bool HasMorePages => (TotalNumberOfItems ?? 0) > CurrentPage * ItemsPerPage;

        /// <summary>
        /// True when every criterion has the same value, value id and selections as the other
        /// filter's criterion with the same property id (and both have the same criteria).
        /// </summary>
        public bool HasMatchingCriteria(FilterModel other)
        {
            // A missing filter never matches, even when this filter has no criteria.
            if (other == null)
            {
                return false;
            }

            var mine = Criteria ?? new List<ItemProperty>();
            var theirs = other.Criteria ?? new List<ItemProperty>();
            // The check stands on equal counts plus each of this filter's criteria finding a
            // partner; the lookup runs only in this direction.
            if (mine.Count != theirs.Count)
            {
                return false;
            }

            return mine.All(c =>
            {
                // Partners are found by property id, ignoring case; for example, "SF1" matches
                // "sf1".
                var o = theirs.FirstOrDefault(t => string.Equals(t.PropertyId, c.PropertyId, StringComparison.OrdinalIgnoreCase));
                // Values are compared as text from ValueText, so null and "" count as equal, and
                // JSON values compare by their compact form. The selection lists are compared as
                // sets.
                return o != null
                       && string.Equals(ValueText(c.Value), ValueText(o.Value))
                       && c.ValueId == o.ValueId
                       && SameSet(c.SelectedValueIds, o.SelectedValueIds)
                       && SameSet(c.SelectedExternalIds, o.SelectedExternalIds);
            });
        }

        /// <summary>
        /// Normalises the server's paging: a page of 0 or less becomes 1, and a page size of 0 or
        /// less becomes 20. Null criteria entries are dropped, and each kept criterion gets its own
        /// non-null selection lists.
        /// </summary>
        public static FilterModel FromDto(FilterDTO dto)
        {
            if (dto == null)
            {
                return new FilterModel();
            }

            return new FilterModel
            {
                CurrentPage = dto.CurrentPage <= 0 ? 1 : dto.CurrentPage,
                ItemsPerPage = dto.ItemsPerPage <= 0 ? PageSize : dto.ItemsPerPage,
                TotalNumberOfItems = dto.TotalNumberOfItems,
                HasFilteringCriteria = dto.HasFilteringCriteria,
                Criteria = dto.Criterias?.Where(c => c != null).Select(c => new ItemProperty
                {
                    PropertyId = c.PropertyId,
                    Value = c.Value,
                    ValueId = c.ValueId,
                    SelectedValueIds = c.SelectedValueIds?.ToList() ?? new List<int>(),
                    SelectedExternalIds = c.SelectedExternalIds?.ToList() ?? new List<string>()
                }).ToList() ?? new List<ItemProperty>()
            };
        }

        private static ItemProperty CopyCriterion(ItemProperty c)
        {
            // The JSON round trip copies the plain fields of the criterion into a new object.
            var copy = JsonConvert.DeserializeObject<ItemProperty>(JsonConvert.SerializeObject(c));
            // Value is typed as object, so the round trip can return another type, such as a
            // JToken or a long. It is therefore set again from the source, and a JSON token is
            // deep-cloned so that edits to the copy's token leave the source's token as it was.
            copy.Value = c.Value is JToken token ? token.DeepClone() : c.Value;
            // The lists are copied again so the copy owns them; a null list stays null.
            copy.SelectedValueIds = c.SelectedValueIds?.ToList();
            copy.SelectedExternalIds = c.SelectedExternalIds?.ToList();
            return copy;
        }

        /// <summary>
        /// Gives the text used for comparison: a JToken as compact JSON, and anything whose
        /// ToString is null or empty as null. The number 5 and the string "5" both give "5".
        /// </summary>
        private static string ValueText(object value) =>
            value is JToken token ? token.ToString(Formatting.None) : string.IsNullOrEmpty(value?.ToString()) ? null : value.ToString();

        /// <summary>
        /// A set comparison that ignores order and duplicates, with null counting as empty: [1,2,2]
        /// matches [2,1], and null matches an empty list.
        /// </summary>
        private static bool SameSet<T>(IEnumerable<T> a, IEnumerable<T> b) =>
            new HashSet<T>(a ?? Enumerable.Empty<T>()).SetEquals(b ?? Enumerable.Empty<T>());
    }

    public class SortModel
    {
        public string ListId { get; set; }
        public string FieldId { get; set; }
        public bool Ascending { get; set; }
        public int Sequence { get; set; }
        public List<ColumnDTO> Columns { get; set; } = new List<ColumnDTO>();
    }

    /// <summary>The refined sorting of a list and the one the list was defined with.</summary>
    public class SortingModel
    {
        public List<SortModel> SortFields { get; set; } = new List<SortModel>();
        public List<SortModel> OriginalSortFields { get; set; } = new List<SortModel>();
    }

    #endregion

    #region Grid, bookmarks, shortcuts

    /// <summary>A tile of the welcome and cover page grids.</summary>
    public class GridItem
    {
        public int Id { get; set; }
        public GridTileType Type { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Built from Title, so tiles with equal titles share this id, and a null title leaves only
        /// the prefix.
        /// </summary>
        public virtual string AutomationId => "AutomationId_Tile_" + Title;
    }

    public class Bookmark : GridItem
    {
        public Bookmark()
        {
            // A bookmark always reports the bookmark tile type; otherwise the base Type would stay
            // at the enum's zero value.
            Type = GridTileType.BookmarkGridTile;
        }

        public ResourceType ResourceType { get; set; }
        public int ResourceId { get; set; }
        public int? WorkspaceId { get; set; }
        public string WorkspaceScreenLabel { get; set; }
    }

    public class WorkspaceModel
    {
        public int ServerId { get; set; }
        public string Label { get; set; }
        public string Code { get; set; }
        public bool IsCoverPageVisible { get; set; }
    }

    #endregion

    #region Action buttons

    /// <summary>
    /// The server's colour number maps by position, from 0 for CTA1 to 7 for Destroy;
    /// ActionButton.FromDTO turns any other number into CTA1.
    /// </summary>
    public enum ActionButtonColor
    {
        CTA1,
        CTA2,
        Admin,
        Minion,
        Overview,
        Approve,
        Cancel,
        Destroy
    }

    public class ActionButton
    {
        public int Id { get; set; }
        public string ButtonCaption { get; set; }
        public int ListScriptId { get; set; }
        public int ScriptId { get; set; }
        public ActionButtonColor Color { get; set; }
        public bool IsButtonHidden { get; set; }
        public bool HasParameters { get; set; }
        /// <summary>
        /// FromDTO leaves this false.
        /// </summary>
        public bool ShowParameters { get; set; }

        /// <summary>The server's button; an unknown colour number falls back to the first colour.</summary>
        public static ActionButton FromDTO(ActionButtonDTO dto) => dto == null
            ? null
            : new ActionButton
            {
                Id = dto.Id,
                ButtonCaption = dto.ButtonCaption,
                ListScriptId = dto.ListScriptId,
                ScriptId = dto.ScriptId,
                HasParameters = dto.HasParameters,
                IsButtonHidden = dto.IsButtonHidden,
                Color = Enum.IsDefined(typeof(ActionButtonColor), dto.Color) ? (ActionButtonColor)dto.Color : ActionButtonColor.CTA1
            };
    }

    public class ActionButtonWithParameters
    {
        public ActionButton ActionButton { get; set; }
        public List<ScriptParameter> ScriptParameters { get; set; }
    }

    /// <summary>A field of an item that holds action buttons.</summary>
    public class ActionButtonField
    {
        public int FieldId { get; set; }
        public string Title { get; set; }
        public bool IsFieldHidden { get; set; }
        /// <summary>
        /// Starts empty, so a field without buttons still has a list.
        /// </summary>
        public List<ActionButton> ActionButtons { get; set; } = new List<ActionButton>();

        /// <summary>
        /// A null DTO gives null. Null button entries map to null and are dropped, so ActionButtons
        /// holds only real buttons and is never null.
        /// </summary>
        public static ActionButtonField FromDTO(ActionButtonFieldDTO dto) => dto == null
            ? null
            : new ActionButtonField
            {
                FieldId = dto.FieldId,
                Title = dto.Title,
                IsFieldHidden = dto.IsFieldHidden,
                ActionButtons = dto.ActionButtons?.Select(ActionButton.FromDTO).Where(b => b != null).ToList() ?? new List<ActionButton>()
            };
    }

    #endregion

    #region Map

    public class Marker
    {
        public string Id { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public MarkerType MarkerType { get; set; }
        public string MarkerCode { get; set; }
        public string Color { get; set; }
        public int ClusterSize { get; set; }
        public List<Marker> ListOverlappingMarkers { get; set; } = new List<Marker>();

        /// <summary>A marker that stands for others at the same spot (shown as a cluster of them).</summary>
        public bool IsOverlappingMarker { get; set; }

        /// <summary>
        /// Copies the position, type, code, colour and cluster size; the overlap list stays empty
        /// and IsOverlappingMarker stays false.
        /// </summary>
        public static Marker FromDto(MarkerDTO dto) => new Marker
        {
            Id = dto.Id,
            Latitude = dto.Latitude,
            Longitude = dto.Longitude,
            MarkerType = dto.MarkerType,
            MarkerCode = dto.MarkerCode,
            Color = dto.Color,
            ClusterSize = dto.ClusterSize
        };
    }

    public class VisibleRegionProperty
    {
        public double LeftCorner { get; set; }
        public double RightCorner { get; set; }
        public double TopCorner { get; set; }
        public double BottomCorner { get; set; }
    }

    #endregion

    #region Feedback, audits, misc

    public enum FeedbackMessageType
    {
        error,
        warning,
        NavigateToListPage,
        OpenFile,
        UpdateItem
    }

    /// <summary>A message the server pushes about a list or item.</summary>
    public class FeedbackMessage
    {
        public FeedbackMessageType Type { get; set; }
        public string Message { get; set; }
        public int ListId { get; set; }
        public string SenderListId { get; set; }
        public int ItemId { get; set; }
        public string FilePath { get; set; }
    }

    public class QuestionChildrenData
    {
        public int ListId { get; set; }
        public string ListName { get; set; }
        public bool CanCreate { get; set; }
    }

    public class QuestionChildList
    {
        public int ListId { get; set; }
        public string Title { get; set; }
        public bool CanCreate { get; set; }
        public List<QuestionChildItem> Items { get; set; } = new List<QuestionChildItem>();
    }

    public class QuestionChildItem
    {
        public int ServerId { get; set; }
        public int ItemServerId { get; set; }
        public string Title { get; set; }
        public List<IProperty> Properties { get; set; } = new List<IProperty>();
    }

    #endregion

    /// <summary>Maps server DTOs to the models above.</summary>
    public static class DtoModelExtensions
    {
        /// <summary>
        /// A null DTO gives null, and a missing item id becomes 0. SelectedValueIds stays null when
        /// the DTO has none, while SelectedExternalIds becomes an empty list. Both lists are
        /// copies, so later edits do not reach the DTO. Value passes through untouched, in whatever
        /// JSON shape it arrived.
        /// </summary>
        public static ItemProperty ToItemProperty(this ItemPropertyDTO dto) => dto == null
            ? null
            : new ItemProperty
            {
                PropertyId = dto.PropertyId,
                ItemId = dto.ItemId ?? 0,
                ScreenLabel = dto.ScreenLabel,
                Description = dto.Description,
                Code = dto.Code,
                ItemFieldType = dto.Type,
                Value = dto.Value,
                ValueId = dto.ValueId,
                IsReadOnly = dto.IsReadOnly,
                IsRequired = dto.IsRequired,
                IsHidden = dto.IsHidden,
                IsExternal = dto.IsExternal,
                PickerId = dto.PickerId,
                SetDefaultValueByClient = dto.SetDefaultValueByClient,
                SelectedValueIds = dto.SelectedValueIds?.ToList(),
                SelectedExternalIds = dto.SelectedExternalIds?.ToList() ?? new List<string>(),
                LocationValue = dto.LocationValue,
                ToggleButtonOptions = dto.ToggleButtonOptions
            };

        /// <summary>
        /// The reverse mapping. Unlike ToItemProperty, it always sends both selection lists, empty
        /// when unset, and it does not carry ToggleButtonOptions back.
        /// </summary>
        public static ItemPropertyDTO ToDto(this ItemProperty property) => new ItemPropertyDTO
        {
            PropertyId = property.PropertyId,
            ItemId = property.ItemId,
            ScreenLabel = property.ScreenLabel,
            Description = property.Description,
            Code = property.Code,
            Type = property.ItemFieldType,
            Value = property.Value,
            ValueId = property.ValueId,
            IsReadOnly = property.IsReadOnly,
            IsRequired = property.IsRequired,
            IsHidden = property.IsHidden,
            IsExternal = property.IsExternal,
            PickerId = property.PickerId,
            SetDefaultValueByClient = property.SetDefaultValueByClient,
            SelectedValueIds = property.SelectedValueIds?.ToList() ?? new List<int>(),
            SelectedExternalIds = property.SelectedExternalIds?.ToList() ?? new List<string>(),
            LocationValue = property.LocationValue
        };

        /// <summary>
        /// A null DTO gives null; the server Id becomes ServerId.
        /// </summary>
        public static WorkspaceModel ToWorkspaceModel(this WorkspaceDTO workspace) => workspace == null
            ? null
            : new WorkspaceModel { ServerId = workspace.Id, Label = workspace.Label, Code = workspace.Code, IsCoverPageVisible = workspace.IsCoverPageVisible };

        /// <summary>A server item as a local item: the server id goes to ServerId, the local Id stays 0.</summary>
        public static Item ToItem(this ItemDTO dto)
        {
            if (dto == null)
            {
                return null;
            }

            // Child items map recursively through this same method, and property DTOs through
            // ToItemProperty; a missing ListId becomes 0. Audit is converted by serialising the
            // DTO to a JObject and reading that as an AuditModel, so fields carry over by matching
            // JSON names. The item is marked Synchronized because it mirrors what the server sent.
            return new Item
            {
                ServerId = dto.Id,
                ListId = dto.ListId ?? 0,
                ListName = dto.ListName,
                WorkspaceName = dto.WorkspaceName,
                Title = dto.Title,
                ParentServerId = dto.ParentId,
                IsReadOnly = dto.IsReadOnly,
                IsFullyLoaded = dto.IsFullyLoaded,
                CanDelete = dto.CanDelete,
                HasChildren = dto.HasChildren,
                Properties = dto.Properties?.Select(p => p.ToItemProperty()).ToList() ?? new List<ItemProperty>(),
                ChildItems = dto.ChildItems?.Select(c => c.ToItem()).ToList() ?? new List<Item>(),
                ActionButtonFields = dto.ActionButtonFields ?? new List<ActionButtonFieldDTO>(),
                Audit = dto.Audit == null ? null : JObject.FromObject(dto.Audit).ToObject<AuditModel>(),
                SyncStatus = SyncStatus.Synchronized
            };
        }
    }
}

namespace VelbeRa.Fennofen.Core.Models.FlowControl
{
    public enum ActionButtonType
    {
        Primary,
        Secondary,
        Cancel,
        Disabled,
        Create,
        CreateItem,
        Dismissive,
        Danger,
        Gray,
        Positive
    }

    /// <summary>A button of a popup footer.</summary>
    public class FlowControlActionButton : Models.NotifyingModel
    {
        private bool _isAnimating;
        private ActionButtonType _actionButtonType;
        private string _screenLabel;

        public string ScreenLabel
        {
            get => _screenLabel;
            set => SetProperty(ref _screenLabel, value);
        }

        public ActionButtonType ActionButtonType
        {
            get => _actionButtonType;
            set => SetProperty(ref _actionButtonType, value);
        }

        public bool IsAnimating
        {
            get => _isAnimating;
            set => SetProperty(ref _isAnimating, value);
        }

        public System.Windows.Input.ICommand Command { get; set; }
        /// <summary>
        /// Built from ScreenLabel, and not announced again when the label changes.
        /// </summary>
        public string AutomationId => "AutomationId_FlowControlButton_" + ScreenLabel;
    }
}

namespace VelbeRa.Fennofen.Core.Models.GridModels
{
    using System.Collections.Generic;
    using VelbeRa.Fennofen.Core.Models.GridModels.TileModels;

    /// <summary>
    /// Base of the grid models; Tiles defaults to an empty list.
    /// </summary>
    public class BaseGridModel
    {
        public int GridId { get; set; }
        public GridType GridType { get; set; }
        /// <summary>
        /// TilesFromDto fills this, keeping the server's order; a null DTO or tile list gives an
        /// empty list. For a bookmark tile, GridItemId is the bookmark's id; for any other tile it
        /// repeats TileId. For example, tile 7 that bookmarks 30 gets GridItemId 30.
        /// </summary>
        public IEnumerable<BaseGridTileModel> Tiles { get; set; } = new List<BaseGridTileModel>();

        /// <summary>The grid's tiles in server order; bookmark tiles point at their bookmark.</summary>
        protected static List<BaseGridTileModel> TilesFromDto(GridDTO dto) =>
            dto?.Tiles?.Select(t => new BaseGridTileModel
            {
                TileId = t.TileId,
                Type = t.Type,
                GridItemId = t is BookmarkGridTileDTO b ? b.BookmarkId : t.TileId
            }).ToList() ?? new List<BaseGridTileModel>();
    }

    public class WelcomePageGrid : BaseGridModel
    {
        /// <summary>
        /// Accepts a null DTO, which gives id 0, the GridType's zero value and no tiles.
        /// </summary>
        public static WelcomePageGrid FromDto(GridDTO dto) =>
            new WelcomePageGrid { GridId = dto?.GridId ?? 0, GridType = dto?.GridType ?? default, Tiles = TilesFromDto(dto) };
    }

    public class DashboardCoverPageGrid : BaseGridModel
    {
        public int PersonId { get; set; }

        /// <summary>
        /// The same mapping as the welcome grid, plus the person id, which is 0 when absent.
        /// </summary>
        public static DashboardCoverPageGrid FromDto(DashboardCoverPageGridDTO dto) =>
            new DashboardCoverPageGrid { GridId = dto?.GridId ?? 0, GridType = dto?.GridType ?? default, PersonId = dto?.PersonId ?? 0, Tiles = TilesFromDto(dto) };
    }

    public class WorkspaceCoverPageGrid : BaseGridModel
    {
        public int WorkspaceId { get; set; }
    }
}

namespace VelbeRa.Fennofen.Core.Models.GridModels.TileModels
{
    public class BaseGridTileModel
    {
        public int TileId { get; set; }
        public int GridItemId { get; set; }
        public GridTileType Type { get; set; }
    }
}

namespace VelbeRa.Fennofen.Core.Models.Notification
{
    public class NotificationModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime RaisedNotification { get; set; }
        public string NotificationType { get; set; }
        public int ItemId { get; set; }
        public bool IsRead { get; set; }
    }
}

namespace VelbeRa.Fennofen.Core.Models.StateTransitions
{
    using VelbeRa.Fennofen.Core.Models.FlowControl;

    /// <summary>A status change the item can go through.</summary>
    public class StateTransition
    {
        public int? ToItemStatusId { get; set; }
        public string ToItemStatusScreenLabel { get; set; }
        public string ScreenLabel { get; set; }
        /// <summary>
        /// Transitions show as primary buttons unless a caller sets another type.
        /// </summary>
        public ActionButtonType ActionButtonType { get; set; } = ActionButtonType.Primary;
        public ScriptParametersModel ScriptParameterResponse { get; set; }
    }

    /// <summary>The parameters a status change (or script) asks for, as fields.</summary>
    public class ScriptParametersModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public List<Models.IProperty> Parameters { get; set; } = new List<Models.IProperty>();
    }
}

namespace VelbeRa.Fennofen.Core.Models.Synchronization
{
    using System.Collections.Generic;

    public class AttachmentScriptParameterData
    {
        public string Code { get; set; }
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();
    }

    public class UploadAttachmentData
    {
        public int AttachmentId { get; set; }
        public int ItemId { get; set; }
        public string Description { get; set; }
    }
}

namespace VelbeRa.Fennofen
{
    using VelbeRa.Fennofen.Dto;

    /// <summary>
    /// A shortcut tile (the app names it as a Core.Models type, but Core.Models.Shortcut is the
    /// namespace of the shortcut kinds, so the class lives in the app's root namespace); Data holds what it opens (OpenItemShortcut, ActionButtonShortcut, ...).</summary>
    public class Shortcut : Core.Models.GridItem
    {
        /// <summary>
        /// Shortcut tiles always report the shortcut tile type.
        /// </summary>
        public Shortcut()
        {
            Type = GridTileType.ShortcutGridTile;
        }

        public object Data { get; set; }
    }
}

namespace VelbeRa.Fennofen.Core.Models.Shortcut
{
    using VelbeRa.Fennofen.Dto;

    public class OpenItemShortcut
    {
        public int ItemId { get; set; }
        public int ListId { get; set; }
        public ItemType ItemType { get; set; }
    }

    public class OpenWorkspaceShortcut
    {
        public int WorkspaceId { get; set; }
        public bool OpenTutorialPage { get; set; }
    }

    public class OpenListShortcut
    {
        public int ListId { get; set; }
        public ItemType ItemType { get; set; }
    }

    public class OpenCollectionShortcut
    {
        public int SelectionId { get; set; }
        public int WorkspaceId { get; set; }
    }

    public class CreateItemShortcut
    {
        public int ListId { get; set; }
    }

    public class CreateChildShortcut
    {
        public int ParentId { get; set; }
        public int ListId { get; set; }
    }

    public class ActionButtonShortcut
    {
        public int ListScriptId { get; set; }
        public int ScriptId { get; set; }
        public int ItemId { get; set; }
        public int ListId { get; set; }
        public int SelectionId { get; set; }
        public bool HasParameters { get; set; }
    }

    public class DownloadAttachmentShortcut
    {
        public int AttachmentId { get; set; }
    }

    public class ExternalShortcutLink
    {
        public string Url { get; set; }
    }
}
