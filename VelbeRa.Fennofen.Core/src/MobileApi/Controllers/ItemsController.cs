/*
 * Serves item pages for the web lists over EmbedIO. Each route first gathers items: a list's
 * items, a parent item's child list, or the items a relation field names. ToPage then loads their
 * properties, applies the page's search and the list's saved filter, sorts them and cuts out one
 * page of cards. ToCard turns an item into a title and labelled field texts chosen by the list's
 * columns, with Text rendering JSON, booleans, dates and numbers for display. Lists or parents
 * that can't be found answer 404, and unknown relation items are skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using LocalizationResources;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.MobileApi.Controllers.Interfaces;
using VelbeRa.Fennofen.Core.MobileApi.Models;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services.ApplicationSettingsService;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.MobileApi.Controllers
{
    /// <summary>
    /// The /api/items routes the web lists read their cards from: a list's items searched with
    /// the page's text, filtered and sorted as the list's settings say, one page at a time.
    /// </summary>
    public class ItemsController : BaseMobileController, IItemsController
    {
        /// <summary>
        /// The title field becomes the card's title and never one of its fields; the other id is
        /// left out of cards whose list has no columns.
        /// </summary>
        private const string TitleFieldId = "sf2";
        private const string SourceEventFieldId = "sf12";

        private readonly IItemService _itemService;
        private readonly IListService _listService;
        private readonly IApplicationSettingsService _applicationSettings;

        public ItemsController(IItemService itemService, IListService listService, IApplicationSettingsService applicationSettings)
        {
            _itemService = itemService;
            _listService = listService;
            _applicationSettings = applicationSettings;
        }

        public override string BaseRoute => "/api/items";

        /// <summary>One instance serves every request; the routes are read from this type.</summary>
        public override void RegisterController(WebApiModule module) => module.WithController(() => this);

        [Route(HttpVerbs.Get, "/list/{listId}")]
        public async Task<ItemsPageResponse> GetListItems(string listId, [QueryField] int page, [QueryField] int pageSize,
            [QueryField] string search, [QueryField] bool fromServer)
        {
            // A missing list is answered with 404, and a null item list from the service is
            // treated as empty.
            var list = await _listService.GetListById(listId) ?? throw HttpException.NotFound($"No list {listId}.");
            var items = await _itemService.GetListItems(listId, fromServer) ?? new List<Item>();
            var response = await ToPage(items, listId, list.Columns, search, page, pageSize);
            response.ListName = list.Label;
            return response;
        }

        /// <summary>The items of a child list under one parent item (the item's page shows them).</summary>
        [Route(HttpVerbs.Get, "/child-list/{listId}")]
        public async Task<ItemsPageResponse> GetChildListItems(int listId, [QueryField] int parentItemLocalId, [QueryField] int parentItemServerId,
            [QueryField] int page, [QueryField] int pageSize, [QueryField] string search, [QueryField] bool fromServer)
        {
            // The parent is looked up by whichever id it has. A parent the server doesn't know
            // ends as a 404 rather than a server error.
            var parent = await Known(_itemService.GetByAvailableId(parentItemLocalId, parentItemServerId))
                         ?? throw HttpException.NotFound($"No item {parentItemLocalId}/{parentItemServerId}.");
            var list = await _listService.GetListById(listId.ToFennofenListId()) ?? throw HttpException.NotFound($"No list {listId}.");
            var items = await _itemService.GetChildItems(parent, listId, fromServer, false) ?? new List<Item>();
            var response = await ToPage(items, listId.ToFennofenListId(), list.Columns, search, page, pageSize);
            response.ListName = list.Label;
            return response;
        }

        /// <summary>The items a relation field of an item points to (the item's relation view shows them), with their list's columns.</summary>
        [Route(HttpVerbs.Get, "/relation/{parentItemServerId}/{fieldId}")]
        public async Task<ItemsPageResponse> GetRelationItems(int parentItemServerId, int fieldId, [QueryField] int page, [QueryField] int pageSize, [QueryField] string search)
        {
            var parent = await Known(_itemService.GetByServerId(parentItemServerId)) ?? throw HttpException.NotFound($"No item {parentItemServerId}.");
            LoadProperties(parent);
            // Fields are matched by the digits of their id, so PropertyId "sf7" matches fieldId 7.
            var field = parent.Properties.FirstOrDefault(p => new string(p.PropertyId.Where(char.IsDigit).ToArray()) == fieldId.ToString(CultureInfo.InvariantCulture))
                        ?? throw HttpException.NotFound($"No field {fieldId}.");
            var items = new List<Item>();
            // The field's text is split on commas and each part parsed as an id. Blanks,
            // non-numbers and ids up to 0 are dropped, so "12, x, 30" yields 12 and 30. Items are
            // fetched one at a time, and unknown ones are skipped.
            foreach (var id in Text(field.Value).Split(',').Select(v => int.TryParse(v.Trim(), out var n) ? n : 0).Where(n => n > 0))
            {
                if (await Known(_itemService.GetByServerId(id)) is Item item)
                {
                    items.Add(item);
                }
            }

            // Cards use the columns of the list the field picks from, not those of the parent's
            // list.
            var list = await _listService.GetListById(field.PickerId) ?? throw HttpException.NotFound($"No list {field.PickerId}.");
            var response = await ToPage(items, field.PickerId, list.Columns, search, page, pageSize);
            response.ListName = list.Label;
            return response;
        }

        /// <summary>The item found; null for one the server doesn't know (it answers ItemNotFound).</summary>
        private static async Task<Item> Known(Task<Item> find)
        {
            try
            {
                // Only ItemNotFound becomes null; any other failure still propagates to the route.
                return await find;
            }
            catch (FennofenApiException e) when (e.ErrorType == FennofenApiException.ErrorEnum.ItemNotFound)
            {
                return null;
            }
        }

        /// <summary>One card again, e.g. after the item was synchronised.</summary>
        [Route(HttpVerbs.Get, "/item/{localId}")]
        public async Task<ItemCard> GetItemCard(int localId, [QueryField] string listId)
        {
            var item = await _itemService.GetById(localId) ?? throw HttpException.NotFound($"No item {localId}.");
            // Without a listId the item's own list is used. If no list is found, the card shows
            // every visible field.
            var list = await _listService.GetListById(string.IsNullOrEmpty(listId) ? item.ListId.ToFennofenListId() : listId);
            LoadProperties(item);
            return ToCard(item, list?.Columns);
        }

        private async Task<ItemsPageResponse> ToPage(List<Item> items, string listId, List<ColumnDTO> columns, string search, int page, int pageSize)
        {
            items.ForEach(LoadProperties);
            var filter = await _listService.GetFilter(listId);
            // The search service runs only when there is search text or the filter has criteria;
            // otherwise every item passes.
            if (!string.IsNullOrWhiteSpace(search) || filter?.Criteria?.Count > 0)
            {
                items = await _itemService.SearchAndFilterItemsLocally(items, search ?? string.Empty, filter, false) ?? new List<Item>();
            }

            var sorted = Sort(items, await _listService.GetSorting(listId));
            // Pages start at 1, and the page size falls back from the request to the app setting,
            // then to FilterModel.PageSize. With 45 items, page 2 and size 20, the page holds
            // items 21 to 40, and HasMore is true since 45 > 40.
            page = Math.Max(page, 1);
            pageSize = pageSize > 0 ? pageSize : _applicationSettings?.NumberOfItemsPerPage > 0 ? _applicationSettings.NumberOfItemsPerPage : FilterModel.PageSize;
            // TotalCount and HasMore count only the items left after searching and filtering.
            return new ItemsPageResponse
            {
                ListId = listId,
                Page = page,
                PageSize = pageSize,
                TotalCount = items.Count,
                HasMore = items.Count > page * pageSize,
                IsFiltered = filter?.HasFilteringCriteria == true,
                Items = sorted.Skip((page - 1) * pageSize).Take(pageSize).Select(i => ToCard(i, columns)).ToList()
            };
        }

        private static void LoadProperties(Item item)
        {
            // Properties are deserialized from the stored text only when none are loaded yet;
            // otherwise DeserializeNestedObjects runs on the item instead.
            if ((item.Properties == null || item.Properties.Count == 0) && !string.IsNullOrEmpty(item.SerializedProperties))
            {
                item.DeserializeProperties();
            }
            else
            {
                item.DeserializeNestedObjects();
            }
        }

        /// <summary>
        /// The title comes from the title field; the other fields are those the list's columns
        /// name, in column order, labelled as the columns are. Without columns every visible field
        /// but the source event is shown.
        /// </summary>
        private static ItemCard ToCard(Item item, List<ColumnDTO> columns)
        {
            // Title and hidden fields never appear among the card's fields.
            var properties = item.Properties.Where(p => !p.PropertyId.EqualsIgnoreCase(TitleFieldId) && !p.IsHidden);
            IEnumerable<CardField> fields;
            if (columns != null && columns.Count > 0)
            {
                // Columns are matched to properties by exact, case-sensitive id, and columns
                // without a matching property are skipped. A column's label takes precedence over
                // the field's screen label.
                fields = columns.Select(c => (Column: c, Property: properties.FirstOrDefault(p => p.PropertyId == c.FieldCode)))
                    .Where(f => f.Property != null)
                    .Select(f => new CardField { FieldId = f.Property.PropertyId, Label = f.Column.Label ?? f.Property.ScreenLabel, Value = FieldText(f.Property) });
            }
            else
            {
                fields = properties.Where(p => !p.PropertyId.EqualsIgnoreCase(SourceEventFieldId))
                    .Select(p => new CardField { FieldId = p.PropertyId, Label = p.ScreenLabel, Value = FieldText(p) });
            }

            // The title is the title field's text passed through FormatItemTitle. A card counts as
            // synchronized only when its status is Synchronized.
            return new ItemCard
            {
                LocalId = item.Id,
                ServerId = item.ServerId,
                Title = FieldText(item.GetProperty(TitleFieldId)).FormatItemTitle(item),
                IsSynchronized = item.SyncStatus == SyncStatus.Synchronized,
                Fields = fields.ToList()
            };
        }

        /// <summary>A field's value as text: selections joined by commas, dates in the user's format, a location as its coordinates.</summary>
        private static string FieldText(ItemProperty property)
        {
            if (property == null)
            {
                return string.Empty;
            }

            if (property.Value == null)
            {
                var location = property.LocationValue;
                // A field without a value shows its location with up to five decimals, such as
                // "60.17, 24.93852". It shows an empty string when either coordinate is missing.
                return location?.Latitude != null && location.Longitude != null
                    ? string.Format(CultureInfo.InvariantCulture, "{0:0.#####}, {1:0.#####}", location.Latitude, location.Longitude)
                    : string.Empty;
            }

            return Text(property.Value);
        }

        private static string Text(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                // JSON tokens are unwrapped recursively: arrays join their non-empty entries with
                // ", ", and objects show the first of Value, Label, Title or Name.
                case JValue jValue:
                    return Text(jValue.Value);
                case JArray array:
                    return string.Join(", ", array.Select(Text).Where(t => t.Length > 0));
                case JObject obj:
                    return Text(obj["Value"] ?? obj["Label"] ?? obj["Title"] ?? obj["Name"]);
                case bool flag:
                    // Booleans show the localized words for yes and no.
                    return flag ? AppResources.Yes : AppResources.No;
                case DateTime date:
                    // A date at midnight shows only the short date; otherwise it shows short date
                    // and time, both in the current culture.
                    return date.TimeOfDay == TimeSpan.Zero ? date.ToString("d", CultureInfo.CurrentCulture) : date.ToString("g", CultureInfo.CurrentCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.CurrentCulture);
                default:
                    return value.ToString();
            }
        }

        /// <summary>By the list's own sorting when the user chose none; empty values last.</summary>
        private static IEnumerable<Item> Sort(List<Item> items, SortingModel sorting)
        {
            // The user's sort fields take precedence, and the list's original fields are used when
            // there are none. With neither, the items keep their order.
            var fields = sorting?.SortFields?.Count > 0 ? sorting.SortFields : sorting?.OriginalSortFields ?? new List<SortModel>();
            IOrderedEnumerable<Item> ordered = null;
            // Fields are applied in Sequence order, each breaking ties left by the one before;
            // fields with no id are skipped.
            foreach (var field in fields.Where(f => !string.IsNullOrEmpty(f.FieldId)).OrderBy(f => f.Sequence))
            {
                Func<Item, object> key = i => SortKey(i.GetProperty(field.FieldId));
                var comparer = new SortKeyComparer(field.Ascending);
                ordered = ordered == null ? items.OrderBy(key, comparer) : ordered.ThenBy(key, comparer);
            }

            return ordered ?? (IEnumerable<Item>)items;
        }

        private static object SortKey(ItemProperty property)
        {
            // JSON values are unwrapped so that numbers, dates and text compare as those kinds
            // rather than as tokens.
            var value = property?.Value is JValue jValue ? jValue.Value : property?.Value;
            switch (value)
            {
                case null:
                    return null;
                case DateTime date:
                    return date;
                case string text:
                    // Text that parses as an invariant-culture number sorts numerically, so "12.5"
                    // sorts as 12.5; empty text counts as having no value.
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? (object)number : text.Length == 0 ? null : text;
                // DateTime must be matched before this case: it is IConvertible too, but its
                // conversion to double throws. Booleans fall through to their shown Yes/No text.
                case IConvertible convertible when !(value is bool):
                    return convertible.ToDouble(CultureInfo.InvariantCulture);
                default:
                    // Anything else, such as JSON arrays or objects, sorts by its display text.
                    var shown = FieldText(property);
                    return shown.Length == 0 ? null : shown;
            }
        }

        private sealed class SortKeyComparer : IComparer<object>
        {
            private readonly int _direction;

            public SortKeyComparer(bool ascending) => _direction = ascending ? 1 : -1;

            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                {
                    // Empty values go last in both directions, because this result is not
                    // multiplied by the direction.
                    return x == null ? (y == null ? 0 : 1) : -1;
                }

                if (x is double a && y is double b)
                {
                    return _direction * a.CompareTo(b);
                }

                if (x is DateTime c && y is DateTime d)
                {
                    return _direction * c.CompareTo(d);
                }

                // Values of mixed kinds, such as a number and a text, fall back to a
                // case-insensitive text comparison in the current culture.
                return _direction * string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCultureIgnoreCase);
            }
        }
    }
}
