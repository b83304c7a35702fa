/*
 * Serves item data to the screens by combining the device's database, reached through ItemStore,
 * with the server's REST API. When a call fails with an out-of-reach error, it falls back to the
 * stored data. Writes either go straight to the server and are stored from its answer, or,
 * offline, are saved on the device and left as jobs in the store's queue. Action buttons run from
 * TryExecuteActionButton into ListScripts.Run; Change turns the returned field values into
 * ItemProperty changes, which UpdateFields writes. Attachment work goes to the concrete
 * AttachmentService.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.FlowControl;
using VelbeRa.Fennofen.Core.Models.StateTransitions;
using VelbeRa.Fennofen.Core.Models.Synchronization;
using VelbeRa.Fennofen.Core.Services.AttachmentService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.PickerService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Mobile.Scripting;

namespace VelbeRa.Fennofen.Core.Services.ItemService
{
    /// <summary>
    /// Items: read from the device's database and refreshed from the server, created, changed
    /// field by field, deleted; their comments and attachments, state transitions, action buttons
    /// (the list's script runs on the device), child items and audit questions.
    /// </summary>
    public class ItemService : IItemService
    {
        private readonly ItemStore _store;
        private readonly IListService _listService;
        private readonly AttachmentService.AttachmentService _attachments;
        private readonly IItemFieldFactory _fieldFactory;
        private readonly ListScripts _scripts;
        private readonly IPickerService _pickers;
        /// <summary>
        /// Keys have the form itemId_scriptId, so item 12 with script 5 gives "12_5". TryAdd makes
        /// a second run of the same pair return false until the first one finishes.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _runningScripts = new ConcurrentDictionary<string, bool>();

        public ItemService(ItemStore store, IListService listService, IAttachmentService attachmentService, ListScripts scripts, IPickerService pickers, IItemFieldFactory fieldFactory = null)
        {
            _store = store;
            _listService = listService;
            // The cast requires the registered IAttachmentService to be this class; any other
            // implementation throws InvalidCastException here.
            _attachments = (AttachmentService.AttachmentService)attachmentService;
            _scripts = scripts;
            _pickers = pickers;
            // May be null; every method that builds fields then returns empty lists.
            _fieldFactory = fieldFactory;
        }

        public async Task<Item> GetById(int id, bool fromRemote = false, bool deleteLocalItem = false)
        {
            // The id is tried first as a device id and then as a server id, so a number that
            // matches both picks the device row.
            var item = await Task.Run(() => _store.Find(id) ?? _store.FindByServerId(id)).ConfigureAwait(false);
            // The stored result is returned as it is when nothing is found, when no refresh is
            // asked for, or when the item is new and so unknown to the server.
            if (item == null || !fromRemote || item.IsNew)
            {
                return item;
            }

            try
            {
                return await _store.Fetch(item.ServerId).ConfigureAwait(false);
            }
            catch (FennofenApiException e) when (deleteLocalItem && e.ErrorType == FennofenApiException.ErrorEnum.ItemNotFound)
            {
                // Only when the caller allows it is an item the server no longer has removed from
                // the device; other API errors propagate.
                _store.Delete(item);
                return null;
            }
            catch (FennofenApiException e) when (e.IsOutOfReach)
            {
                return item;
            }
        }

        public async Task<Item> GetByServerId(int? serverId, bool fromRemote = false)
        {
            // Null, zero and negative ids all fail this test (null > 0 is false) and give null
            // without any lookup.
            if (!(serverId > 0))
            {
                return null;
            }

            // With fromRemote the stored copy is skipped; otherwise the server is asked only when
            // the device has no copy.
            var item = fromRemote ? null : await Task.Run(() => _store.FindByServerId(serverId.Value)).ConfigureAwait(false);
            try
            {
                // Without fromRemote, every error of the fetch reaches the caller.
                return item ?? await _store.Fetch(serverId.Value).ConfigureAwait(false);
            }
            catch (FennofenApiException e) when (fromRemote && (e.IsOutOfReach || e.ErrorType == FennofenApiException.ErrorEnum.ItemNotFound))
            {
                // Out of reach: the item as stored on the device (or null); unknown to the server: null.
                return e.IsOutOfReach ? _store.FindByServerId(serverId.Value) : null;
            }
        }

        public async Task<Item> GetByAvailableId(int id, int serverId) =>
            await Task.Run(() => (id > 0 ? _store.Find(id) : null) ?? _store.FindByServerId(serverId)).ConfigureAwait(false)
            ?? await GetByServerId(serverId).ConfigureAwait(false);

        /// <summary>
        /// A new item has no server copy, so it is read again from the device; any other item is
        /// fetched anew.
        /// </summary>
        public Task<Item> GetUpdatedItem(Item item) => item.IsNew ? Task.FromResult(_store.Find(item.Id)) : _store.Fetch(item.ServerId);

        public Task<Item> GetUpdatedItemByServerId(int serverId) => _store.Fetch(serverId);

        public async Task<ItemType> GetItemType(int serverId)
        {
            var item = await GetByServerId(serverId).ConfigureAwait(false);
            // The item type comes from the item's list, looked up by the server list id.
            return (await _listService.GetListByServerListId(item.ListId).ConfigureAwait(false)).ItemType;
        }

        /// <summary>The items of a list: from the server (through the list's filter and sorting) and stored, or as stored.</summary>
        public async Task<List<Item>> GetListItems(string listId, bool fromServer)
        {
            // The list id is converted to the server's numeric id before it is used for filtering
            // or in the address.
            var serverListId = listId.ToRemoteListId();
            var local = await Task.Run(() => _store.Where(i => i.ListId == serverListId)).ConfigureAwait(false);
            // Stored items are used only when the server is not asked for and at least one item is
            // stored; an empty local result always goes to the server.
            if (!fromServer && local.Count > 0)
            {
                return local;
            }

            var items = new List<Item>();
            // Pages of 100 are read from page 1 upward, and each item is stored as it arrives.
            for (var page = 1; ; page++)
            {
                var result = await _store.Rest.Get<PagedResultDTO<ItemDTO>>($"lists/{serverListId}/items?page={page}&pageSize=100").ConfigureAwait(false);
                items.AddRange(result.Data.Select(_store.Store));
                // A total of 250 ends after page 3 (100 + 100 + 50). The empty-page test ends the
                // loop when the server returns fewer items than its total.
                if (items.Count >= result.Paging.TotalRecordCount || result.Data.Count == 0)
                {
                    return items;
                }
            }
        }

        public async Task<List<Item>> GetChildItems(Item parent, int listId, bool fromRemote, bool includeNested)
        {
            List<Item> children;
            // Only a synced parent can be asked of the server; a new parent uses the stored
            // children.
            if (fromRemote && !parent.IsNew)
            {
                var dtos = await _store.Rest.Get<List<ItemDTO>>($"items/{parent.ServerId}/children?listId={listId}").ConfigureAwait(false);
                children = dtos.Select(_store.Store).ToList();
            }
            else
            {
                // Stored children match by the parent's device Id and the list.
                children = await Task.Run(() => _store.Where(i => i.ParentId == parent.Id && i.ListId == listId)).ConfigureAwait(false);
            }

            if (includeNested)
            {
                // Grandchildren are always read from the device, one level deep, by each child's
                // device Id, even when the children came from the server.
                children.ForEach(c => c.ChildItems = _store.Where(i => i.ParentId == c.Id));
            }

            return children;
        }

        /// <summary>The children the server holds for a synced parent (as GetTabInfo loads them; offline GetTabInfo counts those stored); for a deleted parent, those stored on the device.</summary>
        public async Task<int> GetChildItemsCount(int parentItemId, int childListId)
        {
            try
            {
                return (await GetTabInfo(parentItemId, childListId).ConfigureAwait(false)).NumberOfChildItems;
            }
            catch (FennofenApiException e) when (e.ErrorType == FennofenApiException.ErrorEnum.ItemNotFound)
            {
                // Only ItemNotFound falls back to counting stored rows; other errors propagate.
                return await _store.Local<Item, int>(c => c.Table<Item>().Count(i => i.ParentId == parentItemId && i.ListId == childListId)).ConfigureAwait(false);
            }
        }

        public async Task<TabInfo> GetTabInfo(int itemId, int listId)
        {
            // An unknown id throws ItemNotFound, which GetChildItemsCount catches.
            var parent = await GetById(itemId).ConfigureAwait(false) ?? throw new FennofenApiException(FennofenApiException.ErrorEnum.ItemNotFound);
            List<Item> children;
            try
            {
                // A synced parent asks the server, and a new parent reads the device.
                children = await GetChildItems(parent, listId, !parent.IsNew, false).ConfigureAwait(false);
            }
            catch (FennofenApiException e) when (e.IsOutOfReach)
            {
                // Out of reach: the children stored on the device, as GetChildItemsCount counts them.
                children = await GetChildItems(parent, listId, false, false).ConfigureAwait(false);
            }

            return new TabInfo { ListId = listId, NumberOfChildItems = children.Count };
        }

        /// <summary>An item is locked while changes of it wait in the queue.</summary>
        public Task<bool> IsItemLocked(int itemId) => Task.FromResult(_store.Jobs.HasJobsInQueue(itemId));

        /// <summary>
        /// An unknown item counts as read-only.
        /// </summary>
        public async Task<bool> IsItemReadOnly(int itemId) => (await GetById(itemId).ConfigureAwait(false))?.IsReadOnly ?? true;

        public Task<List<Item>> SearchAndFilterItemsLocally(List<Item> items, string searchText, FilterModel filter, bool isExternal) =>
            Task.FromResult((items ?? new List<Item>()).Where(i => (isExternal || ItemStore.Matches(i, searchText)) && ItemStore.Matches(i, filter)).ToList());

        /// <summary>The address of a smart list the server makes of the items that hold the text.</summary>
        public async Task<string> GetGlobalSearchSmartList(string searchText) =>
            (await _store.Rest.Post<SearchList>($"search?searchText={Uri.EscapeDataString(searchText ?? string.Empty)}", null).ConfigureAwait(false)).Url;

        /// <summary>The server's pin images, kept on the device for when it is offline.</summary>
        public async Task<List<CustomPinEntity>> GetCustomPinIcons()
        {
            try
            {
                // Images that are not PNG get 0 for both sizes.
                var pins = (await _store.Rest.Get<List<CustomMapMarkerDTO>>("map/markers").ConfigureAwait(false))
                    .Select(m => CustomPinEntity.FromDto(m, PngSize(m.Image, 16), PngSize(m.Image, 20))).ToList();
                // InsertOrReplace replaces rows with the same primary key, so a refresh overwrites
                // instead of duplicating. The sum is the number of rows written.
                await _store.Local<CustomPinEntity, int>(c => pins.Sum(p => c.InsertOrReplace(p))).ConfigureAwait(false);
                return pins;
            }
            catch (FennofenApiException e) when (e.ErrorType == FennofenApiException.ErrorEnum.NetworkConnection)
            {
                // Only a network error falls back, and the result is empty when the server was
                // never read; any other error reaches the caller.
                return await _store.Local<CustomPinEntity, List<CustomPinEntity>>(c => c.Table<CustomPinEntity>().ToList()).ConfigureAwait(false);
            }
        }

        /// <summary>Creates the item on the server; without a connection on the device, queued for the server.</summary>
        public IObservable<Item> CreateItem(ListEntity list, ListEntity smartList, List<IProperty> properties) => Observable.FromAsync(async () =>
        {
            // The screen's fields are converted once and used on both paths.
            var fields = properties.ToItemProperties().ToList();
            Item item;
            try
            {
                item = await Create(list.ServerListId, null, fields).ConfigureAwait(false);
            }
            catch (FennofenApiException e) when (e.IsOutOfReach)
            {
                // Any out-of-reach error from the server call makes a device item that is queued
                // for creation.
                item = await Queue(new Item { ListId = list.ServerListId, ListName = list.Label, WorkspaceName = list.Workspace, Properties = fields }).ConfigureAwait(false);
            }

            // Set on both paths, so the caller can tell the item was just created.
            item.IsNewItemCreated = true;
            return item;
        });

        /// <summary>Creates the item on the server (under the parent when given) and stores it.</summary>
        public async Task<Item> Create(int serverListId, int? parentServerId, IEnumerable<ItemProperty> properties)
        {
            // Null properties are skipped.
            var request = new ItemUpdateRequest { Properties = properties.Where(p => p != null).Select(p => p.ToDto()).ToList() };
            // Parent server id 31 gives "?parentItemId=31"; no parent gives no query.
            var query = parentServerId.HasValue ? $"?parentItemId={parentServerId}" : string.Empty;
            // Stored from the server's answer, so the returned Item has its device Id.
            return _store.Store(await _store.Rest.Post<ItemDTO>($"lists/{serverListId}/items{query}", request).ConfigureAwait(false));
        }

        /// <summary>Stores an item made on the device and queues its creation on the server.</summary>
        public async Task<Item> Queue(Item item)
        {
            // The title comes from the value of field sf2 through ItemStore.Text.
            item.Title = ItemStore.Text(item.GetProperty("sf2")?.Value);
            item.SyncStatus = SyncStatus.NotSynced;
            // Save runs before the job is added, so the job gets the device Id that the save
            // assigns.
            _store.Save(item);
            await _store.Jobs.Add(new JobInfo { JobType = JobType.CreateItem, ItemId = item.Id, DisplayTitle = item.Title }).ConfigureAwait(false);
            return item;
        }

        /// <summary>Queues the deletion on the server and then on the device.</summary>
        public Task TriggerDeleteItem(Item item) => _store.Jobs.Add(new JobInfo { JobType = JobType.DeleteItem, ItemId = item.Id, DisplayTitle = item.Title });

        public async Task SaveItemProperty(PropertyUpdateRequest request)
        {
            // An unknown item id throws ItemNotFound; otherwise the single change goes through
            // UpdateFields.
            var item = await GetById(request.ItemId).ConfigureAwait(false) ?? throw new FennofenApiException(FennofenApiException.ErrorEnum.ItemNotFound);
            await _store.UpdateFields(item, new[] { ToChange(request) }).ConfigureAwait(false);
        }

        public async Task<ItemProperty> UpdateItemProperty(int itemId, string propertyId)
        {
            // Refreshes from the server (or keeps the stored item when out of reach) and returns
            // the field, or null.
            var item = await GetById(itemId, true).ConfigureAwait(false);
            return item?.GetProperty(propertyId);
        }

        /// <summary>Stores the comment and sends it; without a connection it waits on the device (CreateItemAttachment sends it later).</summary>
        public async Task SaveComment(Comment comment)
        {
            // Inserting a new comment gives it the Id that SendComment then looks up.
            await _store.Local<Comment, int>(c => comment.Id == 0 ? c.Insert(comment) : c.Update(comment)).ConfigureAwait(false);
            try
            {
                // Out-of-reach errors are swallowed, so the comment stays stored and unsent; other
                // errors reach the caller after the comment is saved.
                await SendComment(comment.Id).ConfigureAwait(false);
            }
            catch (FennofenApiException e) when (e.IsOutOfReach)
            {
            }
        }

        /// <summary>Sends a stored comment the server does not have yet; false when there is no such comment.</summary>
        public async Task<bool> SendComment(int commentId)
        {
            var comment = await _store.Local<Comment, Comment>(c => c.Find<Comment>(commentId)).ConfigureAwait(false);
            if (comment == null)
            {
                return false;
            }

            // A comment that has a ServerId is not posted again, so calling this twice posts once.
            if (comment.ServerId == null)
            {
                var item = await GetById(comment.ItemId).ConfigureAwait(false) ?? throw new FennofenApiException(FennofenApiException.ErrorEnum.ItemNotFound);
                var saved = await _store.Rest.Post<CommentDTO>($"items/{item.ServerId}/comments", new CommentDTO { Description = comment.Description, PersonToNotifyId = comment.PersonIdToNotify })
                    .ConfigureAwait(false);
                (comment.ServerId, comment.CreatedBy, comment.CreationDate) = (saved.Id, saved.CreatedBy, saved.CreationDate);
                // The server's id, author and date are written back, which makes later calls skip
                // the comment.
                await _store.Local<Comment, int>(c => c.Update(comment)).ConfigureAwait(false);
            }

            return true;
        }

        public Task<Attachment> SaveNewAttachment(int itemId, string path, string description, int attachmentId = 0, string propertyId = null) =>
            _attachments.Upload(itemId, path, description, attachmentId, propertyId);

        public async Task<List<Attachment>> SaveMultipleAttachments(int itemId, List<MediaFile> files, string propertyId)
        {
            var saved = new List<Attachment>();
            foreach (var file in files ?? new List<MediaFile>())
            {
                // Each file is moved into the attachments folder and then recorded. Files are
                // handled one after another; a failure stops the rest but keeps the ones already
                // saved.
                saved.Add(await _attachments.Upload(itemId, _attachments.MoveImageToAttachmentsFolder(file.Path), null, 0, propertyId).ConfigureAwait(false));
            }

            return saved;
        }

        public Task TriggerDeleteAttachment(int itemId, Attachment attachment, string propertyId)
        {
            // The item and the field are set before queueing, so the delete job's data carries
            // them; a null propertyId keeps the attachment's own field.
            attachment.ItemId = itemId;
            attachment.CustomFieldId = propertyId ?? attachment.CustomFieldId;
            return _attachments.QueueDelete(attachment);
        }

        public async Task<IReadOnlyCollection<IProperty>> GetScriptParameters(int listScriptId, Item item)
        {
            // Parameters are requested under the item's server list id.
            var response = await _store.Rest.Get<ScriptParameterResponse>($"lists/{item.ListId}/scripts/{listScriptId}/parameters").ConfigureAwait(false);
            return Fields(response);
        }

        /// <summary>Runs the list's script for the item and writes the fields it returns; false while it already runs for the item.</summary>
        public async Task<bool> TryExecuteActionButton(Item item, ActionButtonWithParameters actionButtonWithParameters)
        {
            var key = $"{item.Id}_{actionButtonWithParameters.ActionButton.ListScriptId}";
            if (!_runningScripts.TryAdd(key, true))
            {
                return false;
            }

            try
            {
                // The script receives the item under the name "Item".
                var changes = await _scripts.Run(item.ListId, actionButtonWithParameters, ("Item", item)).ConfigureAwait(false);
                if (changes.Count > 0)
                {
                    // Each returned field becomes a change (Change may ask a picker), and all
                    // changes are written in one call. An unknown field name throws before
                    // anything is written, and an empty result writes nothing.
                    await _store.UpdateFields(item, await Task.WhenAll(changes.Select(c => Change(item, c.Key, c.Value))).ConfigureAwait(false)).ConfigureAwait(false);
                }

                return true;
            }
            finally
            {
                // Frees the key even when the script or the write throws, so the button can run
                // again.
                _runningScripts.TryRemove(key, out _);
            }
        }

        /// <summary>Uploads the files of an attachment parameter and makes their server ids the parameter's value.</summary>
        public async Task UpdateScriptParametersAndUploadFiles(AttachmentScriptParameterData attachmentData, ActionButtonWithParameters actionButtonWithParameters, Item item)
        {
            var ids = new List<int>();
            foreach (var attachment in attachmentData.Attachments)
            {
                // Each file is uploaded at once and reuses the row with the attachment's Id; a
                // missing server id counts as 0. Uploads run one at a time.
                ids.Add((await _attachments.Upload(item.Id, attachment.LocalFilePath, attachment.Description, attachment.Id, null, true).ConfigureAwait(false)).ServerId ?? 0);
            }

            // The parameter is matched by Code. Without a match the files are still uploaded but
            // no parameter changes.
            var parameter = actionButtonWithParameters.ScriptParameters?.FirstOrDefault(p => p.Code == attachmentData.Code);
            if (parameter != null)
            {
                parameter.SelectedValueIds = ids;
                parameter.Value = ids;
            }
        }

        /// <summary>The item's transitions from the server, kept on the device; while the server is out of reach, the kept ones (none for an item never read).</summary>
        public async Task<ItemStateTransitions> GetStateTransitions(Item item)
        {
            ItemTransitionsDTO dto;
            try
            {
                dto = await _store.Rest.Get<ItemTransitionsDTO>($"items/{item.ServerId}/transitions").ConfigureAwait(false);
                // The answer is kept as JSON under the item's server id and replaces any earlier
                // copy.
                await _store.Local<StateTransitionsEntity, int>(c => c.InsertOrReplace(new StateTransitionsEntity { Id = item.ServerId, SerializedTransitions = DtoConfigurator.DtoConverter.DtoToJson(dto) })).ConfigureAwait(false);
            }
            catch (FennofenApiException e) when (e.IsOutOfReach)
            {
                var kept = await _store.Local<StateTransitionsEntity, StateTransitionsEntity>(c => c.Find<StateTransitionsEntity>(item.ServerId)).ConfigureAwait(false);
                dto = kept == null ? new ItemTransitionsDTO() : DtoConfigurator.DtoConverter.JsonToDto<ItemTransitionsDTO>(kept.SerializedTransitions);
            }

            return new ItemStateTransitions
            {
                StateTransitions = (dto.StateTransitionDTOs ?? Enumerable.Empty<StateTransitionDTO>()).Where(t => t.ActionType != StateTransitionActionTypeDTO.Hidden).Select(t => new StateTransition
                {
                    ToItemStatusId = t.Id,
                    ScreenLabel = t.Title,
                    ToItemStatusScreenLabel = t.Title,
                    ActionButtonType = t.ActionType == StateTransitionActionTypeDTO.Secondary ? ActionButtonType.Secondary
                        : t.ActionType == StateTransitionActionTypeDTO.Dismissive ? ActionButtonType.Dismissive : ActionButtonType.Primary,
                    ScriptParameterResponse = Model(t.ScriptParameterResponse)
                }).ToList()
            };
        }

        public async Task<ScriptParametersModel> GetStateTransitionParameters(int itemServerId, string propertyId, int valueId) =>
            Model(await _store.Rest.Get<ScriptParameterResponse>($"items/{itemServerId}/transitions/{valueId}/parameters?propertyId={propertyId}").ConfigureAwait(false));

        public Task<List<string>> GetRequiredFieldsIds(int itemServerId, int? toItemStatusId) =>
            _store.Rest.Get<List<string>>($"items/{itemServerId}/required-fields?toStatusId={toItemStatusId}");

        /// <summary>The audit as the device keeps it (stored with its item).</summary>
        public Task<AuditModel> GetAudit(int auditId) => Task.Run(() => _store.FindAudit(auditId));

        /// <summary>
        /// Turns the request into the same ItemProperty change that SaveAuditAnswer takes.
        /// </summary>
        public Task SaveAuditQuestion(int auditId, PropertyUpdateRequest request) => SaveAuditAnswer(auditId, ToChange(request));

        /// <summary>
        /// Sets the answer (an answer field of one of the audit's questions) on the server and keeps
        /// the audit it answers with; without a connection the answer is set in the kept audit.
        /// </summary>
        public async Task SaveAuditAnswer(int auditId, ItemProperty answer)
        {
            try
            {
                // The server answers with the whole audit, which replaces the kept copy.
                _store.SaveAudit(await _store.Rest.Post<AuditModel>($"audits/{auditId}/answers", answer.ToDto()).ConfigureAwait(false));
            }
            catch (FennofenApiException e) when (e.IsOutOfReach)
            {
                // An audit never kept, or an answer field that none of its questions has, rethrows
                // the original out-of-reach error.
                var audit = _store.FindAudit(auditId) ?? throw e;
                // Questions walks the whole topic tree, so fields of nested topics are found; the
                // first field with the same PropertyId is set.
                var field = Questions(audit.Root).SelectMany(q => q.AnswerFields).FirstOrDefault(f => f.PropertyId == answer.PropertyId) ?? throw e;
                (field.Value, field.ValueId, field.SelectedValueIds) = (answer.Value, answer.ValueId, answer.SelectedValueIds);
                _store.SaveAudit(audit);
            }
        }

        public async Task<IEnumerable<QuestionChildList>> GetQuestionChildLists(Item item, List<QuestionChildrenData> childLists, bool fromRemote)
        {
            var lists = new List<QuestionChildList>();
            foreach (var data in childLists ?? new List<QuestionChildrenData>())
            {
                // Each child list is loaded in turn with the same fromRemote choice.
                var children = await GetChildItems(item, data.ListId, fromRemote, false).ConfigureAwait(false);
                // Without a field factory a child has no properties, and properties the factory
                // cannot map are dropped.
                lists.Add(new QuestionChildList
                {
                    ListId = data.ListId,
                    Title = data.ListName,
                    CanCreate = data.CanCreate,
                    Items = children.Select(c => new QuestionChildItem
                    {
                        ServerId = c.Id, ItemServerId = c.ServerId, Title = c.Title,
                        Properties = _fieldFactory == null ? new List<IProperty>() : c.Properties.Select(_fieldFactory.GetItemField).Where(p => p != null).ToList()
                    }).ToList()
                });
            }

            return lists;
        }

        /// <summary>
        /// A topic's own questions come first, then those of each subtopic, depth first; a null
        /// root gives none.
        /// </summary>
        private static IEnumerable<QuestionModel> Questions(TopicModel topic) =>
            topic == null ? Enumerable.Empty<QuestionModel>() : topic.Questions.Concat(topic.Topics.SelectMany(Questions));

        /// <summary>
        /// Copies only the field id, the item id and the three value forms.
        /// </summary>
        private static ItemProperty ToChange(PropertyUpdateRequest request) => new ItemProperty
        {
            PropertyId = request.PropertyId, ItemId = request.ItemId, Value = request.Value, ValueId = request.ValueId, SelectedValueIds = request.SelectedValueIds
        };

        /// <summary>A script's answer for a field: a number for a select field is the value id (its value the picker's label, as a picker stores it), a list the selected ids.</summary>
        private async Task<ItemProperty> Change(Item item, string propertyId, object value)
        {
            // A field the item lacks aborts the whole script result with a ValidationException.
            var field = item.GetProperty(propertyId) ?? throw new ValidationException($"The script set the unknown field {propertyId}.");
            var change = new ItemProperty { PropertyId = field.PropertyId, ItemId = item.Id, Value = value };
            // A value of 3 gives ValueId 3 and, as Value, the label of picker value 3, or null
            // when the picker has no such value.
            if (field.ItemFieldType == ItemFieldTypeDTO.SingleSelect && value is IConvertible number && !(value is string))
            {
                change.ValueId = Convert.ToInt32(number);
                change.Value = (await _pickers.GetPickerModelAsync(field.PickerId, item.Id).ConfigureAwait(false)).Values.FirstOrDefault(v => v.Id == change.ValueId)?.Label;
            }
            else if (value is IEnumerable<object> many && !(value is string))
            {
                // A list such as [2, 5] gives selected ids 2 and 5; an element that cannot be
                // converted throws.
                change.SelectedValueIds = many.Select(Convert.ToInt32).ToList();
                change.Value = null;
            }

            // Any other value is set as it is.
            return change;
        }

        private ScriptParametersModel Model(ScriptParameterResponse response) => response == null
            ? null
            : new ScriptParametersModel { Title = response.Title, Description = response.Description, Parameters = Fields(response).ToList() };

        private IReadOnlyCollection<IProperty> Fields(ScriptParameterResponse response) =>
            _fieldFactory == null ? new List<IProperty>() : (response?.Parameters ?? new List<ScriptParameterDTO>()).Select(_fieldFactory.GetScriptParameter).Where(p => p != null).ToList();

        /// <summary>Width (offset 16) or height (offset 20) of a PNG image; 0 for anything else.</summary>
        private static double PngSize(byte[] image, int offset) =>
            image != null && image.Length >= 24 && image[1] == 'P' ? (image[offset] << 24) | (image[offset + 1] << 16) | (image[offset + 2] << 8) | image[offset + 3] : 0;

        /// <summary>
        /// The shape of the search answer; only Url is read.
        /// </summary>
        private class SearchList
        {
            public string Url { get; set; }
        }
    }

    /// <summary>
    /// The lists' scripts, downloaded from the server once per loaded profile into the scripting
    /// part's storage and run there: run(context) gets the item or list, "listScriptId" and the
    /// parameters by code, and returns the fields to set ({ sf7: 3 }) or nothing.
    /// </summary>
    public class ListScripts : IScriptApi
    {
        private readonly ItemStore _store;
        private readonly ScriptRunner _runner = new ScriptRunner();
        /// <summary>
        /// The load of the scripts into storage. Concurrent runs share it, so a load runs once per
        /// profile.
        /// </summary>
        private Task _loaded;
        /// <summary>
        /// The profile the scripts were loaded for; when another profile is loaded, the scripts are
        /// loaded again.
        /// </summary>
        private int _profileId;

        public ListScripts(ItemStore store)
        {
            _store = store;
            // The storage is given this object, whose DownloadAll reads every script from the
            // server.
            _runner.ScriptStorage = new ScriptStorage(this);
        }

        public async Task<List<ScriptSource>> DownloadAll() => await _store.Rest.Get<List<ScriptSource>>("scripts").ConfigureAwait(false);

        public async Task<IDictionary<string, object>> Run(int serverListId, ActionButtonWithParameters button, (string Name, object Value) subject)
        {
            // Loading starts again when it never started, when it failed or when another profile
            // is loaded. After a failed load, the next Run retries instead of rethrowing the old
            // error.
            if (_loaded == null || _loaded.IsFaulted || _profileId != _store.Db.ProfileId)
            {
                _profileId = _store.Db.ProfileId;
                _loaded = _runner.ScriptStorage.Init();
            }

            // Awaiting passes a load error to this caller, and a load still running is shared.
            await _loaded.ConfigureAwait(false);
            var context = new ScriptContext { ListId = serverListId };
            // The subject and listScriptId are set first; the button's parameters follow, named by
            // Code, or by ParameterId when Code is null.
            context.ScriptParameters.SetParameter(subject.Name, subject.Value).SetParameter("listScriptId", button.ActionButton.ListScriptId);
            (button.ScriptParameters ?? new List<ScriptParameter>()).ForEach(p => context.ScriptParameters.SetParameter(p.Code ?? p.ParameterId, p.Value));
            // The script runs on the thread pool, so the caller's thread is not held.
            var result = await Task.Run(() => _runner.RunScript(context)).ConfigureAwait(false);
            if (result.HasError)
            {
                // A script error becomes a FennofenException with the script's error as its cause.
                throw new FennofenException(result.Error.Message, result.Error);
            }

            // A result that is not a dictionary, or no result at all, means there are no fields to
            // set.
            return result.Result as IDictionary<string, object> ?? new Dictionary<string, object>();
        }
    }
}
