using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.Synchronization;
using VelbeRa.Fennofen.Core.Services.AttachmentService;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Services.UpdateService
{
    /// <summary>
    /// Changes made on the item screens: stored on the device and sent to the server at once
    /// (kept as not synchronised when there is no connection, undone when the server refuses).
    /// </summary>
    public class UpdateService : IUpdateService
    {
        private readonly ItemStore _store;
        private readonly IItemService _itemService;
        private readonly IAttachmentService _attachments;

        public UpdateService(ItemStore store, IItemService itemService, IAttachmentService attachments)
        {
            _store = store;
            _itemService = itemService;
            _attachments = attachments;
        }

        public Task UpdateItemField(IProperty property) => Update(property.ItemId ?? 0, property.ToItemPropertyModel());

        public Task UpdateItemField(PropertyUpdateRequest request) => Update(request.ItemId, new ItemProperty
        {
            PropertyId = request.PropertyId, ItemId = request.ItemId, Value = request.Value, ValueId = request.ValueId, SelectedValueIds = request.SelectedValueIds
        }, request.Parameters);

        /// <summary>An answer is set in the audit; an attachment answer is uploaded to the audit item.</summary>
        public async Task UpdateAuditQuestion(int auditId, IProperty property, bool isAttachment)
        {
            if (isAttachment && property.Value is string path && !string.IsNullOrEmpty(path))
            {
                await _itemService.SaveNewAttachment(property.ItemId ?? 0, path, null, 0, property.PropertyId).ConfigureAwait(false);
                return;
            }

            await Items.SaveAuditAnswer(auditId, property.ToItemPropertyModel()).ConfigureAwait(false);
        }

        /// <summary>Sends a comment, or queues the upload of an attachment, the device recorded before (by its local id).</summary>
        public async Task CreateItemAttachment(UploadAttachmentData data)
        {
            if (await Items.SendComment(data.AttachmentId).ConfigureAwait(false))
            {
                return;
            }

            var attachment = await _attachments.GetAttachmentById(data.AttachmentId).ConfigureAwait(false)
                             ?? throw new ValidationException($"There is no attachment {data.AttachmentId}.");
            await _itemService.SaveNewAttachment(data.ItemId, attachment.LocalFilePath, data.Description, attachment.Id, attachment.CustomFieldId).ConfigureAwait(false);
        }

        /// <summary>Creates the child item on the device under its parent and queues it for the server; returns its local id.</summary>
        public async Task<int> CreateNewChildItem(int childListServerId, string title, int parentItemId, int parentItemServerId, ItemUpdateRequest request)
        {
            var properties = (request?.Properties ?? new List<ItemPropertyDTO>()).Select(p => p.ToItemProperty()).ToList();
            if (!string.IsNullOrEmpty(title) && properties.All(p => p.PropertyId != "sf2"))
            {
                properties.Add(new ItemProperty { PropertyId = "sf2", Value = title });
            }

            var parent = await _itemService.GetByAvailableId(parentItemId, parentItemServerId).ConfigureAwait(false)
                         ?? throw new FennofenApiException(FennofenApiException.ErrorEnum.ItemNotFound);
            var item = await Items.Queue(new Item
            {
                ListId = childListServerId, ParentId = parent.Id, ParentServerId = parent.IsNew ? (int?)null : parent.ServerId, Properties = properties
            }).ConfigureAwait(false);
            return item.Id;
        }

        private ItemService.ItemService Items => (ItemService.ItemService)_itemService;

        private async Task Update(int itemId, ItemProperty change, List<PropertyValue> parameters = null)
        {
            var item = await _itemService.GetById(itemId).ConfigureAwait(false) ?? throw new FennofenApiException(FennofenApiException.ErrorEnum.ItemNotFound);
            await _store.UpdateFields(item, new[] { change }, parameters).ConfigureAwait(false);
        }
    }
}
