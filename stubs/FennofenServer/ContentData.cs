// Part of the Fennofen server stand-in: the installation's content (lists, items, pickers, tiles, scripts) from
// data.json, kept in memory with what the app creates and changes, and the filtering, search and sorting over it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Dto;

namespace FennofenServer
{
    public class ContentData
    {
        public const string TitleField = "sf2";
        public const string StatusField = "sf7";

        public List<ServerList> Lists { get; set; } = new List<ServerList>();
        public List<ItemDTO> Items { get; set; } = new List<ItemDTO>();
        public List<PickerModel> Pickers { get; set; } = new List<PickerModel>();
        public List<ServerBookmark> Bookmarks { get; set; } = new List<ServerBookmark>();
        public List<ServerShortcut> Shortcuts { get; set; } = new List<ServerShortcut>();
        public List<ServerGrid> Grids { get; set; } = new List<ServerGrid>();
        public List<CustomMapMarkerDTO> CustomMarkers { get; set; } = new List<CustomMapMarkerDTO>();

        /// <summary>Attachment contents by attachment id (base64 in data.json).</summary>
        public Dictionary<int, byte[]> Files { get; set; } = new Dictionary<int, byte[]>();

        /// <summary>Filter and sorting the user set per list.</summary>
        public Dictionary<int, FilterDTO> Filters { get; } = new Dictionary<int, FilterDTO>();
        public Dictionary<int, List<SortField>> Sortings { get; } = new Dictionary<int, List<SortField>>();

        /// <summary>Smart lists made for global searches: id and search text.</summary>
        public Dictionary<int, string> SearchLists { get; } = new Dictionary<int, string>();

        public object Lock { get; } = new object();
        private int _nextId = 1000;

        public static ContentData Load(string path)
        {
            var content = JsonConvert.DeserializeObject<ContentData>(File.ReadAllText(path));
            content.Items.ForEach(content.Complete);
            return content;
        }

        public int NextId() => ++_nextId;

        public ServerList List(int id) => Lists.FirstOrDefault(l => l.Id == id);
        public ItemDTO Item(int id) => Items.FirstOrDefault(i => i.Id == id);
        public PickerModel Picker(string id) => Pickers.FirstOrDefault(p => string.Equals(p.PickerId, id, StringComparison.OrdinalIgnoreCase));

        /// <summary>Gives the item every field of its list (label, type, picker) and its title.</summary>
        public void Complete(ItemDTO item)
        {
            var list = List(item.ListId ?? 0);
            if (list == null)
            {
                return;
            }

            item.ListName = list.Label;
            item.WorkspaceName = list.WorkspaceName;
            item.CanDelete = true;
            item.IsFullyLoaded = true;
            item.TemplateListId = list.Id;
            item.Properties = list.Fields.Select(f =>
            {
                var value = item.Properties?.FirstOrDefault(p => p.PropertyId == f.PropertyId);
                var field = JsonConvert.DeserializeObject<ItemPropertyDTO>(JsonConvert.SerializeObject(f));
                field.ItemId = item.Id;
                // A child-items field holds the id of its child list.
                field.Value = value?.Value ?? (f.Type == ItemFieldTypeDTO.ChildItems ? Lists.FirstOrDefault(l => l.ParentListId == list.Id)?.Id.ToString() : null);
                field.ValueId = value?.ValueId;
                field.SelectedValueIds = value?.SelectedValueIds?.Count > 0 ? value.SelectedValueIds : null;
                field.LocationValue = value?.LocationValue;
                // A selection's value is its picker label, as Update stores it.
                field.Value = field.Value ?? (field.ValueId.HasValue || field.SelectedValueIds?.Count > 0 ? Text(field) : null);
                return field;
            }).ToList();
            item.Title = Text(item.Properties.FirstOrDefault(p => p.PropertyId == TitleField));
            item.ActionButtonFields = list.ActionButtons.Count == 0
                ? new List<ActionButtonFieldDTO>()
                : new List<ActionButtonFieldDTO> { new ActionButtonFieldDTO { FieldId = 90, Title = "Actions", ActionButtons = list.ActionButtons } };
            item.HasChildren = Items.Any(i => i.ParentId == item.Id);
            CountChildren(item);
        }

