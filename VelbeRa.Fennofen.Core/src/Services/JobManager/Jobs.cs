using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.RestClient;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.Storage;
using VelbeRa.Fennofen.Core.Synchronization.Jobs.Notifications;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Synchronization.Jobs
{
    /// <summary>
    /// What one kind of job does against the server. Items and attachments are the rows of the
    /// profile's database (Item with its fields in SerializedProperties, Attachment); a job keeps
    /// them in step with what the server answers.
    /// </summary>
    public abstract class Job
    {
        protected ProfileBasedRestClient Rest { get; private set; }
        protected SingleProfileDatabaseService Database { get; private set; }

        public abstract JobType[] Types { get; }

        internal Job Use(ProfileBasedRestClient rest, SingleProfileDatabaseService database)
        {
            Rest = rest;
            Database = database;
            return this;
        }

        /// <summary>Runs the job; what it returns is published to JobCompletedNotifications.</summary>
        public abstract Task<IJobNotification> Execute(JobInfo job);

        /// <summary>After the server refused the job: undoes its local change; what it returns is published.</summary>
        public virtual Task<IJobNotification> OnFailed(JobInfo job, Exception error) => Task.FromResult<IJobNotification>(null);

        /// <summary>The data of a job that replaces a waiting one of the same key; null keeps both.</summary>
        public virtual string Merge(string earlierData, string laterData) => null;

        protected Item LoadItem(int id)
        {
            var item = Database.Run<Item, Item>(c => c.Find<Item>(id)) ?? throw new FennofenException($"The item {id} is not on this device.");
            item.DeserializeProperties();
            return item;
        }

        protected void SaveItem(Item item)
        {
            item.SerializeProperties();
            Database.Run<Item, int>(c => c.Update(item));
        }

        /// <summary>Takes over what the server holds of the item (its id, title and fields).</summary>
        protected static void Apply(Item item, ItemDTO dto)
        {
            var server = dto.ToItem();
            item.ServerId = server.ServerId;
            item.Title = server.Title;
            item.ParentServerId = server.ParentServerId;
            item.IsReadOnly = server.IsReadOnly;
            item.CanDelete = server.CanDelete;
            item.Properties = server.Properties;
            item.Properties.ForEach(p => p.ItemId = item.Id);
            item.LastModified = DateTime.Now;
            item.SyncStatus = SyncStatus.Synchronized;
        }

        protected static int ServerIdOf(Item item) =>
            item.ServerId > 0 ? item.ServerId : throw new FennofenException($"The item '{item.Title}' has not reached the server.");
    }

    /// <summary>The fields a field-update job sends, and their values before the change.</summary>
    public class ItemSynchronizationData
    {
        public List<ItemProperty> Properties { get; set; } = new List<ItemProperty>();
        public List<ItemProperty> Original { get; set; } = new List<ItemProperty>();

        /// <summary>The answers to the parameters of the state transition the change makes, if any.</summary>
        public List<PropertyValue> Parameters { get; set; }
    }

    /// <summary>
    /// Sends changed fields of an item (ItemId: its local id). When the server refuses them, the
    /// stored item gets its values from before the change back and UpdatePropertyFailedJobNotification
    /// hands it to the screens.
    /// </summary>
    public class ItemSynchronizationJob : Job
    {
        public override JobType[] Types => new[] { JobType.ItemSynchronization, JobType.UpdateItemField };

        /// <summary>
        /// The job for changed fields of a stored item, keyed by item and first field ("12_sf7").
        /// original: the fields before the change (by default the item's values: make the job
        /// before the change is applied).
        /// </summary>
        public static JobInfo Create(Item item, IList<ItemProperty> changed, IEnumerable<ItemProperty> original = null, List<PropertyValue> parameters = null) => new JobInfo
        {
            JobType = JobType.ItemSynchronization,
            ItemId = item.Id,
            AlternativeId = item.Id.GetUpdateItemFieldJobId(changed[0].PropertyId),
            DisplayTitle = item.Title,
            SerializedData = JsonConvert.SerializeObject(new ItemSynchronizationData
            {
                Properties = changed.ToList(),
                Original = (original ?? item.Properties).Where(o => changed.Any(p => p.PropertyId == o.PropertyId)).ToList(),
                Parameters = parameters
            })
        };

        public override async Task<IJobNotification> Execute(JobInfo job)
        {
            var data = Data(job.SerializedData);
            var item = LoadItem(job.ItemId);
            var dto = await Rest.Post<ItemDTO>($"items/{ServerIdOf(item)}/fields",
                new { Properties = data.Properties.Select(p => p.ToDto()).ToList(), data.Parameters }).ConfigureAwait(false);
            Apply(item, dto);
            SaveItem(item);
            return new ItemStatusJobNotification { Item = item };
        }

        public override Task<IJobNotification> OnFailed(JobInfo job, Exception error)
        {
            var data = Data(job.SerializedData);
            var item = LoadItem(job.ItemId);
            foreach (var original in data.Original)
            {
                var index = item.Properties.FindIndex(p => p.PropertyId == original.PropertyId);
                if (index >= 0)
                {
                    item.Properties[index] = original;
                }
            }

            SaveItem(item);
            return Task.FromResult<IJobNotification>(new UpdatePropertyFailedJobNotification { OriginalItem = item, PropertyId = data.Properties.FirstOrDefault()?.PropertyId });
        }

        /// <summary>The later values, with the values from before the earlier change.</summary>
        public override string Merge(string earlierData, string laterData)
        {
            var earlier = Data(earlierData);
            var later = Data(laterData);
            later.Properties = earlier.Properties.Where(p => later.Properties.All(l => l.PropertyId != p.PropertyId)).Concat(later.Properties).ToList();
            later.Original = earlier.Original.Concat(later.Original.Where(o => earlier.Original.All(e => e.PropertyId != o.PropertyId))).ToList();
            return JsonConvert.SerializeObject(later);
        }

        private static ItemSynchronizationData Data(string json)
        {
            var data = JsonConvert.DeserializeObject<ItemSynchronizationData>(json ?? "{}") ?? new ItemSynchronizationData();
            data.Properties.Concat(data.Original).ToList().ForEach(p => p.DeserializeObjects());
            return data;
        }
    }

    /// <summary>Creates on the server an item made on the device (ItemId: its local id; a child item under its parent's server id).</summary>
    public class CreateItemJob : Job
    {
        public override JobType[] Types => new[] { JobType.CreateItem, JobType.Sync };

        public override async Task<IJobNotification> Execute(JobInfo job)
        {
            var item = LoadItem(job.ItemId);
            if (item.ParentId.HasValue && item.ParentServerId.GetValueOrDefault() <= 0)
            {
                item.ParentServerId = ServerIdOf(LoadItem(item.ParentId.Value));
            }

            var query = item.ParentServerId > 0 ? $"?parentItemId={item.ParentServerId}" : "";
            var dto = await Rest.Post<ItemDTO>($"lists/{item.ListId}/items{query}",
                new ItemUpdateRequest { Properties = item.Properties.Select(p => p.ToDto()).ToList() }).ConfigureAwait(false);
            Apply(item, dto);
            SaveItem(item);
            item.IsNewItemCreated = true;
            return new CreateItemJobNotification { ListId = item.ListId, Item = item };
        }
    }

    /// <summary>Uploads a stored attachment (AlternativeId: its local id) to its item.</summary>
    public class UploadAttachmentJob : Job
    {
        public override JobType[] Types => new[] { JobType.UploadAttachment, JobType.Upload };

        public override async Task<IJobNotification> Execute(JobInfo job)
        {
            var attachment = Database.Run<Attachment, Attachment>(c => c.Find<Attachment>(int.Parse(job.AlternativeId)))
                             ?? throw new FennofenException("The attachment is no longer on this device.");
            var item = LoadItem(attachment.ItemId);
            var dto = await Rest.Post<AttachmentDTO>($"items/{ServerIdOf(item)}/attachments", new AttachmentUploadRequest
            {
                ItemId = item.ServerId, ListId = item.ListId, Filename = attachment.FileName ?? Path.GetFileName(attachment.LocalFilePath),
                Content = File.ReadAllBytes(attachment.FullSizeImagePath ?? attachment.LocalFilePath), CustomFieldId = attachment.CustomFieldId
            }).ConfigureAwait(false);
            attachment.ServerId = dto.Id;
            Database.Run<Attachment, int>(c => c.Update(attachment));
            return new SaveAttachmentNotification
            {
                ItemId = item.Id, ItemServerId = item.ServerId, AttachmentId = attachment.Id, ServerId = dto.Id, PropertyId = attachment.CustomFieldId
            };
        }
    }

    /// <summary>Downloads an attachment by its server id (AlternativeId) into the attachments folder; DisplayTitle becomes its file name.</summary>
    public class DownloadAttachmentJob : Job
    {
        private readonly IStorageService _storage;

        public DownloadAttachmentJob(IStorageService storage)
        {
            _storage = storage;
        }

        public override JobType[] Types => new[] { JobType.DownloadAttachment };

        public override async Task<IJobNotification> Execute(JobInfo job)
        {
            var file = await Rest.Get<AttachmentUploadRequest>($"attachments/{int.Parse(job.AlternativeId)}").ConfigureAwait(false);
            var name = Path.GetFileName(file.Filename);
            File.WriteAllBytes(Path.Combine(_storage.AttachmentsFolder, name), file.Content ?? new byte[0]);
            job.DisplayTitle = name;
            return null;
        }
    }

    /// <summary>What a delete-attachment job removes (the stored attachment may be gone already).</summary>
    public class DeleteAttachmentData
    {
        public int ItemId { get; set; }
        public int AttachmentId { get; set; }
        public int? ServerId { get; set; }
        public string PropertyId { get; set; }
    }

    public class DeleteAttachmentJob : Job
    {
        public override JobType[] Types => new[] { JobType.DeleteAttachment };

        public override async Task<IJobNotification> Execute(JobInfo job)
        {
            var data = JsonConvert.DeserializeObject<DeleteAttachmentData>(job.SerializedData);
            if (data.ServerId > 0)
            {
                await Rest.Send<object>(HttpMethod.Delete, $"items/{ServerIdOf(LoadItem(data.ItemId))}/attachments/{data.ServerId}", null).ConfigureAwait(false);
            }

            Database.Run<Attachment, int>(c => c.Delete<Attachment>(data.AttachmentId));
            return new DeleteAttachmentNotification { ItemId = data.ItemId, AttachmentId = data.AttachmentId, PropertyId = data.PropertyId };
        }
    }

    /// <summary>Deletes an item (ItemId: its local id) on the server, then on the device.</summary>
    public class DeleteItemJob : Job
    {
        public override JobType[] Types => new[] { JobType.DeleteItem };

        public override async Task<IJobNotification> Execute(JobInfo job)
        {
            var item = LoadItem(job.ItemId);
            if (item.ServerId > 0)
            {
                await Rest.Send<object>(HttpMethod.Delete, $"items/{item.ServerId}", null).ConfigureAwait(false);
            }

            Database.Run<Item, int>(c => c.Delete<Item>(item.Id));
            return new DeleteItemJobNotification { Item = item };
        }
    }

    /// <summary>
    /// Runs a list's script on the server (AlternativeId: the list's id; SerializedData: the
    /// ExecuteScriptRequest): the server sets the fields of the list's items and pushes their updates.
    /// </summary>
    public class ListScriptJob : Job
    {
        public override JobType[] Types => new[] { JobType.Action };

        public override async Task<IJobNotification> Execute(JobInfo job)
        {
            var request = JsonConvert.DeserializeObject<ExecuteScriptRequest>(job.SerializedData);
            await Rest.Post<ExecuteScriptResponse>($"lists/{request.ListId}/scripts/{request.ListScriptId}/execute", request).ConfigureAwait(false);
            return null;
        }
    }
}
