using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.RestClient;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Core.Synchronization.Jobs;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Services.ItemService
{
    /// <summary>
    /// The items of the active profile: kept in its SQLite database (with their comments and
    /// attachments) and read from and written to the server. Shared by the item, update, search and
    /// map services.
    /// </summary>
    public class ItemStore
    {
        public ItemStore(IDatabaseService database, IProfileBasedRestClient restClient, IJobManager jobManager)
        {
            Db = (SingleProfileDatabaseService)database;
            Rest = (ProfileBasedRestClient)restClient;
            Jobs = jobManager;
        }

        public SingleProfileDatabaseService Db { get; }
        public ProfileBasedRestClient Rest { get; }

        /// <summary>The queue that takes the device's changes to the server.</summary>
        public IJobManager Jobs { get; }

        /// <summary>Runs the work on the profile's database off the caller's thread.</summary>
        public Task<TResult> Local<T, TResult>(Func<SQLiteConnection, TResult> work) => Task.Run(() => Db.Run<T, TResult>(work));

        public Item Find(int id) => Loaded(Db.Run<Item, Item>(c => c.Find<Item>(id)));

        public Item FindByServerId(int serverId) =>
            serverId <= 0 ? null : Loaded(Db.Run<Item, Item>(c => c.Table<Item>().Where(i => i.ServerId == serverId).FirstOrDefault()));

        public List<Item> Where(System.Linq.Expressions.Expression<Func<Item, bool>> predicate) =>
            Db.Run<Item, List<Item>>(c => c.Table<Item>().Where(predicate).ToList()).Select(Loaded).ToList();

        /// <summary>Writes the item (with its fields) as a new row, or over its row.</summary>
        public Item Save(Item item)
        {
            item.SerializeProperties();
            Db.Run<Item, int>(c => item.Id == 0 ? c.Insert(item) : c.Update(item));
            return item;
        }

        public void Delete(Item item) => Db.Run<Item, int>(c =>
            c.Execute("DELETE FROM Item WHERE Id = ? OR ParentId = ?", item.Id, item.Id));

        /// <summary>
        /// Stores an item as the server sent it: over the row of the same server id (keeping its
        /// local id and files), under its parent's local id, with its comments and attachments.
        /// </summary>
        public Item Store(ItemDTO dto)
        {
            var item = dto.ToItem();
            var existing = FindByServerId(dto.Id);
            item.Id = existing?.Id ?? 0;
            item.ParentId = (item.ParentServerId.HasValue ? FindByServerId(item.ParentServerId.Value)?.Id : null) ?? existing?.ParentId;
            item.LastModified = DateTime.Now;
            Save(item);
            if (dto.Audit != null)
            {
                SaveAudit(dto.Audit);
            }

            Db.Run<Comment, int>(c => c.Execute("DELETE FROM Comment WHERE ItemId = ? AND ServerId IS NOT NULL", item.Id));
            Db.Run<Comment, int>(c => c.InsertAll((dto.Comments ?? new List<CommentDTO>()).Select(m => new Comment
            {
                ServerId = m.Id, ItemId = item.Id, Description = m.Description, CreatedBy = m.CreatedBy, CreationDate = m.CreationDate, PersonIdToNotify = m.PersonToNotifyId
            })));

            var attachments = dto.Attachments ?? new List<AttachmentDTO>();
            var serverIds = attachments.Select(a => (int?)a.Id).ToList();
            Db.Run<Attachment, int>(c =>
            {
                var known = c.Table<Attachment>().Where(a => a.ItemId == item.Id).ToList();
                known.Where(a => a.ServerId.HasValue && !serverIds.Contains(a.ServerId)).ToList().ForEach(a => c.Delete<Attachment>(a.Id));
                return c.InsertAll(attachments.Where(a => known.All(k => k.ServerId != a.Id)).Select(a => new Attachment
                {
                    ServerId = a.Id, ItemId = item.Id, FileName = a.Filename, CreatedBy = a.CreatedBy, CreationDate = a.CreationDate,
                    CustomFieldId = a.CustomFieldId?.ToString(CultureInfo.InvariantCulture)
                }), typeof(Attachment));
            });
            return item;
        }

        public void SaveAudit(AuditModel audit) =>
            Db.Run<AuditEntity, int>(c => c.InsertOrReplace(new AuditEntity { Id = audit.Id, SerializedQuestions = DtoConfigurator.DtoConverter.DtoToJson(audit) }));

        public AuditModel FindAudit(int auditId)
        {
            var entity = Db.Run<AuditEntity, AuditEntity>(c => c.Find<AuditEntity>(auditId));
            return entity == null ? null : DtoConfigurator.DtoConverter.JsonToDto<AuditModel>(entity.SerializedQuestions);
        }

        /// <summary>Reads the item again from the server and stores it.</summary>
        public async Task<Item> Fetch(int serverId) => Store(await Rest.Get<ItemDTO>($"items/{serverId}").ConfigureAwait(false));

        /// <summary>
        /// Changes fields of the item on the device and queues the change for the server (whose
        /// answer replaces the item, or whose refusal undoes the change). An item the server does
        /// not have yet takes its fields along when it is created.
        /// </summary>
        public async Task<Item> UpdateFields(Item item, IList<ItemProperty> changes, List<PropertyValue> parameters = null)
        {
            var original = JsonConvert.DeserializeObject<List<ItemProperty>>(JsonConvert.SerializeObject(item.Properties));
            foreach (var change in changes)
            {
                var field = item.GetProperty(change.PropertyId) ?? throw new ValidationException($"The item has no field {change.PropertyId}.");
                field.Value = change.Value;
                field.ValueId = change.ValueId;
                field.SelectedValueIds = change.SelectedValueIds;
                field.SelectedExternalIds = change.SelectedExternalIds;
                field.LocationValue = change.LocationValue;
            }

            item.SyncStatus = SyncStatus.NotSynced;
            Save(item);
            if (!item.IsNew)
            {
                await Jobs.Add(ItemSynchronizationJob.Create(item, changes, original, parameters)).ConfigureAwait(false);
            }

            return item;
        }

        /// <summary>True when a field's text holds the search text (an empty text matches all).</summary>
        public static bool Matches(Item item, string search) =>
            string.IsNullOrWhiteSpace(search)
            || (item.Title ?? string.Empty).IndexOf(search.Trim(), StringComparison.OrdinalIgnoreCase) >= 0
            || item.Properties.Any(p => Text(p.Value).IndexOf(search.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// Every criterion with a value holds: selections share an id with the field's, a value
        /// id is the field's, a number is equal and a text is contained.
        /// </summary>
        public static bool Matches(Item item, FilterModel filter) => (filter?.Criteria ?? new List<ItemProperty>()).All(c =>
        {
            var p = item.GetProperty(c.PropertyId);
            var mine = (p?.SelectedValueIds ?? new List<int>()).Concat(p?.ValueId.HasValue == true ? new[] { p.ValueId.Value } : new int[0]);
            if (c.SelectedValueIds?.Count > 0)
            {
                return mine.Intersect(c.SelectedValueIds).Any();
            }

            if (c.ValueId.HasValue)
            {
                return mine.Contains(c.ValueId.Value);
            }

            var wanted = Text(c.Value);
            var text = Text(p?.Value);
            return wanted.Length == 0
                   || (double.TryParse(wanted, NumberStyles.Float, CultureInfo.InvariantCulture, out var a) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var b)
                       ? a == b
                       : text.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0);
        });

        public static string Text(object value) =>
            value is JToken token ? token.ToString(Formatting.None).Trim('"') : Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;

        private static Item Loaded(Item item)
        {
            item?.DeserializeProperties();
            return item;
        }
    }
}