        /// <summary>A child-items field counts the items of its child list under the item.</summary>
        public void CountChildren(ItemDTO item) =>
            item.Properties.Where(p => p.Type == ItemFieldTypeDTO.ChildItems).ToList()
                .ForEach(p => p.NumberOfChildItems = Items.Count(i => i.ParentId == item.Id && Convert.ToString(i.ListId) == Convert.ToString(p.Value)));

        /// <summary>Writes the field values of the request into the item; unknown fields are refused.</summary>
        public string Update(ItemDTO item, IEnumerable<ItemPropertyDTO> values)
        {
            foreach (var value in values ?? Enumerable.Empty<ItemPropertyDTO>())
            {
                var field = item.Properties.FirstOrDefault(p => string.Equals(p.PropertyId, value.PropertyId, StringComparison.OrdinalIgnoreCase));
                if (field == null)
                {
                    return $"The item has no field {value.PropertyId}.";
                }

                field.Value = value.Value is JToken token ? token.ToObject<object>() : value.Value;
                field.ValueId = value.ValueId;
                field.SelectedValueIds = value.SelectedValueIds?.Count > 0 ? value.SelectedValueIds : null;
                field.LocationValue = value.LocationValue;
                if (field.ValueId.HasValue || field.SelectedValueIds?.Count > 0)
                {
                    field.Value = Text(field);
                }
            }

            item.Title = Text(item.Properties.FirstOrDefault(p => p.PropertyId == TitleField));
            return null;
        }

        /// <summary>A field as text: picker labels for selections, coordinates for a location.</summary>
        public string Text(ItemPropertyDTO property)
        {
            if (property == null)
            {
                return string.Empty;
            }

            var picker = Picker(property.PickerId);
            var ids = (property.SelectedValueIds ?? new List<int>()).Concat(property.ValueId.HasValue ? new[] { property.ValueId.Value } : new int[0]).ToList();
            if (picker != null && ids.Count > 0)
            {
                return string.Join(", ", picker.Values.Where(v => ids.Contains(v.Id)).Select(v => v.Label));
            }

            // An item picker ("list2") chooses items: their titles.
            if (ids.Count > 0 && (property.PickerId ?? "").StartsWith("list", StringComparison.OrdinalIgnoreCase))
            {
                return string.Join(", ", Items.Where(i => ids.Contains(i.Id)).Select(i => Text(i.Properties.FirstOrDefault(p => p.PropertyId == TitleField))));
            }

            if (property.LocationValue?.Latitude != null)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0},{1}", property.LocationValue.Latitude, property.LocationValue.Longitude);
            }

