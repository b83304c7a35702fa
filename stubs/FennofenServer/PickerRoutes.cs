// Part of the Fennofen server stand-in: pickers of plain values and of items (a picker id "list2" offers the items of
// list 2), their search (by text and filter, paged) and the values of a selection.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using VelbeRa.Fennofen.Dto;

namespace FennofenServer
{
    public static class PickerRoutes
    {
        public static void Map(WebApplication app, ServerData data, ContentData content)
        {
            var api = ServerHost.Api + "/pickers/{pickerId}";
            app.MapGet(api, (HttpRequest request, string pickerId, int? listId) =>
                data.Auth(request, content, () => OfList(content, pickerId, listId) ?? Picker(content, pickerId, null, null, _ => true)));

            app.MapPost(api + "/search", async (HttpRequest request, string pickerId, string searchText, int? listId, string searchFieldId) =>
            {
                var filter = await request.ReadDto<FilterDTO>() ?? new FilterDTO();
                return data.Auth(request, content, () => OfList(content, pickerId, listId) ?? Picker(content, pickerId, searchText, filter, _ => true, searchFieldId));
            });

            app.MapPost(api + "/selected", async (HttpRequest request, string pickerId) =>
            {
                var ids = await request.ReadDto<List<int>>() ?? new List<int>();
                return data.Auth(request, content, () => Picker(content, pickerId, null, null, ids.Contains));
            });
        }

        /// <summary>A picker opened for a list must be one of that list's fields' pickers; null when it is (or no list is named).</summary>
        private static IResult OfList(ContentData content, string pickerId, int? listId) =>
            !listId.HasValue || content.List(listId.Value)?.Fields.Any(f => string.Equals(f.PickerId, pickerId, StringComparison.OrdinalIgnoreCase)) == true
                ? null
                : ContentRoutes.NotFound("The picker of the list");

        /// <summary>
        /// The picker's values (or items) that hold the text (items: in the search field when one is named), pass the
        /// filter and the id test, one page of them.
        /// </summary>
        private static IResult Picker(ContentData content, string pickerId, string search, FilterDTO filter, Func<int, bool> take, string searchField = null)
        {
            var page = Math.Max(filter?.CurrentPage ?? 1, 1);
            var size = filter?.ItemsPerPage > 0 ? filter.ItemsPerPage : 20;
            if (pickerId.StartsWith("list", StringComparison.OrdinalIgnoreCase) && int.TryParse(pickerId.Substring(4), out var listId))
            {
                if (content.List(listId) == null)
                {
                    return ContentRoutes.NotFound("The picker");
                }

                var items = content.Items.Where(i => i.ListId == listId && take(i.Id) && content.Matches(i, filter)
                    && (string.IsNullOrEmpty(searchField) ? content.Matches(i, search)
                        : string.IsNullOrWhiteSpace(search) || content.Text(i.Properties.FirstOrDefault(p => p.PropertyId == searchField)).IndexOf(search.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                return ServerHost.Dto(new PickerModel
                {
                    PickerId = pickerId,
                    ItemValues = items.Skip((page - 1) * size).Take(size).ToList(),
                    Filter = new FilterDTO { CurrentPage = page, ItemsPerPage = size, TotalNumberOfItems = items.Count, Criterias = filter?.Criterias ?? new List<Criteria>() }
                });
            }

            var picker = content.Picker(pickerId);
            if (picker == null)
            {
                return ContentRoutes.NotFound("The picker");
            }

            var values = picker.Values.Where(v => take(v.Id) && (string.IsNullOrWhiteSpace(search) || v.Label.IndexOf(search.Trim(), StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderBy(v => v.SequenceNr).ToList();
            return ServerHost.Dto(new PickerModel
            {
                PickerId = picker.PickerId,
                Groups = picker.Groups,
                ShowAllValuesInOffline = picker.ShowAllValuesInOffline,
                Values = values.Skip((page - 1) * size).Take(size).ToList(),
                Filter = new FilterDTO { CurrentPage = page, ItemsPerPage = size, TotalNumberOfItems = values.Count }
            });
        }
    }
}
