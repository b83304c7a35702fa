/*
 * Reads pickers from the server through the item store's REST client and keeps each one it reads
 * as JSON in a local table keyed by picker id. When a read or a search fails with a
 * network-connection or timeout error, the kept copy stands in, and a search then filters that
 * copy on the device. Any other error, or a picker that was never kept, rethrows the server's
 * error. Looking up selected values has no offline path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Serialization;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Services.PickerService
{
    /// <summary>A picker as last read from the server, for offline use.</summary>
    public class PickerEntity
    {
        /// <summary>
        /// As the primary key, the id makes InsertOrReplace overwrite an earlier copy, so only the
        /// last picker read under an id is kept.
        /// </summary>
        [PrimaryKey]
        public string PickerId { get; set; }
        public string SerializedPicker { get; set; }
    }

    /// <summary>
    /// Pickers of values and of items: read and searched on the server and kept in the profile's
    /// database; without a connection the kept values are searched on the device.
    /// </summary>
    public class PickerService : IPickerService
    {
        private readonly ItemStore _store;

        public PickerService(ItemStore store)
        {
            _store = store;
        }

        public async Task<PickerModel> GetPickerModelAsync(string pickerId, int? itemId, string entityId = null, bool useExternalFilteredHandling = false,
            bool isFilterCriteria = false, List<IProperty> itemProperties = null, int? listId = null)
        {
            try
            {
                // Interpolating a null itemId or listId leaves its value empty. For example,
                // itemId null, entityId null and listId 5 give "?itemId=&entityId=&listId=5".
                var picker = await _store.Rest.Get<PickerModel>($"pickers/{Uri.EscapeDataString(pickerId)}?itemId={itemId}{Context(entityId, listId)}"
                    + $"&useExternalFilteredHandling={useExternalFilteredHandling}&isFilterCriteria={isFilterCriteria}").ConfigureAwait(false);
                // Storing each picker that is read keeps the offline copy current.
                await SavePickersAsync(new List<PickerModel> { picker }).ConfigureAwait(false);
                return picker;
            }
            catch (FennofenApiException e) when (Offline(e))
            {
                // If no copy was kept, the original network or timeout exception is thrown again.
                return await Stored(pickerId).ConfigureAwait(false) ?? throw e;
            }
        }

        /// <summary>The values (or items) that hold the text and pass the filter, the filter's page of them.</summary>
        public async Task<PickerModel> SearchPickerItems(string pickerId, int? itemId, string searchText, string searchFieldId, FilterModel filter,
            string entityId, List<IProperty> itemProperties, int? listId)
        {
            // Without a filter, the request asks for page 1 with FilterModel.PageSize items. A
            // criterion with null SelectedValueIds sends an empty list.
            var request = new FilterDTO
            {
                CurrentPage = filter?.CurrentPage ?? 1, ItemsPerPage = filter?.ItemsPerPage ?? FilterModel.PageSize,
                Criterias = (filter?.Criteria ?? new List<ItemProperty>()).Select(c => new Criteria { PropertyId = c.PropertyId, Value = c.Value, ValueId = c.ValueId, SelectedValueIds = c.SelectedValueIds ?? new List<int>() }).ToList()
            };
            try
            {
                return await _store.Rest.Post<PickerModel>($"pickers/{Uri.EscapeDataString(pickerId)}/search?searchText={Uri.EscapeDataString(searchText ?? string.Empty)}&itemId={itemId}"
                        + $"{Context(entityId, listId)}&searchFieldId={Uri.EscapeDataString(searchFieldId ?? string.Empty)}", request)
                    .ConfigureAwait(false);
            }
            catch (FennofenApiException e) when (Offline(e))
            {
                // Offline, the filter's criteria and paging are not applied: all kept values are
                // searched.
                var picker = await Stored(pickerId).ConfigureAwait(false) ?? throw e;
                // A value matches when its label contains the trimmed text, ignoring case. A blank
                // search keeps every value. For example, " ab " matches "Cabin".
                picker.Values = picker.Values.Where(v => string.IsNullOrWhiteSpace(searchText) || (v.Label ?? string.Empty).IndexOf(searchText.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                picker.ItemValues = picker.ItemValues.Where(i => ItemStore.Matches(i.ToItem(), searchText)).ToList();
                return picker;
            }
        }

        /// <summary>
        /// There is no offline fallback here, so any error reaches the caller. Null
        /// selectedValueIds are sent as an empty list.
        /// </summary>
        public async Task<PickerModelCore> GetPickerSelectedValues(string pickerId, int? itemId, List<int> selectedValueIds) =>
            PickerModelCore.FromDto(await _store.Rest.Post<PickerModel>($"pickers/{Uri.EscapeDataString(pickerId)}/selected?itemId={itemId}", selectedValueIds ?? new List<int>())
                .ConfigureAwait(false));

        /// <summary>
        /// A null list, and pickers that are null or have no id, are skipped. Sum only totals the
        /// rows InsertOrReplace reports.
        /// </summary>
        public Task SavePickersAsync(List<PickerModel> pickers) => _store.Local<PickerEntity, int>(c =>
            (pickers ?? new List<PickerModel>()).Where(p => !string.IsNullOrEmpty(p?.PickerId))
            .Sum(p => c.InsertOrReplace(new PickerEntity { PickerId = p.PickerId, SerializedPicker = DtoConfigurator.DtoConverter.DtoToJson(p) })));

        private async Task<PickerModel> Stored(string pickerId)
        {
            var entity = await _store.Local<PickerEntity, PickerEntity>(c => c.Find<PickerEntity>(pickerId)).ConfigureAwait(false);
            // Returns null when nothing is stored under the id, which lets callers fall back to
            // throwing.
            return entity == null ? null : DtoConfigurator.DtoConverter.JsonToDto<PickerModel>(entity.SerializedPicker);
        }

        /// <summary>The query of what the picker is opened for: the parent entity and the list. The item's field
        /// values (itemProperties) have no place in these requests: a query carries no fields and the body is the filter.</summary>
        private static string Context(string entityId, int? listId) =>
            $"&entityId={Uri.EscapeDataString(entityId ?? string.Empty)}" + (listId.HasValue ? $"&listId={listId}" : string.Empty);

        /// <summary>
        /// Only these two error types count as offline. Server refusals still propagate.
        /// </summary>
        private static bool Offline(FennofenApiException e) =>
            e.ErrorType == FennofenApiException.ErrorEnum.NetworkConnection || e.ErrorType == FennofenApiException.ErrorEnum.Timeout;
    }
}