            return property.Value is JToken token ? token.ToString(Formatting.None).Trim('"') : Convert.ToString(property.Value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>True when any field's text holds the search text (an empty text matches all).</summary>
        public bool Matches(ItemDTO item, string search) =>
            string.IsNullOrWhiteSpace(search) || item.Properties.Any(p => Text(p).IndexOf(search.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// An item passes when every criterion holds: selected ids share one with the field's
        /// selection, a value id is equal, and a value is equal (numbers) or contained (text).
        /// </summary>
        public bool Matches(ItemDTO item, FilterDTO filter) => (filter?.Criterias ?? new List<Criteria>()).All(c =>
        {
            var p = item.Properties.FirstOrDefault(x => string.Equals(x.PropertyId, c.PropertyId, StringComparison.OrdinalIgnoreCase));
            if (p == null)
            {
                return false;
            }

            var mine = (p.SelectedValueIds ?? new List<int>()).Concat(p.ValueId.HasValue ? new[] { p.ValueId.Value } : new int[0]);
            if (c.SelectedValueIds?.Count > 0)
            {
                return mine.Intersect(c.SelectedValueIds).Any();
            }

            if (c.ValueId.HasValue)
            {
                return mine.Contains(c.ValueId.Value);
            }

            var wanted = c.Value is JToken t ? t.ToString(Formatting.None).Trim('"') : Convert.ToString(c.Value, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(wanted))
            {
                return true;
            }

            var text = Text(p);
            return double.TryParse(wanted, NumberStyles.Float, CultureInfo.InvariantCulture, out var a)
                   && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var b)
                ? a == b
                : text.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
        });

        /// <summary>By the sort fields in sequence (numbers and dates by value, text alphabetically), empty values last.</summary>
        public IEnumerable<ItemDTO> Sort(IEnumerable<ItemDTO> items, IEnumerable<SortField> fields)
        {
            IOrderedEnumerable<ItemDTO> ordered = null;
            foreach (var field in (fields ?? Enumerable.Empty<SortField>()).OrderBy(f => f.Sequence))
            {
                Func<ItemDTO, IComparable> key = i => Key(Text(i.Properties.FirstOrDefault(p => p.PropertyId == field.FieldId)));
                var comparer = Comparer<IComparable>.Create((x, y) =>
                    x == null || y == null ? (x == null ? (y == null ? 0 : 1) : -1)
                    : (field.Ascending ? 1 : -1) * (x.GetType() == y.GetType() ? x.CompareTo(y) : string.Compare(x.ToString(), y.ToString(), StringComparison.OrdinalIgnoreCase)));
                ordered = ordered == null ? items.OrderBy(key, comparer) : ordered.ThenBy(key, comparer);
            }

            return ordered ?? items;
        }

        private static IComparable Key(string text) =>
            string.IsNullOrEmpty(text) ? null
            : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number
            : DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date) ? date
            : (IComparable)text.ToLowerInvariant();

        /// <summary>A page of items as the server pages them (page from 1).</summary>
        public static PagedResultDTO<ItemDTO> Page(List<ItemDTO> items, int page, int pageSize)
        {
            pageSize = pageSize > 0 ? pageSize : 20;
            return new PagedResultDTO<ItemDTO>(items.Skip((Math.Max(page, 1) - 1) * pageSize).Take(pageSize).ToList(), pageSize, items.Count);
        }
    }

    public class ServerList
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public int WorkspaceId { get; set; }
        public string WorkspaceName { get; set; }
        public ItemType ItemType { get; set; } = ItemType.Action;
        public bool CanCreateItem { get; set; } = true;
        public int? ParentListId { get; set; }
        public List<ColumnDTO> Columns { get; set; } = new List<ColumnDTO>();
        public List<SortField> DefaultSorting { get; set; } = new List<SortField>();

        /// <summary>The fields of the list's items; those with ShowOnCreate are asked when creating one.</summary>
        public List<ItemPropertyDTO> Fields { get; set; } = new List<ItemPropertyDTO>();
        public List<string> CreateFields { get; set; } = new List<string>();
        public List<ActionButtonDTO> ActionButtons { get; set; } = new List<ActionButtonDTO>();
        public List<ServerScript> Scripts { get; set; } = new List<ServerScript>();
        public List<ServerTransition> Transitions { get; set; } = new List<ServerTransition>();

        /// <summary>The item page's tabs: the "sf3" overview panel, field tabs and child-list tabs.</summary>
        public List<TabModel> Tabs { get; set; } = new List<TabModel>();

        /// <summary>The list's script (a JavaScript run(context) function) that the device runs for its action buttons.</summary>
        public string ScriptSource { get; set; }

