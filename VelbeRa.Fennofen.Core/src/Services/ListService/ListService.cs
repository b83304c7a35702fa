/*
 * Wraps the server's list endpoints and keeps two kinds of state on the device. Each list's
 * definition is kept in ListEntity, with its JSON, for offline reads. Each list's filter and
 * sorting are kept as JSON in one ListSettingsEntity row per list id. Setting a filter or sorting
 * writes it locally first and then sends it. Offline turns an unreachable-server error into a
 * fallback, so the change stays on the device. Change restores the previous settings when the
 * server refuses. Script runs are not called directly but queued as Action jobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Services.ListService
{
    /// <summary>The filter and sorting the user set on a list, kept on the device.</summary>
    public class ListSettingsEntity
    {
        /// <summary>
        /// As the primary key, it makes InsertOrReplace in SaveSettings keep exactly one row per
        /// list.
        /// </summary>
        [PrimaryKey]
        public string ListId { get; set; }
        /// <summary>
        /// Both columns hold JSON and are null until first saved; a null column makes GetFilter or
        /// GetSorting ask the server.
        /// </summary>
        public string SerializedFilter { get; set; }
        public string SerializedSorting { get; set; }
    }

    /// <summary>
    /// Lists: their definitions (cached on the device), the navigation menu and a workspace's
    /// lists, create-item fields, list scripts, and the filter and sorting per list, set on the
    /// device and then sent to the server.
    /// </summary>
    public class ListService : IListService
    {
        private readonly ItemStore _store;
        private readonly IProfileService _profileService;
        /// <summary>
        /// May be null; then create-item fields and script parameters always come back empty.
        /// </summary>
        private readonly IItemFieldFactory _fieldFactory;

        public ListService(ItemStore store, IProfileService profileService, IItemFieldFactory fieldFactory = null)
        {
            _store = store;
            _profileService = profileService;
            _fieldFactory = fieldFactory;
        }

        public async Task<ListEntity> GetListById(string listId)
        {
            var list = await _store.Local<ListEntity, ListEntity>(c => c.Find<ListEntity>(listId)).ConfigureAwait(false);
            // A local miss reaches the server only for ids passing IsListId; other unknown ids
            // return null.
            if (list == null && listId.IsListId())
            {
                try
                {
                    // The fetch stores the entity but returns the DTO, so the entity is read again
                    // below. Errors other than ItemNotFound propagate.
                    await GetListByServerListId(listId.ToRemoteListId()).ConfigureAwait(false);
                }
                catch (FennofenApiException e) when (e.ErrorType == FennofenApiException.ErrorEnum.ItemNotFound)
                {
                    // A list the server does not know: none.
                    return null;
                }

                list = await _store.Local<ListEntity, ListEntity>(c => c.Find<ListEntity>(listId)).ConfigureAwait(false);
            }

            return list;
        }

        /// <summary>The list's definition from the server, stored for offline use; offline the stored one.</summary>
        public async Task<ListDTO> GetListByServerListId(int serverListId)
        {
            try
            {
                var dto = await _store.Rest.Get<ListDTO>($"lists/{serverListId}").ConfigureAwait(false);
                // LastUpdateDateTime is read from the existing row inside the same call, so a
                // refresh never clears it. CanCreateItem is false only when HideCreateButton is
                // explicitly true; null counts as creatable.
                await _store.Local<ListEntity, int>(c => c.InsertOrReplace(new ListEntity
                {
                    Id = serverListId.ToFennofenListId(), ServerListId = serverListId, Label = dto.Label, Workspace = dto.WorkspaceName, WorkspaceId = dto.WorkspaceId,
                    CanCreateItem = dto.CreateItemInfo?.HideCreateButton != true, ShowAttachmentsOnCni = dto.AreAttachmentsAvailableOnCni, Columns = dto.Columns,
                    ActionButtons = dto.ToolBarActionButtons?.Select(b => new ListActionButton { ScriptId = b.ListScriptId, ButtonCaption = b.ButtonCaption, HasParameters = b.HasParameters }).ToList(),
                    CreateItemInfo = new CreateItemInfo { HideCreateButton = dto.CreateItemInfo?.HideCreateButton },
                    LastUpdateDateTime = c.Find<ListEntity>(serverListId.ToFennofenListId())?.LastUpdateDateTime,
                    SerializedDefinition = DtoConfigurator.DtoConverter.DtoToJson(dto)
                })).ConfigureAwait(false);

                // The item page loads its child lists' definitions too, so they are stored with it for offline use.
                foreach (var nested in dto.NestedLists ?? new List<NestedListInfo>())
                {
                    // Recursive: each nested list is fetched and stored the same way, with its own
                    // offline fallback.
                    await GetListByServerListId(nested.ListId).ConfigureAwait(false);
                }

                return dto;
            }
            catch (FennofenApiException e) when (e.IsOutOfReach)
            {
                // Offline, the stored JSON definition is returned; if none was ever stored, the
                // server error is rethrown.
                var list = await _store.Local<ListEntity, ListEntity>(c => c.Find<ListEntity>(serverListId.ToFennofenListId())).ConfigureAwait(false) ?? throw e;
                return DtoConfigurator.DtoConverter.JsonToDto<ListDTO>(list.SerializedDefinition);
            }
        }

        public Task<NavigationMenuModel> GetNavigationMenu(string searchText, int workspacesLimit) =>
            _store.Rest.Get<NavigationMenuModel>($"navigation?search={Uri.EscapeDataString(searchText ?? string.Empty)}&limit={workspacesLimit}");

        public async Task<List<ListEntity>> GetListsByWorkspaceIdAndFilter(int workspaceId, int limit, int offset, string filter, bool includeSmartLists)
        {
            var lists = await _store.Rest.Get<List<NavigationMenuItem>>(
                $"workspaces/{workspaceId}/lists?limit={limit}&offset={offset}&filter={Uri.EscapeDataString(filter ?? string.Empty)}&includeSmartLists={includeSmartLists}").ConfigureAwait(false);
            // These entities are built only in memory and never stored; ServerListId is derived
            // through GetListOrSmartListId.
            return lists.Select(l => new ListEntity { Id = l.ListId, ServerListId = l.ListId.GetListOrSmartListId(), Label = l.Label, WorkspaceId = workspaceId }).ToList();
        }

        /// <summary>A list offers itself when items can be created in it; a smart list offers the stored lists that can.</summary>
        public async Task<IEnumerable<ListEntity>> GetListsForItemCreation(string smartListId)
        {
            // For a plain list id, the result is that list alone, and only when it allows
            // creation. Unknown lists give an empty array.
            if (!smartListId.IsSmartListId())
            {
                var list = await GetListById(smartListId).ConfigureAwait(false);
                return list?.CanCreateItem == true ? new[] { list } : new ListEntity[0];
            }

            // For any smart list id, the result is every stored creatable list that is not itself
            // a smart list. The first filter runs in the query, the second in memory after ToList.
            return await _store.Local<ListEntity, List<ListEntity>>(c => c.Table<ListEntity>().Where(l => l.CanCreateItem).ToList()
                .Where(l => !l.IsSmartList).ToList()).ConfigureAwait(false);
        }

        public Task RefreshListStructure(int serverListId) => GetListByServerListId(serverListId);

        public async Task RefreshSmartlistForItemCreation(ListEntity smartList, bool force)
        {
            // Without force, only lists never stamped by UpdateLastUpdateTime are refreshed.
            foreach (var list in (await GetListsForItemCreation(smartList.Id).ConfigureAwait(false)).Where(l => force || l.LastUpdateDateTime == null))
            {
                await RefreshListStructure(list.ServerListId).ConfigureAwait(false);
            }
        }

        public async Task UpdateLastVisitedListId(int serverListId)
        {
            // Throws NoActiveProfileException when no profile is active.
            var profile = _profileService.CurrentProfile ?? throw new NoActiveProfileException();
            profile.UserData.LastVisitedListId = serverListId.ToFennofenListId();
            await _profileService.Save(profile);
        }

        public Task UpdateLastUpdateTime(string listId) => _store.Local<ListEntity, int>(c =>
            c.Execute("UPDATE ListEntity SET LastUpdateDateTime = ? WHERE Id = ?", DateTime.Now, listId));

        public Task<IEnumerable<IProperty>> GetCreateItemProperties(string listId) => GetCreateItemPropertiesRemote(listId);

        /// <summary>The list's creation fields, preset with the given (field id, value) pairs.</summary>
        public async Task<IEnumerable<IProperty>> GetCreateItemPropertiesRemote(string listId, int parentItemServerId = 0, List<(string, string)> properties = null)
        {
            // The parent id is sent only when positive.
            var query = parentItemServerId > 0 ? $"?parentItemId={parentItemServerId}" : string.Empty;
            var model = await _store.Rest.Get<CreateItemModel>($"lists/{listId.ToRemoteListId()}/create-item{query}").ConfigureAwait(false);
            return (model.Properties ?? Enumerable.Empty<ItemPropertyDTO>()).Select(p =>
            {
                var field = p.ToItemProperty();
                // With a list and no match, FirstOrDefault yields a default tuple whose Item2 is
                // null, so the field keeps its value. For example, [("7","Open")] sets field "7"
                // to "Open" and leaves field "8" unchanged. A preset with a null value never
                // clears a field.
                var preset = properties?.FirstOrDefault(v => v.Item1 == field.PropertyId);
                field.Value = preset?.Item2 ?? field.Value;
                // Fields the factory maps to null, or all fields when there is no factory, are
                // dropped.
                return _fieldFactory?.GetCreateItemField(field);
            }).Where(p => p != null).ToList();
        }

        public async Task<IReadOnlyCollection<IProperty>> GetListScriptParameters(string listId, int listScriptId)
        {
            var response = await _store.Rest.Get<ScriptParameterResponse>($"lists/{listId.ToRemoteListId()}/scripts/{listScriptId}/parameters").ConfigureAwait(false);
            return _fieldFactory == null ? new List<IProperty>() : (response.Parameters ?? new List<ScriptParameterDTO>()).Select(_fieldFactory.GetScriptParameter).Where(p => p != null).ToList();
        }

        /// <summary>Queues the run of the list's script on the server; true while a run of it for the list waits or runs.</summary>
        public async Task<bool> TryExecuteListActionButton(string listId, ActionButtonWithParameters actionButtonWithParameters)
        {
            var button = actionButtonWithParameters.ActionButton;
            // An unfinished Action job for this list and this script id means the run is already
            // pending, so nothing is queued. Short-circuiting means only matching jobs get their
            // data deserialized.
            if (_store.Jobs.GetAllJobs().Any(j => j.JobType == JobType.Action && j.AlternativeId == listId && !j.IsFinished
                                                  && JsonConvert.DeserializeObject<ExecuteScriptRequest>(j.SerializedData).ListScriptId == button.ListScriptId))
            {
                return true;
            }

            // Returns false after queuing a new run. Each parameter id is its Code when set, else
            // its ParameterId.
            await _store.Jobs.Add(new JobInfo
            {
                JobType = JobType.Action, AlternativeId = listId, DisplayTitle = button.ButtonCaption,
                SerializedData = JsonConvert.SerializeObject(new ExecuteScriptRequest
                {
                    ListId = listId.ToRemoteListId(), FennofenListId = listId, ListScriptId = button.ListScriptId,
                    Parameters = (actionButtonWithParameters.ScriptParameters ?? new List<ScriptParameter>())
                        .Select(p => new ScriptParameterDTOV1 { ParameterId = p.Code ?? p.ParameterId, Type = p.Type, Value = p.Value }).ToList()
                })
            }).ConfigureAwait(false);
            return false;
        }

        /// <summary>The list's filter as kept on the device; the first time as the server gives it (its filterable fields).</summary>
        public async Task<FilterModel> GetFilter(string listId)
        {
            var stored = Serialization.SerializeHelper.Deserialize<FilterModel>((await Settings(listId).ConfigureAwait(false))?.SerializedFilter);
            // Remote with no request GETs the server's filter and saves it. When the server is
            // unreachable, an empty FilterModel is returned but not saved, so the next call asks
            // again.
            return stored ?? await Offline(() => Remote(listId, "filter", null), new FilterModel()).ConfigureAwait(false);
        }

        /// <summary>The popup's fields become the list's criteria (those with a value filter); the server gets them when it can.</summary>
        public async Task SetFilter(IEnumerable<IProperty> filterProperties, string listId)
        {
            var criteria = (filterProperties ?? Enumerable.Empty<IProperty>()).Select(p => p.ToItemPropertyModel()).ToList();
            // Every field becomes a criterion; HasFilteringCriteria is true if any field has a
            // value.
            var filter = new FilterModel { Criteria = criteria, HasFilteringCriteria = (filterProperties ?? Enumerable.Empty<IProperty>()).Any(p => p.IsHasValue) };
            // UpdateFilter reads the settings row, so the save inside Change must happen before
            // the send.
            await Change(listId, s => s.SerializedFilter = JsonConvert.SerializeObject(filter), () => UpdateFilter(listId)).ConfigureAwait(false);
        }

        public async Task ResetFilter(string listId)
        {
            var filter = await GetFilter(listId).ConfigureAwait(false);
            // Clears the values but keeps the criteria, so the fields stay listed.
            filter.Criteria.ForEach(c =>
            {
                c.Value = null;
                c.ValueId = null;
                c.SelectedValueIds = new List<int>();
                c.SelectedExternalIds = new List<string>();
            });
            filter.HasFilteringCriteria = false;
            // Saved before sending, so the reset holds offline. Unlike SetFilter, a refused send
            // does not undo it.
            await SaveSettings(listId, s => s.SerializedFilter = JsonConvert.SerializeObject(filter)).ConfigureAwait(false);
            await Offline(() => UpdateFilter(listId), filter).ConfigureAwait(false);
        }

        /// <summary>Sends the device's criteria to the server and keeps its answer (fields, values and the number of matching items).</summary>
        public async Task<FilterModel> UpdateFilter(string listId)
        {
            var stored = Serialization.SerializeHelper.Deserialize<FilterModel>((await Settings(listId).ConfigureAwait(false))?.SerializedFilter);
            // With no stored filter, the request is null and Remote GETs the server's default
            // instead of posting.
            var request = stored == null ? null : new FilterDTO
            {
                CurrentPage = stored.CurrentPage, ItemsPerPage = stored.ItemsPerPage, HasFilteringCriteria = stored.HasFilteringCriteria,
                Criterias = stored.Criteria.Select(c => new Criteria
                {
                    PropertyId = c.PropertyId, Value = c.Value, ValueId = c.ValueId, SelectedValueIds = c.SelectedValueIds ?? new List<int>(), SelectedExternalIds = c.SelectedExternalIds ?? new List<string>()
                }).ToList()
            };
            // Remote saves the server's answer over the device copy, including TotalNumberOfItems.
            return await Remote(listId, "filter", request).ConfigureAwait(false);
        }

        /// <summary>The list's sorting as kept on the device; the first time as the server gives it.</summary>
        public async Task<SortingModel> GetSorting(string listId)
        {
            var stored = Serialization.SerializeHelper.Deserialize<SortingModel>((await Settings(listId).ConfigureAwait(false))?.SerializedSorting);
            if (stored != null)
            {
                return stored;
            }

            // Kept, or every page of the list's cards asks the server again.
            var sorting = await Offline(() => _store.Rest.Get<SortingModel>($"lists/{listId.ToRemoteListId()}/sorting"), null).ConfigureAwait(false);
            if (sorting != null)
            {
                await SaveSettings(listId, s => s.SerializedSorting = JsonConvert.SerializeObject(sorting)).ConfigureAwait(false);
            }

            return sorting ?? new SortingModel();
        }

        /// <summary>The chosen field becomes the list's one sort field; the server gets it when it can.</summary>
        public async Task SetSorting(SortModel sortModel, string listId)
        {
            var sorting = await GetSorting(listId).ConfigureAwait(false);
            sortModel.ListId = listId;
            // Columns come from the given model, else from the first original sort field, else an
            // empty list.
            sortModel.Columns = sortModel.Columns?.Count > 0 ? sortModel.Columns : sorting.OriginalSortFields.FirstOrDefault()?.Columns ?? new List<ColumnDTO>();
            // An empty FieldId clears the sorting instead of adding a sort field.
            sorting.SortFields = string.IsNullOrEmpty(sortModel.FieldId) ? new List<SortModel>() : new List<SortModel> { sortModel };
            await Change(listId, s => s.SerializedSorting = JsonConvert.SerializeObject(sorting), () => UpdateSorting(listId)).ConfigureAwait(false);
        }

        public async Task ResetSorting(string listId)
        {
            var sorting = await GetSorting(listId).ConfigureAwait(false);
            sorting.SortFields = new List<SortModel>();
            await SaveSettings(listId, s => s.SerializedSorting = JsonConvert.SerializeObject(sorting)).ConfigureAwait(false);
            // An unreachable server keeps the cleared sorting on the device until a later send.
            await Offline(() => UpdateSorting(listId), sorting).ConfigureAwait(false);
        }

        /// <summary>Sends the device's sorting to the server; it answers with it (else the list's own) and the list's own, which are kept.</summary>
        public async Task<SortingModel> UpdateSorting(string listId)
        {
            // Reads the device copy that SetSorting or ResetSorting has just saved.
            var sorting = await GetSorting(listId).ConfigureAwait(false);
            // Only FieldId, Ascending and Sequence are posted for each sort field.
            var answer = await _store.Rest.Post<SortingModel>($"lists/{listId.ToRemoteListId()}/sorting",
                sorting.SortFields.Select(f => new { f.FieldId, f.Ascending, f.Sequence }).ToList()).ConfigureAwait(false);
            // The server's answer replaces the device copy.
            await SaveSettings(listId, s => s.SerializedSorting = JsonConvert.SerializeObject(answer)).ConfigureAwait(false);
            return answer;
        }

        private async Task<FilterModel> Remote(string listId, string route, FilterDTO request)
        {
            var path = $"lists/{listId.ToRemoteListId()}/{route}";
            // A null request means GET; otherwise the device's criteria are POSTed.
            var answer = request == null ? await _store.Rest.Get<FilterResponse>(path).ConfigureAwait(false) : await _store.Rest.Post<FilterResponse>(path, request).ConfigureAwait(false);
            var filter = new FilterModel
            {
                CurrentPage = answer.CurrentPage, ItemsPerPage = answer.ItemsPerPage, TotalNumberOfItems = answer.TotalNumberOfItems, HasFilteringCriteria = answer.HasFilteringCriteria,
                Criteria = (answer.Criterias ?? new List<ItemPropertyDTO>()).Select(c => c.ToItemProperty()).ToList()
            };
            await SaveSettings(listId, s => s.SerializedFilter = JsonConvert.SerializeObject(filter)).ConfigureAwait(false);
            return filter;
        }

        /// <summary>Stores the change and sends it; without a connection it waits on the device, refused it is undone.</summary>
        private async Task Change<T>(string listId, Action<ListSettingsEntity> change, Func<Task<T>> send)
        {
            // Captured before saving. With no earlier row, it is null, and the undo writes nulls
            // so the next Get asks the server.
            var before = await Settings(listId).ConfigureAwait(false);
            await SaveSettings(listId, change).ConfigureAwait(false);
            try
            {
                // Offline absorbs unreachable errors, so only a server refusal reaches the catch
                // below.
                await Offline(send, default(T)).ConfigureAwait(false);
            }
            catch (FennofenApiException)
            {
                // Restores both columns as they were, then rethrows the refusal to the caller.
                await SaveSettings(listId, s => (s.SerializedFilter, s.SerializedSorting) = (before?.SerializedFilter, before?.SerializedSorting)).ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>The server's answer; without a connection the fallback.</summary>
        private static async Task<T> Offline<T>(Func<Task<T>> remote, T fallback)
        {
            try
            {
                // Only errors flagged IsOutOfReach are replaced by the fallback; all others
                // propagate.
                return await remote().ConfigureAwait(false);
            }
            catch (FennofenApiException e) when (e.IsOutOfReach)
            {
                return fallback;
            }
        }

        /// <summary>
        /// Yields null when the list has no settings row yet.
        /// </summary>
        private Task<ListSettingsEntity> Settings(string listId) => _store.Local<ListSettingsEntity, ListSettingsEntity>(c => c.Find<ListSettingsEntity>(listId));

        private class FilterResponse
        {
            public int CurrentPage { get; set; }
            public int ItemsPerPage { get; set; }
            public int TotalNumberOfItems { get; set; }
            public bool HasFilteringCriteria { get; set; }
            public List<ItemPropertyDTO> Criterias { get; set; }
        }

        private Task<int> SaveSettings(string listId, Action<ListSettingsEntity> change) => _store.Local<ListSettingsEntity, int>(c =>
        {
            // Finding, changing and writing all run in one Local call. A missing row is created
            // with just the list id, so the change applies to blank settings.
            var settings = c.Find<ListSettingsEntity>(listId) ?? new ListSettingsEntity { ListId = listId };
            change(settings);
            return c.InsertOrReplace(settings);
        });
    }
}
