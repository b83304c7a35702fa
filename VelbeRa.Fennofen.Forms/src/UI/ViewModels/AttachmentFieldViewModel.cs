/*
 * Backs an attachments field on an item form: it picks or captures photos, stores them as
 * attachments and keeps the on-screen list (MediaStore) in step with the property's two id lists,
 * local-only attachment ids and server-side SelectedValueIds. New files go through
 * AddImageAttachment or AddMultipleImageAttachment, which save them against the item when it
 * already has an id or as local database rows otherwise. When the item is saved,
 * UpdateItemProperty writes both id lists back to the item property and, for audits, to the audit
 * question. While the view is shown, job notifications move saved attachments from the local list
 * to the server list and drop deleted ones. IsLocked serialises these flows so that only one
 * capture, pick or reload runs at a time.
 */
using FFImageLoading;
using FFImageLoading.Cache;
using LocalizationResources;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Core.Services.AttachmentService;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.LocationService;
using VelbeRa.Fennofen.Core.Synchronization.Jobs.Notifications;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Common.PermissionHelper;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using MediaFile = VelbeRa.Fennofen.Core.Models.MediaFile;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    public class AttachmentFieldViewModel : NavigationViewModel
    {
        private readonly IImageService _imageService;
        private readonly ILocationService _locationService;
        private readonly IDatabaseService _databaseService;
        /// <summary>
        /// Disposed and cleared in OnDisappearing and Destroy; the subscriptions made in
        /// OnAppearing go to OnAppearingDisposables instead.
        /// </summary>
        private IDisposable _listener;
        private IDisposable _selectedIdsListener;
        private readonly AttachmentsProperty _property;
        private readonly IItemService _itemService;
        private readonly IAttachmentService _attachmentService;
        private readonly IJobManager _jobManager;
        private readonly IFennofenScheduler _scheduler;
        private readonly IFeatureChecker _featureChecker;

        /// <summary>
        /// Number of picked photos still pending; the field stays locked until DecreaseCounter
        /// brings this back to zero.
        /// </summary>
        private int _counter;
        /// <summary>
        /// Backing field for NumberOfAttachments; it is recomputed from the property's id lists by
        /// GetNumberOfAttachments.
        /// </summary>
        private int _numberOfAttachments;

        /// <summary>
        /// Newest attachments sit at index 0 because AddAttachmentToMediaStore inserts at the
        /// front, so LastOrDefault yields the oldest entry.
        /// </summary>
        private ObservableCollection<Attachment> _mediaStore = new ObservableCollection<Attachment>();
        /// <summary>
        /// Completed after the first refresh in OnAppearing; TrySetResult keeps later appearances
        /// from throwing on an already completed task.
        /// </summary>
        public readonly TaskCompletionSource<bool> AttachmentsLoadedTask = new TaskCompletionSource<bool>();
        /// <summary>
        /// Invoked before a reload so the view can stop running animations before MediaStore is
        /// replaced.
        /// </summary>
        public Action DestroyAnimations;

        /// <summary>
        /// When set, UpdateItemProperty also saves the property as an answer to this audit.
        /// </summary>
        public int? AuditId { get; set; }
        /// <summary>
        /// Set by the capture, pick and reload flows and checked by both commands, so a second
        /// action cannot start while one is running.
        /// </summary>
        public bool IsLocked { get; set; }
        /// <summary>
        /// True only when the property is both hidden on create and read-only; either flag alone
        /// leaves the field editable.
        /// </summary>
        public bool IsReadOnly => _property is { ShowOnCreate: false, ReadOnly: true };

        public AttachmentsProperty Property => _property;

        public ObservableCollection<Attachment> MediaStore
        {
            get => _mediaStore;
            set => SetProperty(ref _mediaStore, value);
        }

        public int NumberOfAttachments
        {
            get => _numberOfAttachments;
            set => SetProperty(ref _numberOfAttachments, value);
        }

        /// <summary>
        /// A new command object is built on each read; isRunningSafe is passed so a preview can be
        /// opened through the single-click guard.
        /// </summary>
        public ICommand ShowPreviewCommand => new SingleClickCommandAsync<Attachment>(OpenImageAttachment, isRunningSafe: true);

        /// <summary>
        /// The can-execute check refuses uploads while IsLocked is set.
        /// </summary>
        public ICommand OnAttachmentUploadCommand => new SingleClickCommandAsync<Attachment>(ShowAttachmentPopup, _ => !IsLocked);

        public AttachmentFieldViewModel(
            IImageService imageService,
            IAttachmentService attachmentService,
            INavigationService navigationService,
            IDialogService dialogService,
            IAnalytics analytics,
            ILocationService locationService,
            IDatabaseService databaseService,
            IFeatureChecker featureChecker,
            AttachmentsProperty property,
            IItemService itemService,
            IJobManager jobManager,
            IFennofenScheduler scheduler,
            ErrorCatcher errorCatcher) : base(navigationService, analytics, errorCatcher, dialogService)
        {
            _imageService = imageService;
            _attachmentService = attachmentService;
            _locationService = locationService;
            _databaseService = databaseService;
            _property = property;
            _itemService = itemService;
            _jobManager = jobManager;
            _scheduler = scheduler;
            _featureChecker = featureChecker;

            // Both counts are set through their backing fields, so no change notification is
            // raised during construction.
            _counter = 0;
            // MediaStore is still the empty initial collection here, so no entries count as
            // deleting and the result comes from the property's id lists alone.
            _numberOfAttachments = GetNumberOfAttachments(_property);
        }

        /// <summary>
        /// The dialog returns the localized caption of the chosen action, so matching is done
        /// against the same AppResources strings; an empty result means the user cancelled.
        /// </summary>
        private async Task ShowAttachmentPopup(Attachment arg)
        {
            try
            {
                var result = await DialogService.ShowAttachmentDialog(_property.IsMultiAttachmentsProperty);

                if (string.IsNullOrEmpty(result))
                {
                    return;
                }

                if (result.Equals(AppResources.TakePhoto))
                {
                    await TakePhotoCommandInternal();
                }
                else if (result.Equals(AppResources.SelectPicture))
                {
                    await SelectPhotosCommandInternal();
                }
                else if (result.Equals(AppResources.SelectMultiplePictures))
                {
                    // Only the multiple-pictures choice passes true, which sends the pick through
                    // the image service instead of the single-photo picker.
                    await SelectPhotosCommandInternal(true);
                }
            }
            catch (PermissionException)
            {
                // The lock is cleared before asking, so the field can be used again whether or not
                // the user opens the settings screen.
                IsLocked = false;
                var isSettingButtonClicked = await DialogService.ShowConfirmAsync(AppResources.NoPermissionsTitle,
                    AppResources.NoPermissionsBody, AppResources.OpenSettings, AppResources.Back);
                if (isSettingButtonClicked)
                {
                    AppInfo.ShowSettingsUI();
                }
            }
            finally
            {
                // Runs on every exit path so the single-click guard does not block the next tap
                // after a cancel or an error.
                SingleClickCommandAsync.ResetLastClick();
            }
        }

        /// <summary>
        /// Called once the item has been saved so this field refers to the item's id and its
        /// server-side value ids from then on.
        /// </summary>
        public void UpdatePropertyIds(Item item, ItemProperty itemProperty)
        {
            Property.ItemId = item.Id;
            Property.SelectedValueIds = itemProperty.SelectedValueIds.ToList();

            var mediaStore = MediaStore.ToList();
            // The property compares its local ids with the current list and drops those that now
            // duplicate server entries.
            _property.RemoveDuplicateLocalAttachmentIds(mediaStore);
            // Assigning the field directly skips SetProperty, so bindings are not notified of this
            // recount.
            _numberOfAttachments = GetNumberOfAttachments(_property);
        }

        public async Task RefreshAttachments()
        {
            // Without a saved item there is nothing to load, so the field is left as it is. A
            // locked field is left as it is as well rather than reloaded.
            if (IsLocked || _property.ItemId == 0)
            {
                return;
            }

            // A saved item with no ids of either kind is not reloaded, so the current list stays
            // as it is.
            if (_property.SelectedValueIds.Any() || _property.GetLocalOnlyAttachmentIds().Any())
            {
                await ErrorCatcher.WrapAsync(async () =>
                {
                    // The second delegate passed to ErrorCatcher is the one that clears this lock
                    // again.
                    IsLocked = true;

                    // Two placeholder entries replace the list so the view shows loading tiles
                    // while thumbnails are fetched.
                    AddLoadingPlaceholders();
                    DestroyAnimations?.Invoke();

                    await Task.Delay(750); //To wait for destroy animations to stop

                    var item = await _itemService.GetById(_property.ItemId.GetValueOrDefault());
                    var attachments = await _attachmentService.GetAttachmentThumbnails(item);
                    // Keeps only thumbnails this field owns: those whose ServerId is among the
                    // selected server ids, or whose local Id is still in the local-only list.
                    // Other attachments of the same item are left out.
                    MediaStore = attachments
                        .Where(a => _property.SelectedValueIds.Contains((int)a.ServerId) ||
                                    _property.GetLocalOnlyAttachmentIds().Contains(a.Id)
                        )
                        .ToObservableCollection();
                }, () => { IsLocked = false; });
            }
        }

        public async Task TakePhotoCommandInternal()
        {
            // Each early return below clears the lock again, so a denied permission or a missing
            // camera leaves the field usable.
            IsLocked = true;
            if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
            {
                //skip permission status when android with api version 33+
            }
            else if (!await PermissionHelperWrapper.GetPermissionStatus<StoragePermission>())
            {
                await DialogService.ShowAlertAsync(AppResources.Attention,
                    AppResources.StoragePermissionRequiredToUploadAttachments, AppResources.OK);
                IsLocked = false;
                return;
            }
            // On an unknown platform the camera availability check is skipped and the flow goes
            // straight to the camera permission.
            if (DeviceInfo.Platform != DevicePlatform.Unknown)
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DialogService.ShowAlertAsync(AppResources.NoCamera, AppResources.NoCameraAvailable,
                        AppResources.OK);
                    IsLocked = false;
                    return;
                }
            }
            if (!await PermissionHelperWrapper.GetPermissionStatus<CameraPermission>())
            {
                await DialogService.ShowAlertAsync(AppResources.Attention,
                    AppResources.CameraPermissionRequiredToUploadAttachments, AppResources.OK);
                IsLocked = false;
                return;
            }

            // The file name takes the current tick count so consecutive captures do not collide;
            // these options, and the location added below, are used only on the non-Android path.
            var storeCameraMediaOptions = new StoreCameraMediaOptions
            {
                Directory = "Velbera",
                Name = $"VelbeRa-{DateTime.Now.Ticks}.jpg",
            };

            await ErrorCatcher.WrapAsync(async () =>
            {
                var location = await _locationService.GetLastKnownLocation();
                if (location!=null)
                {
                    // Missing altitude, accuracy or speed values are written as 0 rather than left
                    // out.
                    storeCameraMediaOptions.Location = new Plugin.Media.Abstractions.Location()
                    {
                        Latitude = location.Latitude,
                        Longitude = location.Longitude,
                        Altitude = location.Altitude ?? 0,
                        HorizontalAccuracy = location.Accuracy ?? 0,
                        Speed = location.Speed ?? 0,
                    };
                }


                FileResult photoFile = null;
                Plugin.Media.Abstractions.MediaFile extFile = null;
                
                // Android captures with MediaPicker and other platforms with CrossMedia; both run
                // on the main thread, and a cancelled capture leaves both results null so nothing
                // is added.
                if (Device.RuntimePlatform == Device.Android )
                {
                    photoFile = await Device.InvokeOnMainThreadAsync(async () =>await MediaPicker.CapturePhotoAsync() );
                }
                else
                {
                    extFile = await Device.InvokeOnMainThreadAsync(async () =>await CrossMedia.Current.TakePhotoAsync(storeCameraMediaOptions));
                }
                
                if (photoFile != null || extFile != null)
                {
                    // A single-attachment field replaces its current entry: the oldest one is
                    // removed, which also removes its ids from the property, before the new photo
                    // is added.
                    if (!_property.IsMultiAttachmentsProperty)
                    {
                        await RemoveAttachment(MediaStore.LastOrDefault());
                    }
                    // The captured file is moved into the attachments folder, and the new path is
                    // the one stored with the attachment.
                    var attachmentPath = _attachmentService.MoveImageToAttachmentsFolder(photoFile != null ? photoFile.FullPath : extFile.Path);
                    await AddImageAttachment(attachmentPath);
                }
            }, () => { IsLocked = false; });
        }

        /// <summary>
        /// A null or empty path is ignored, so a cancelled pick adds nothing.
        /// </summary>
        private async Task AddImageAttachment(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            var attachment = new Attachment();
            
            // With a saved item the attachment is stored against it, its id joins the local-only
            // list and the item property is saved. A null or zero ItemId takes the local branch
            // instead, where a local database row is written with ItemId 0.
            if (_property.ItemId > 0)
            {
                attachment = await _itemService.SaveNewAttachment(_property.ItemId.GetValueOrDefault(), path, null, 0, _property.PropertyId);
                _property.AddLocalAttachmentId(attachment.Id);
                AddAttachmentToMediaStore(attachment);
              
                await UpdateItemProperty();
            }
            else
            {

                attachment = await MakeImageAttachment(path);
                AddAttachmentToMediaStore(attachment);

            }
            // Set only after the entry is already in MediaStore, so the object shown in the list
            // is the one that gets marked deletable.
            attachment.CanDelete = true;

        }

        /// <summary>
        /// Same split as AddImageAttachment, but for a batch; a saved item gets a single
        /// SaveMultipleAttachments call and one property update after all ids are added.
        /// </summary>
        private async Task AddMultipleImageAttachment(List<MediaFile> files)
        {
            if (files.Count == 0)
            {
                return;
            }

            if (_property.ItemId > 0)
            {
                var attachments = await _itemService.SaveMultipleAttachments(_property.ItemId.GetValueOrDefault(), files, _property.PropertyId);
                foreach (var a in attachments)
                {
                    _property.AddLocalAttachmentId(a.Id);
                    AddAttachmentToMediaStore(a);
                }

                await UpdateItemProperty();
                
            }
            else
            {
                foreach (var p in files)
                {
                    AddAttachmentToMediaStore(await MakeImageAttachment(p.Path));
                }
                
            }
        }

        /// <summary>
        /// Entries are matched by local Id: an existing entry with the same Id is replaced, and the
        /// new one always goes to the front.
        /// </summary>
        private void AddAttachmentToMediaStore(Attachment p)
        {
            var prev = _mediaStore.FirstOrDefault(x => x.Id == p.Id);
            if (prev != null)
            {
                _mediaStore.Remove(prev);
            }

            MediaStore.Insert(0, p);
        }

        /// <summary>
        /// The row is inserted before returning, so the attachment has a local Id when it is added
        /// to MediaStore.
        /// </summary>
        private async Task<ImageAttachment> MakeImageAttachment(string path)
        {
            // Attachment made in the phone locally (No item ID yet)
            var attachment = new ImageAttachment
            {
                LocalFilePath = path,
                FileName = System.IO.Path.GetFileName(path),
                CreationDate = DateTime.Now,
                ItemId = 0,
                MimeType = "image/jpeg",
            };
            await _databaseService.InsertAsync(attachment);
            return attachment;
        }

        /// <summary>
        /// Mirrors the permission checks of TakePhotoCommandInternal; the lock stays on while
        /// picked photos are still pending.
        /// </summary>
        public async Task SelectPhotosCommandInternal(bool multipleSelection = false)
        {
            IsLocked = true;
            if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major >= 13)
            {
                //skip permission status when android with api version 33+
            }
            else if (!await PermissionHelperWrapper.GetPermissionStatus<StoragePermission>())
            {
                await DialogService.ShowAlertAsync(AppResources.Attention,
                    AppResources.StoragePermissionRequiredToUploadAttachments, AppResources.OK);
                IsLocked = false;
                return;
            }

            if (multipleSelection)
            {
                var photos = await _imageService.PickPhotosAsync();
                // Set before the attachments are added; the lock is cleared at the end only when
                // no photos were picked, otherwise DecreaseCounter has to count them down.
                _counter = photos.Count;
                await AddMultipleImageAttachment(photos);
            }
            else
            {
                List<MediaFile> photos;
                // UWP picks with CrossMedia and other platforms with MediaPicker on the main
                // thread; both single results are wrapped into a list so the code that follows
                // handles them the same way.
                if (Device.RuntimePlatform == Device.UWP)
                {
                    var file = (await CrossMedia.Current.PickPhotoAsync()).ToSafeList();
                    photos = file.Select(p => p.ToMediaFile()).ToList();
                }
                else
                {
                    photos = await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        var file = (await MediaPicker.PickPhotoAsync()).ToSafeList();
                        return file.Select(p => p.ToMediaFile()).ToList();
                    });
                }
              
                _counter = photos.Count;

                if (photos.Any())
                {
                    if (!_property.IsMultiAttachmentsProperty)
                    {
                        await RemoveAttachment(MediaStore.LastOrDefault());
                    }

                    // Only the first picked file is used on this path.
                    await AddImageAttachment(photos.FirstOrDefault()?.Path);
                }
            }

            if (_counter <= 0)
            {
                IsLocked = false;
            }
        }

        /// <summary>
        /// Each call counts off one pending photo; at zero or below the counter is clamped to 0 and
        /// the field unlocks. For example, after picking 3 photos, the third call unlocks the
        /// field.
        /// </summary>
        public void DecreaseCounter()
        {
            if (--_counter <= 0)
            {
                _counter = 0;
                IsLocked = false;
            }
        }

        public async Task OpenImageAttachment(Attachment attachment)
        {
            // No preview while the field is locked, while the attachment is being deleted, or when
            // it has no full-size image path.
            if (IsLocked || attachment.IsDeleting || string.IsNullOrEmpty(attachment.FullSizeImagePath))
            {
                return;
            }

            attachment.IsBusy = true;
            // Deleting is allowed for unsaved items, or for saved items when the model-actions
            // feature is on; annotating needs a saved item and the annotation feature. Neither is
            // allowed when IsReadOnly is set.
            attachment.CanDelete = !IsReadOnly && (_property.ItemId == 0 || _featureChecker.IsEnabled(Features.FFennofenModelActions));
            attachment.CanAnnotate = !IsReadOnly && _property.ItemId != 0 && _featureChecker.IsEnabled(Features.FDeviceImageAnnotation);

            var request = new AttachmentNavigationRequest
            {
                Attachment = attachment,
                Property = _featureChecker.IsDisabled(Features.FDeviceImageAnnotation) ? _property : null,
            };

            // Image attachments open the image popup and all others open the file popup; a result
            // flagged as deleting marks the shown entry the same way.
            if (attachment is ImageAttachment)
            {
                if ((await NavigateToAndGetResult<AttachmentPopUpViewModel, Attachment>(request))?.IsDeleting == true)
                {
                    attachment.IsDeleting = true;
                }
            }
            else if ((await NavigateToAndGetResult<FileAttachmentPopUpViewModel, Attachment>(request))?.IsDeleting == true)
            {
                attachment.IsDeleting = true;
            }
                
            // Reached after the popup returns, so the busy flag covers the whole time the popup is
            // shown.
            attachment.IsBusy = false;
        }

        /// <summary>
        /// Declared async void, so its callers do not wait for the refresh or the subscriptions to
        /// finish.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();

            await RefreshAttachments();
            AttachmentsLoadedTask?.TrySetResult(true);

            (await _jobManager.JobCompletedNotifications
                .OfType<SaveAttachmentNotification>()
                .Where(p => p.ItemId == _property.ItemId && p.PropertyId.EqualsIgnoreCase(_property.PropertyId))
                .SubscribeOn(_scheduler.TaskPool)
                .ObserveOn(_scheduler.Dispatcher)
                .SafeSubscribeAsync(OnAttachmentSaved, ErrorCatcher, dontAwait: true))
                .DisposeWith(OnAppearingDisposables);

            // With annotation on, delete notifications must match both item and property id; with
            // it off, any deletion on the same item is handled, and RemoveAttachment ignores ids
            // that are not in MediaStore.
            if (_featureChecker.IsEnabled(Features.FDeviceImageAnnotation))
            {
                (await _jobManager.JobCompletedNotifications
                    .OfType<DeleteAttachmentNotification>()
                    .Where(p => p.ItemId == _property.ItemId && p.PropertyId.EqualsIgnoreCase(_property.PropertyId))
                    .SubscribeOn(_scheduler.TaskPool)
                    .ObserveOn(_scheduler.Dispatcher)
                    .SafeSubscribeAsync(RemoveAttachment, ErrorCatcher, dontAwait: true))
                    .DisposeWith(OnAppearingDisposables);
            }
            else
            {
                (await _jobManager.JobCompletedNotifications
                    .OfType<DeleteAttachmentNotification>()
                    .Where(p => p.ItemId == _property.ItemId)
                    .SubscribeOn(_scheduler.TaskPool)
                    .ObserveOn(_scheduler.Dispatcher)
                    .SafeSubscribeAsync(RemoveAttachment, ErrorCatcher, dontAwait: true))
                    .DisposeWith(OnAppearingDisposables);
            }

            (await _attachmentService.OnImageRemoved
                .Where(p => p.ItemId == _property.ItemId)
                .SubscribeOn(_scheduler.TaskPool)
                .ObserveOn(_scheduler.Dispatcher)
                .SafeSubscribeAsync(RemoveAttachment, ErrorCatcher, dontAwait: true))
                .DisposeWith(OnAppearingDisposables);
        }

        /// <summary>
        /// Finds the entry by local Id; if none matches, the overload below returns without doing
        /// anything.
        /// </summary>
        private async Task RemoveAttachment(DeleteAttachmentNotification data)
        {
            var old = MediaStore.FirstOrDefault(a => a.Id == data.AttachmentId);
            await RemoveAttachment(old);
        }

        /// <summary>
        /// Besides removing the entry, this clears its server id from SelectedValueIds and its id
        /// from the local-only list, then unlocks the field.
        /// </summary>
        private async Task RemoveAttachment(Attachment attachment)
        {
            if (attachment == null)
            {
                return;
            }

            //Clear the cache for the deleted image.
            await ImageService.Instance.InvalidateCacheEntryAsync(attachment.FullSizeImagePath, CacheType.Disk, true);

            _mediaStore.Remove(attachment);
            _property.RemoveSelectedValue((int)attachment.ServerId);
            // The local-only list is first searched for the server id and, if that is not found,
            // for the local Id, so the entry leaves the list whichever id it was stored under.
            if (!_property.RemoveLocalAttachmentId((int)attachment.ServerId))
            {
                _property.RemoveLocalAttachmentId(attachment.Id);
            }

            // Only a saved item has an item property to update; for an unsaved item only the
            // in-memory property changes.
            if (_property.ItemId > 0)
            {
                await UpdateItemProperty();
            }
            IsLocked = false;
        }

        /// <summary>
        /// An attachment saved while not shown is loaded from the database and added; if the row is
        /// gone the notification is dropped.
        /// </summary>
        private async Task OnAttachmentSaved(SaveAttachmentNotification data)
        {
            var attachment = MediaStore.FirstOrDefault(a => a.Id == data.AttachmentId);
            if (attachment == null)
            {
                attachment = await _databaseService.GetAsync<ImageAttachment>(data.AttachmentId);
                if (attachment == null)
                {
                    return;
                }
                AddAttachmentToMediaStore(attachment);
            }

            // Marks the upload as complete: the attachment gets its server id and moves from the
            // local-only list to SelectedValueIds.
            attachment.ServerId = data.ServerId;
            _property.RemoveLocalAttachmentId(attachment.Id);
            _property.AddSelectedValue((int)attachment.ServerId);
        }

        private async Task UpdateItemProperty()
        {
            if (_property == null)
            {
                return;
            }

            // The item is loaded again so the stored property is updated instead of a stale copy;
            // if the item has no property with this id nothing is saved.
            var item = await _itemService.GetById(_property.ItemId.GetValueOrDefault());
            var itemProperty = item.Properties.FirstOrDefault(p => p.PropertyId == _property.PropertyId);
            if (itemProperty == null)
            {
                return;
            }

            // Value holds the local-only ids and SelectedValueIds holds the server ids, so the
            // request carries both.
            itemProperty.Value = _property.GetLocalOnlyAttachmentIds();
            itemProperty.SelectedValueIds = _property.SelectedValueIds;

            var request = new PropertyUpdateRequest(itemProperty.PropertyId, item.Id, itemProperty.Value, null, itemProperty.SelectedValueIds?.ToList());
            await _itemService.SaveItemProperty(request);

            if (AuditId != null)
            {
                // The audit save is keyed by the item's server id, so the request's ItemId is
                // replaced after the local save.
                request.ItemId = item.ServerId;
                await _itemService.SaveAuditQuestion(AuditId.Value, request);
                _numberOfAttachments = GetNumberOfAttachments(_property);
            }
        }

        /// <summary>
        /// Counts ids that are not being deleted. Example: local ids {5, 7} and SelectedValueIds
        /// {101, 102}, with one entry in MediaStore (Id 7, ServerId 102) flagged IsDeleting, give 1
        /// + 1 = 2.
        /// </summary>
        private int GetNumberOfAttachments(AttachmentsProperty property)
        {
            var deleting = MediaStore
                ?.Where(a => a.IsDeleting);

            var mediaStoreIds = deleting
                ?.Select(a => a.Id)
                .ToHashSet() ?? new HashSet<int>();
            var serverIds = deleting
                ?.Select(a => (int)a.ServerId)
                .ToHashSet() ?? new HashSet<int>();


            // The local count reads _property, while the remote count reads the property argument.
            int localAttachmentsCount = _property.GetLocalOnlyAttachmentIds().Except(mediaStoreIds).ToHashSet().Count;
            int? remoteAttachmentsCount = property?.SelectedValueIds?.Except(serverIds).ToHashSet().Count;
            // When SelectedValueIds is null the remote count is null, so the nullable sum is null
            // and the method returns 0, whatever the local count is.
            return (localAttachmentsCount + remoteAttachmentsCount) ?? 0;
        }

        private void AddLoadingPlaceholders()
        {
            // A new collection is assigned, not cleared, so the MediaStore setter notifies the
            // view of the swap.
            MediaStore = new ObservableCollection<Attachment>();
            Enumerable.Range(0, 2).ForEach(p => MediaStore.Add(new AttachmentLoadingPlaceholder()));
        }

        /// <summary>
        /// Only the two listener fields are released here; the notification subscriptions were
        /// attached to OnAppearingDisposables.
        /// </summary>
        public override void OnDisappearing()
        {
            base.OnDisappearing();

            _listener?.Dispose();
            _listener = null;

            _selectedIdsListener?.Dispose();
            _selectedIdsListener = null;
        }

        /// <summary>
        /// Each field is null-checked and then cleared, so calling this after OnDisappearing
        /// disposes nothing twice.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            _listener?.Dispose();
            _selectedIdsListener?.Dispose();

            _listener = null;
            _selectedIdsListener = null;
        }
    }
}