        public ListDTO ToDto(ContentData content) => new ListDTO(Id, "L" + Id, Label)
        {
            ServerListId = Id,
            TemplateListId = Id,
            WorkspaceId = WorkspaceId,
            WorkspaceName = WorkspaceName,
            ItemType = ItemType,
            Columns = Columns,
            Tabs = Tabs,
            IsMapAvailable = Fields.Any(f => f.Type == ItemFieldTypeDTO.Location),
            CreateItemInfo = new SimpleItemCreationInfoDTO { HideCreateButton = !CanCreateItem },
            AreCommentsAvailable = true,
            AreAttachmentsAvailable = true,
            AreAttachmentsAvailableForCreation = true,
            NestedLists = content.Lists.Where(l => l.ParentListId == Id).Select(l => new NestedListInfo { ListId = l.Id, Label = l.Label }).ToList(),
            CreateChildItemInfo = ChildInfo(content.Lists.Where(l => l.ParentListId == Id)
                .Select(l => new CreateChildItemModel
                {
                    ListId = l.Id, ListName = l.Label, HideCreateButton = !l.CanCreateItem, Properties = l.Fields.Where(f => l.CreateFields.Contains(f.PropertyId)).ToList()
                })),
            ToolBarActionButtons = ActionButtons.Select(b => new ToolBarActionButtonDTO
            {
                Id = b.Id, ButtonCaption = b.ButtonCaption, ListScriptId = b.ListScriptId, ScriptId = b.ScriptId, HasParameters = b.HasParameters
            }).ToList()
        };

        private static ChildItemInfoDTO ChildInfo(IEnumerable<CreateChildItemModel> lists)
        {
            var info = new ChildItemInfoDTO();
            info.AddRange(lists);
            return info;
        }
    }

    public class SortField
    {
        public string FieldId { get; set; }
        public bool Ascending { get; set; } = true;
        public int Sequence { get; set; }
    }

    /// <summary>A list script: its parameters; its source runs on the device (the scripting part).</summary>
    public class ServerScript
    {
        public int ListScriptId { get; set; }
        public string Title { get; set; }
        public List<ScriptParameterDTO> Parameters { get; set; } = new List<ScriptParameterDTO>();
    }

    /// <summary>A status change: from which statuses (none: any), to which, and the fields it requires.</summary>
    public class ServerTransition
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public List<int> FromStatusIds { get; set; } = new List<int>();
        public int ToStatusId { get; set; }
        public List<string> RequiredFields { get; set; } = new List<string>();
        public List<ScriptParameterDTO> Parameters { get; set; } = new List<ScriptParameterDTO>();
    }

    public class ServerBookmark
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public ResourceType ResourceType { get; set; }
        public int ResourceId { get; set; }
        public int? WorkspaceId { get; set; }
    }

    /// <summary>A shortcut tile: its kind (OpenItem, OpenList, ActionButton, ...) and what it opens.</summary>
    public class ServerShortcut
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Kind { get; set; }
        public int? WorkspaceId { get; set; }
        public JObject Data { get; set; }
    }

    public class ServerGrid
    {
        public GridType GridType { get; set; }
        public int? WorkspaceId { get; set; }
        public int GridId { get; set; }
        public List<int> BookmarkIds { get; set; } = new List<int>();
        public List<int> ShortcutIds { get; set; } = new List<int>();
    }

    /// <summary>Maps every content area's routes (one line in ServerHost).</summary>
    public static class ContentRoutes
    {
        public static void Map(WebApplication app, ServerData data, string dataPath)
        {
            var content = data.Content = ContentData.Load(dataPath);
            ListRoutes.Map(app, data, content);
            ItemRoutes.Map(app, data, content);
            ItemRoutes.MapAudits(app, data, content);
            PickerRoutes.Map(app, data, content);
            TileRoutes.Map(app, data, content);
            SearchRoutes.Map(app, data, content);
            MapRoutes.Map(app, data, content);
            SyncRoutes.Map(app, data, content, dataPath);
        }

        /// <summary>Runs the route for a signed-in user only, one request at a time over the content.</summary>
        public static IResult Auth(this ServerData data, HttpRequest request, ContentData content, Func<IResult> route)
        {
            if (data.Authenticate(request) == null)
            {
                return ServerHost.Unauthorized();
            }

            lock (content.Lock)
            {
                return route();
            }
        }

        public static IResult NotFound(string what) => ServerHost.Error(StatusCodes.Status404NotFound, what + " was not found.");
    }
}
