/*
 * Keeps item attachments in step across the profile's database table, the files on the device and
 * the server's REST endpoints. Every row write goes through Save, which copies the object into a
 * plain Attachment row so that the derived kinds ResolveType returns are stored the same way; Save
 * then copies the new Id back. Download fetches the server's copy into a chosen folder.
 * GetAttachmentThumbnails uses it for thumbnails and DownloadAttachment for full files. Upload
 * either posts the file at once or queues an UploadAttachment job. QueueDelete and
 * DeleteAttachment raise the removing notice before anything else, so screens can mark the entry
 * first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Synchronization.Jobs;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services.FileService;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.Storage;
using VelbeRa.Fennofen.Dto;

namespace VelbeRa.Fennofen.Core.Services.AttachmentService
{
    /// <summary>
    /// Attachments of items: their rows in the profile's database, their files in the attachments
    /// folder (images also as thumbnails), uploads to and downloads from the server, deletion, and
    /// the added/removed notices the item screens follow.
    /// </summary>
    public class AttachmentService : IAttachmentService
    {
        private readonly ItemStore _store;
        private readonly IStorageService _storage;
        private readonly IFileService _files;
        private readonly IProfileService _profiles;
        /// <summary>
        /// Upload raises this with the typed attachment after its row is saved.
        /// </summary>
        private readonly Subject<Attachment> _added = new Subject<Attachment>();
        /// <summary>
        /// DeleteAttachment raises this only after the row and both files are gone.
        /// </summary>
        private readonly Subject<Attachment> _removed = new Subject<Attachment>();
        /// <summary>
        /// QueueDelete and DeleteAttachment both raise this after setting IsDeleting and before any
        /// removal.
        /// </summary>
        private readonly Subject<Attachment> _removing = new Subject<Attachment>();

        public AttachmentService(ItemStore store, IStorageService storage, IFileService files, IProfileService profiles)
        {
            _profiles = profiles;
            _store = store;
            _storage = storage;
            _files = files;
        }

        public IObservable<Attachment> OnImageAdded => _added.AsObservable();
        public IObservable<Attachment> OnImageRemoved => _removed.AsObservable();
        public IObservable<Attachment> OnAttachmentRemoving => _removing.AsObservable();

        /// <summary>The item's attachments and comments, newest first; images the device lacks are downloaded as thumbnails first.</summary>
        public async Task<List<Attachment>> GetAttachmentThumbnails(Item item)
        {
            // Rows come through the store's local connection. ResolveType turns each row into its
            // typed kind before AttachmentType is checked.
            var rows = await _store.Local<Attachment, List<Attachment>>(c => c.Table<Attachment>().Where(a => a.ItemId == item.Id).ToList()).ConfigureAwait(false);
            var attachments = new List<Attachment>();
            foreach (var attachment in rows.Select(a => a.ResolveType()))
            {
                // A thumbnail is fetched only for an image that has neither a thumbnail nor a full
                // file on the device and that has a server id to ask for; an image that exists
                // only on the device is left as it is. The new path is saved so later calls find
                // the file.
                if (attachment.AttachmentType == AttachmentType.Image && !_files.Exists(attachment.ThumbnailPath) && !_files.Exists(attachment.LocalFilePath) && attachment.ServerId.HasValue)
                {
                    attachment.ThumbnailPath = await Download(attachment, _storage.ThumbnailsFolder, CancellationToken.None).ConfigureAwait(false);
                    await Save(attachment).ConfigureAwait(false);
                }

                // Falls back to the full file so the list always has a path to show. For example,
                // a picked image not yet sent has no thumbnail, so its LocalFilePath is shown;
                // this fallback is never saved.
                attachment.ThumbnailPath = _files.Exists(attachment.ThumbnailPath) ? attachment.ThumbnailPath : attachment.LocalFilePath;
                attachment.CanDelete = true;
                attachment.CanAnnotate = attachment.AttachmentType == AttachmentType.Image;
                attachments.Add(attachment);
            }

            // Comments join the same list, so one ordering by CreationDate interleaves them with
            // the files.
            attachments.AddRange(await Comments(item).ConfigureAwait(false));
            return attachments.OrderByDescending(a => a.CreationDate).ToList();
        }

        public async Task<Attachment> GetAttachmentById(int attachmentId) =>
            (await _store.Local<Attachment, Attachment>(c => c.Find<Attachment>(attachmentId)).ConfigureAwait(false))?.ResolveType();

        /// <summary>Fetches the file into the attachments folder (once) and records where it is.</summary>
        public async Task DownloadAttachment(Attachment attachment, CancellationToken cancellationToken)
        {
            // A file already on the device ends the call without touching IsBusy or the row.
            if (_files.Exists(attachment.LocalFilePath))
            {
                return;
            }

            // The finally block clears IsBusy even when the request fails or is cancelled; the
            // exception still reaches the caller.
            attachment.IsBusy = true;
            try
            {
                attachment.LocalFilePath = await Download(attachment, _storage.AttachmentsFolder, cancellationToken).ConfigureAwait(false);
                // After a download, the full-size view and the local file are the same path.
                attachment.FullSizeImagePath = attachment.LocalFilePath;
                await Save(attachment).ConfigureAwait(false);
            }
            finally
            {
                attachment.IsBusy = false;
            }
        }

        /// <summary>Deletes the attachment's row and files on the device; the server's copy goes with the delete job QueueDelete queued.</summary>
        public async Task DeleteAttachment(Attachment attachment)
        {
            attachment.IsDeleting = true;
            _removing.OnNext(attachment);
            // The row goes first, then both files. A failing database delete leaves the files in
            // place and raises no removed notice.
            await _store.Local<Attachment, int>(c => c.Delete<Attachment>(attachment.Id)).ConfigureAwait(false);
            _files.Delete(attachment.LocalFilePath);
            _files.Delete(attachment.ThumbnailPath);
            _removed.OnNext(attachment);
        }

        public string MoveImageToAttachmentsFolder(string path)
        {
            var folder = _storage.AttachmentsFolder;
            // The path is returned as it is when its directory already is the attachments folder.
            // The folder's trailing separator is trimmed, so ".../Attachments/" and
            // ".../Attachments" compare equal. The comparison is ordinal, so a difference in
            // letter case counts as another folder and the file is moved.
            return string.Equals(Path.GetDirectoryName(Path.GetFullPath(path)), Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar), StringComparison.Ordinal)
                ? path
                : _files.Move(path, folder);
        }

        /// <summary>
        /// Records the file as an attachment of the item (or fills the row attachmentId names) and
        /// queues its upload; with now, uploads it at once and gives it its server id.
        /// </summary>
        public async Task<Attachment> Upload(int itemId, string path, string description, int attachmentId = 0, string propertyId = null, bool now = false)
        {
            // Checked before any lookup, so a missing file fails with a ValidationException and
            // leaves no row and no job.
            if (!_files.Exists(path))
            {
                throw new ValidationException($"The file {path} does not exist.");
            }

            // Find takes the device id. An unknown item aborts the call before the attachment is
            // touched.
            var item = _store.Find(itemId) ?? throw new FennofenApiException(FennofenApiException.ErrorEnum.ItemNotFound);
            // A positive attachmentId reuses that row if it still exists. Otherwise (zero,
            // negative or not found) a new row is made with the current profile's user name and
            // local time; with now, both are replaced by the server's values.
            var attachment = (attachmentId > 0 ? await GetAttachmentById(attachmentId).ConfigureAwait(false) : null) ?? new Attachment { CreationDate = DateTime.Now, CreatedBy = _profiles.CurrentProfile?.UserInfo?.Name };
            attachment.ItemId = item.Id;
            attachment.LocalFilePath = path;
            attachment.FullSizeImagePath = path;
            attachment.FileName = Path.GetFileName(path);
            // A null description or propertyId keeps what a reused row already had.
            attachment.Description = description ?? attachment.Description;
            attachment.CustomFieldId = propertyId ?? attachment.CustomFieldId;
            if (now)
            {
                // The file's bytes are posted under the item's server id. A failure propagates
                // before anything is saved, so nothing is recorded on the device.
                var uploaded = await _store.Rest.Post<AttachmentDTO>($"items/{item.ServerId}/attachments", new AttachmentUploadRequest
                {
                    ItemId = item.ServerId, ListId = item.ListId, Filename = attachment.FileName, Content = await _files.ReadAllBytes(path).ConfigureAwait(false),
                    CustomFieldId = attachment.CustomFieldId
                }).ConfigureAwait(false);
                attachment.ServerId = uploaded.Id;
                attachment.CreatedBy = uploaded.CreatedBy;
                attachment.CreationDate = uploaded.CreationDate;
            }

            // Saved on both paths. Save assigns the Id that the queued job refers to, so it must
            // run before the job is added.
            await Save(attachment).ConfigureAwait(false);
            if (!now)
            {
                // The job keeps only device ids: AlternativeId is the attachment Id in invariant
                // form, so 42 becomes "42".
                await _store.Jobs.Add(new JobInfo
                {
                    JobType = JobType.UploadAttachment, ItemId = item.Id, AlternativeId = attachment.Id.ToString(CultureInfo.InvariantCulture), DisplayTitle = attachment.FileName
                }).ConfigureAwait(false);
            }

            var typed = attachment.ResolveType();
            // The notice and the return value carry the typed kind, with the thumbnail falling
            // back to the uploaded path.
            typed.ThumbnailPath = _files.Exists(typed.ThumbnailPath) ? typed.ThumbnailPath : path;
            _added.OnNext(typed);
            return typed;
        }

        /// <summary>Marks the attachment as going and queues its deletion on the server and the device.</summary>
        public Task QueueDelete(Attachment attachment)
        {
            // Only marks and notifies; the row and the files stay until the job runs.
            attachment.IsDeleting = true;
            _removing.OnNext(attachment);
            // The delete_ prefix keeps AlternativeId apart from the upload job's plain id for the
            // same attachment ("delete_42" against "42"). ServerId in the job data stays null for
            // an attachment that was never uploaded.
            return _store.Jobs.Add(new JobInfo
            {
                JobType = JobType.DeleteAttachment, ItemId = attachment.ItemId, AlternativeId = "delete_" + attachment.Id, DisplayTitle = attachment.DisplayText,
                SerializedData = JsonConvert.SerializeObject(new DeleteAttachmentData { ItemId = attachment.ItemId, AttachmentId = attachment.Id, ServerId = attachment.ServerId, PropertyId = attachment.CustomFieldId })
            });
        }

        /// <summary>The item's comments as feed entries; their ids are negated, as the feed finds and removes attachments by id and comment rows count their own ids.</summary>
        public Task<List<CommentAttachment>> Comments(Item item) => _store.Local<Comment, List<CommentAttachment>>(c => c.Table<Comment>().Where(m => m.ItemId == item.Id).ToList()
            .Select(m => new CommentAttachment { Id = -m.Id, ServerId = m.ServerId, ItemId = m.ItemId, Description = m.Description, CreatedBy = m.CreatedBy, CreationDate = m.CreationDate, MimeType = "comment" })
            .ToList());

        private async Task<string> Download(Attachment attachment, string folder, CancellationToken cancellationToken)
        {
            // The item supplies the server id of the owner, and the attachment's own ServerId
            // names the file.
            var item = _store.Find(attachment.ItemId) ?? throw new FennofenApiException(FennofenApiException.ErrorEnum.ItemNotFound);
            var file = await _store.Rest.Get<AttachmentUploadRequest>($"items/{item.ServerId}/attachments/{attachment.ServerId}", cancellationToken).ConfigureAwait(false);
            // The name is prefixed with the server id, so server id 15 with photo.jpg gives
            // 15_photo.jpg. GetFileName drops any directory part in the server's name, and the
            // stored FileName is used when the server sends none.
            var path = Path.Combine(folder, $"{attachment.ServerId}_{Path.GetFileName(file.Filename ?? attachment.FileName)}");
            // Missing content writes an empty file instead of failing.
            await _files.WriteAllBytes(path, file.Content ?? new byte[0]).ConfigureAwait(false);
            return path;
        }

        /// <summary>Stored always as the base row, whatever kind the object is.</summary>
        private Task<int> Save(Attachment attachment) => _store.Local<Attachment, int>(c =>
        {
            // Only the listed columns are copied, so flags such as IsBusy, CanDelete or IsDeleting
            // are not written here.
            var row = new Attachment
            {
                Id = attachment.Id, ServerId = attachment.ServerId, ItemId = attachment.ItemId, CustomFieldId = attachment.CustomFieldId, LocalFilePath = attachment.LocalFilePath,
                FullSizeImagePath = attachment.FullSizeImagePath, FileName = attachment.FileName, MimeType = attachment.MimeType, CreatedBy = attachment.CreatedBy,
                CreationDate = attachment.CreationDate, ThumbnailPath = attachment.ThumbnailPath, Description = attachment.Description
            };
            // Id 0 means a new row: Insert sets the row's Id, which is copied back to the caller's
            // object next. Any other Id updates that row. The result is the affected row count.
            var count = row.Id == 0 ? c.Insert(row) : c.Update(row);
            attachment.Id = row.Id;
            return count;
        });
    }
}
