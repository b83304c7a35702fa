/*
 * Backs an item's feed panel. It shows the item's attachments (images, files and comments), lets
 * the user write a comment or take or pick photos, sends them, and keeps the list in step with
 * events from the attachment service and the job manager. CurrentItem must be set before
 * Initialize is called; Initialize then works out the permission flags and loads the thumbnails.
 * OnAppearing subscribes to the event streams, and the handlers insert or remove entries in
 * Attachments. The draft being composed lives in MediaFile, DescriptionEditorText and
 * HasAttachment. Sending saves it as a comment or as an attachment and then clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FFImageLoading;
using FFImageLoading.Cache;
using LocalizationResources;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.Synchronization;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.AttachmentService;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.LocationService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Core.Synchronization.Jobs.Notifications;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Common.PermissionHelper;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using CollectionExtensions = VelbeRa.Fennofen.Core.Extensions.CollectionExtensions;
using Device = Xamarin.Forms.Device;
using FileAttachment = VelbeRa.Fennofen.Core.Models.FileAttachment;
using FileSystem = Xamarin.Essentials.FileSystem;
using IImageService = VelbeRa.Fennofen.Core.Services.IImageService;
using Location = VelbeRa.Fennofen.Core.Models.Location;
using MediaFile = VelbeRa.Fennofen.Core.Models.MediaFile;
using ObservableExtensions = VelbeRa.Fennofen.Core.Reactive.ObservableExtensions;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel
{
    /// <summary>
    /// Most state here is bindable properties set through SetProperty, so the page can follow the
    /// compose, refresh and permission flags.
    /// </summary>
    public class FeedPanelViewModel : FennofenViewModel
    {
        private readonly ILocationService _locationService;
        private readonly IImageService _imageService;
        private readonly IItemService _itemService;
        private readonly IUpdateService _updateService;
        private readonly IProfileService _profileService;
        private readonly IFennofenScheduler _scheduler;
        private readonly IJobManager _jobManager;
        private readonly IAttachmentService _attachmentService;

        #region Public Properties

        public string CurrentImagePath
        {
            get => _currentImagePath;
            set => SetProperty(ref _currentImagePath, value);
        }

        public bool IsImageVisible
        {
            get => _isImageVisible;
            set => SetProperty(ref _isImageVisible, value);
        }

        public bool HasAttachment
        {
            get => _hasAttachment;
            set => SetProperty(ref _hasAttachment, value);
        }

        public bool IsDescriptionEditorVisible
        {
            get => _isDescriptionEditorVisible;
            set => SetProperty(ref _isDescriptionEditorVisible, value);
        }

        /// <summary>
        /// The setter stores the text and then calls OnDescriptionChanged, so HasAttachment is
        /// recomputed on every change, including programmatic ones such as prefilling a file name
        /// or clearing the draft.
        /// </summary>
        public string DescriptionEditorText
        {
            get => _descriptionEditorText;
            set
            {
                SetProperty(ref _descriptionEditorText, value);
                OnDescriptionChanged(value);
            }
        }

        public MediaFile MediaFile
        {
            get => _mediaFile;
            set => SetProperty(ref _mediaFile, value);
        }

        private ObservableCollection<Attachment> _attachments = new ObservableCollection<Attachment>();
        /// <summary>
        /// LoadAttachmentsThumbnails replaces the whole collection through this setter, while the
        /// event handlers insert and remove entries in place. A handler that runs after a reload
        /// works on the new collection.
        /// </summary>
        public ObservableCollection<Attachment> Attachments
        {
            get => _attachments;
            set => SetPropertyOnUiThread(ref _attachments, value);
        }
        
        public bool IsRefreshInProgress
        {
            get => _isRefreshInProgress;
            set => SetProperty(ref _isRefreshInProgress, value);
        }

        public bool ShouldShowSpinner
        {
            get => _shouldShowSpinner;
            set => SetProperty(ref _shouldShowSpinner, value);
        }

        public bool IsImageIndicatorVisible
        {
            get => _isImageIndicatorVisible;
            set => SetProperty(ref _isImageIndicatorVisible, value);
        }

        public bool CanSaveAttachment
        {
            get => _canSaveAttachment;
            set => SetProperty(ref _canSaveAttachment, value);
        }

        public bool CanDeleteAttachment
        {
            get => _canDeleteAttachment;
            set => SetProperty(ref _canDeleteAttachment, value);
        }

        public bool CanAnnotateAttachment
        {
            get => _canAnnotateAttachment;
            set => SetProperty(ref _canAnnotateAttachment, value);
        }

        /// <summary>
        /// Setting this also shows or hides the description editor, so the editor is visible
        /// exactly when comments may be saved. OnClearButtonClicked depends on this when it keeps
        /// the editor open.
        /// </summary>
        public bool CanSaveComment
        {
            get => _canSaveComment;
            set
            {
                IsDescriptionEditorVisible = value;
                SetProperty(ref _canSaveComment, value);
            }
        }

        /// <summary>
        /// Initialize and RefreshAttachmentsInternal read CurrentItem.Id, so it must be non-null
        /// before either runs. RefreshAttachmentsInternal replaces it with the updated item
        /// returned by the item service.
        /// </summary>
        public Item CurrentItem { get; set; }
        public ICommand RefreshAttachmentsCommand { get; private set; }

        #endregion Public Properties

        #region Commands

        public ICommand AttachButtonTappedCommand { get; }

        public ICommand SendButtonTappedCommand { get; }

        public ICommand OpenAttachmentCommand { get; }
        
        public ICommand ClearButtonTappedCommand { get; }

        #endregion

        #region Private Fields

        private string _currentImagePath;
        private bool _isImageVisible;
        private bool _hasAttachment;
        private bool _isDescriptionEditorVisible;
        private string _descriptionEditorText;

        private MediaFile _mediaFile;

        private bool _isRefreshInProgress;
        private bool _shouldShowSpinner;
        private bool _isImageIndicatorVisible;
        private bool _canSaveAttachment;
        private bool _canDeleteAttachment;
        private bool _canAnnotateAttachment;
        private bool _canSaveComment;

        #endregion Private Fields


        public FeedPanelViewModel(
            IAttachmentService attachmentService,
            INavigationService navigationService,
            IFeatureChecker featureChecker,
            IAnalytics analytics,
            INetworkStateService networkStateService,
            IItemService itemService,
            ILocationService locationService,
            IImageService imageService,
            IDialogService dialogService,
            IUpdateService updateService,
            IProfileService profileService,
            IFennofenScheduler scheduler,
            IJobManager jobManager,
            ErrorCatcher errorCatcher)
            : base(navigationService, analytics, errorCatcher, featureChecker, networkStateService, dialogService)
        {
            _locationService = locationService;
            _itemService = itemService;
            _imageService = imageService;
            _updateService = updateService;
            _profileService = profileService;
            _scheduler = scheduler;
            _jobManager = jobManager;
            _attachmentService = attachmentService;

            // Pull-to-refresh runs RefreshAttachmentsInternal through an error-handling command.
            // The lambda clears ShouldShowSpinner.
            RefreshAttachmentsCommand = new ErrorCommandAsync(
                RefreshAttachmentsInternal,
                null,
                () =>
                {
                    // Make sure the refresher spinner always stops, to prevent lock ups
                    ShouldShowSpinner = false;
                });

            // The attach, send and open actions use single-click commands to block repeated taps.
            // OnAttachButtonClick and OnSendButtonClick call
            // SingleClickCommandAsync.ResetLastClick when they finish, so the next tap is
            // accepted.
            AttachButtonTappedCommand = new SingleClickCommandAsync(OnAttachButtonClick);
            SendButtonTappedCommand = new SingleClickCommandAsync(OnSendButtonClick);
            OpenAttachmentCommand = new SingleClickCommandAsync<Attachment>(OpenAttachment);
            // Clearing the draft is synchronous, so a plain Command is enough.
            ClearButtonTappedCommand = new Command(OnClearButtonClicked);
        }

        #region Public Methods

        public async Task Initialize(FeedPanelModel model)
        {
            // CurrentItemId is used by the comment and attachment saves and by the annotate check.
            // A few calls read CurrentItem.Id directly instead.
            CurrentItemId = CurrentItem.Id;

            // Saving attachments needs three things: the list allows attachments, the item is not
            // read-only and the attachments tab is not read-only. Delete and annotate build on
            // this flag, so if any one condition fails, all three actions are off.
            CanSaveAttachment = model.List.AreAttachmentsAvailable && !model.IsItemReadOnly && !model.List.IsAttachmentsTabReadOnly;
            CanSaveComment = model.List.AreCommentsAvailable && !model.IsItemReadOnly;
            // Delete also needs its feature flag. Annotate needs its own flag and a non-zero item
            // id. Example: with both flags on and CurrentItemId 0, CanDeleteAttachment is true and
            // CanAnnotateAttachment is false.
            CanDeleteAttachment = FeatureChecker.IsEnabled(Features.INTERACTIVE_ATTACHMENT_DELETE) && CanSaveAttachment;
            CanAnnotateAttachment = FeatureChecker.IsEnabled(Features.ANNOTATE_PICTURES_ENABLED) && CanSaveAttachment && CurrentItemId != 0;

            await LoadAttachmentsThumbnails();
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();

            // we subscribe again when the page appears because Xamarin apparrently doesn't destroy page objects when navigating
            // away from them. Since the constructor is only called once, we dont have a way to restore these subscriptions
            // without this construction.

            (await _attachmentService.OnImageAdded
                .Where(p => p.ItemId == CurrentItem?.Id)
                .SubscribeOn(_scheduler.TaskPool)
                .ObserveOn(_scheduler.Dispatcher)
                .SafeSubscribeAsync(async p =>
                {
                    // New images for the current item are added at the top of the list after their
                    // cached thumbnail is invalidated. The Where filter reads CurrentItem when
                    // each event arrives, so it follows a later change of item. Each handler is
                    // observed on the dispatcher scheduler, so the collection is changed there.
                    await AddAttachmentAndRefreshCache(p);
                }, ErrorCatcher)).DisposeWith(OnAppearingDisposables);

            (await _jobManager.JobCompletedNotifications
                .OfType<DeleteAttachmentNotification>()
                .Where(p => p.ItemId == CurrentItem?.Id)
                .SubscribeOn(_scheduler.TaskPool)
                .ObserveOn(_scheduler.Dispatcher)
                .SafeSubscribeAsync(async p =>
                {
                    // A completed delete job reports only an attachment id. The id overload looks
                    // up the matching list entry and does nothing if it is not there.
                    await DeleteAttachmentAndRefreshCache(p.AttachmentId);
                }, ErrorCatcher)).DisposeWith(OnAppearingDisposables);

            (await _attachmentService.OnImageRemoved
                .Where(p => p.ItemId == CurrentItem?.Id)
                .SubscribeOn(_scheduler.TaskPool)
                .ObserveOn(_scheduler.Dispatcher)
                .SafeSubscribeAsync(async p =>
                {
                    // Here the service passes an attachment object. The removal looks up the list
                    // entry by the object's Id, so a different instance with the same id still
                    // removes the shown entry.
                    await DeleteAttachmentAndRefreshCache(p);
                }, ErrorCatcher)).DisposeWith(OnAppearingDisposables);

            // This handler is synchronous. It marks the entry IsDeleting, which makes
            // OpenAttachment ignore taps on it, and then starts its removal.
            _attachmentService.OnAttachmentRemoving
                .Where(p => p.ItemId == CurrentItem?.Id)
                .SubscribeOn(_scheduler.TaskPool)
                .ObserveOn(_scheduler.Dispatcher)
                .SafeSubscribe(RemovingAttachment, ErrorCatcher)
                .DisposeWith(OnAppearingDisposables);

            // A completed save job either fills in the server id of an entry already in the list
            // or loads the attachment and adds it at the top.
            _jobManager.JobCompletedNotifications
                .OfType<SaveAttachmentNotification>()
                .Where(p => p.ItemId == CurrentItem?.Id)
                .SubscribeOn(_scheduler.TaskPool)
                .ObserveOn(_scheduler.Dispatcher)
                .SafeSubscribe(OnAttachmentSaved, ErrorCatcher)
                .DisposeWith(OnAppearingDisposables);
        }

        /// <summary>
        /// Two objects are built. The CommentAttachment is only shown in the list; the Comment
        /// entity is what gets persisted and uploaded. Both use the current profile's user name as
        /// author.
        /// </summary>
        public async Task AddComment(string comment)
        {
            IsItemChanged?.OnNext(true);

            var commentResult = new CommentAttachment
            {
                CreationDate = DateTime.Now,
                Description = comment,
                ItemId = CurrentItemId,
                CreatedBy = _profileService.CurrentProfile.UserInfo.Name,
                MimeType = "comment"
            };

            var commentEntity = new Comment
            {
                ItemId = CurrentItemId,
                Description = comment,
                CreatedBy = _profileService.CurrentProfile.UserInfo.Name,
                CreationDate = DateTime.Now,
            };

            // The upload request below reads commentEntity.Id only after this save completes, so
            // it carries the id as it stands after saving.
            await _itemService.SaveComment(commentEntity);

            _updateService.CreateItemAttachment(new UploadAttachmentData
            {
                AttachmentId = commentEntity.Id,
                ItemId = CurrentItem.Id,
                Description = comment,
            });

            // Index 0 keeps the newest entry first, the same order the event handlers use.
            Attachments.Insert(0, commentResult);
        }

        /// <summary>
        /// A reload that starts while another is running returns at once and does not wait for it,
        /// so only one thumbnail fetch runs at a time.
        /// </summary>
        public async Task LoadAttachmentsThumbnails()
        {
            if (IsRefreshInProgress)
            {
                return;
            }

            // The flag is set inside the wrapped call and cleared by the second delegate passed to
            // WrapAsync.
            await ErrorCatcher.WrapAsync(
            async () =>
            {
                IsRefreshInProgress = true;

                var attachments = await _attachmentService.GetAttachmentThumbnails(CurrentItem);
                Attachments = attachments.ToObservableCollection();
            },
                () =>
                {
                    IsRefreshInProgress = false;
                });
        }

        public async Task SaveAttachment(AnnotatedAttachmentRequest request)
        {
            // Forwards the annotated file together with the original attachment's id and custom
            // field id. The attachment's ItemId is cast to int for the save call.
            await _itemService.SaveNewAttachment((int)request.Attachment.ItemId, request.LocalFilePath, request.Description, request.Attachment.Id, request.Attachment.CustomFieldId);
        }

        #endregion


        #region Private Methods


        private async Task AddMultipleAttachments(IEnumerable<MediaFile> photos)
        {
            // Saves every selected photo in one call with a null third argument. Unlike the
            // single-photo path, no description is staged.
            await _itemService.SaveMultipleAttachments(CurrentItemId, photos.ToList(), null);
        }

        private async Task AddAttachment(string path, string description)
        {
            IsItemChanged?.OnNext(true);
            var attachment = await _itemService.SaveNewAttachment(CurrentItemId, path, description);
            // The thumbnail path may already be cached. Invalidating it in every cache type makes
            // the list load the new image and not a stale one.
            await ImageService.Instance.InvalidateCacheEntryAsync(attachment.ThumbnailPath, CacheType.All);
        }

        private async Task OpenAttachment(Attachment attachment)
        {
            // Entries that are opening (IsBusy) or being removed (IsDeleting) ignore taps.
            // Together with the IsBusy flag set by the open methods, this stops a second popup for
            // the same entry.
            if (attachment.IsBusy || attachment.IsDeleting)
            {
                return;
            }

            // The panel's delete and annotate rights are copied onto the attachment before
            // navigating, so the popup gets them through the request's Attachment.
            attachment.CanDelete = CanDeleteAttachment;
            attachment.CanAnnotate = CanAnnotateAttachment;

            // FileAttachment is tested first. An entry that matches neither case, such as a
            // comment, opens nothing.
            switch (attachment)
            {
                case FileAttachment _:
                    await OpenFileAttachment(attachment);
                    break;

                case ImageAttachment _:
                    await OpenImageAttachment(attachment);
                    break;
            }
        }


        private async Task RefreshImageCache(Attachment attachment)
        {
            // Every cache refresh also reports the item as changed.
            IsItemChanged?.OnNext(true);
            await ImageService.Instance.InvalidateCacheEntryAsync(attachment.ThumbnailPath, CacheType.All);
        }


        private async Task AddAttachmentAndRefreshCache(Attachment attachment)
        {
            await RefreshImageCache(attachment);
            Attachments.Insert(0, attachment);
        }

        private async Task DeleteAttachmentAndRefreshCache(Attachment attachment)
        {
            await RefreshImageCache(attachment);

            // Looks up the list's own instance by Id. If nothing matches, Remove receives null and
            // the collection is left unchanged.
            var attachmentToDelete = Attachments.FirstOrDefault(x => x.Id == attachment.Id);
            Attachments.Remove(attachmentToDelete);
        }

        private Attachment GetAttachment(int attachmentId)
        {
            return Attachments.FirstOrDefault(a => a.Id == attachmentId);
        }

        /// <summary>
        /// async void because it is the target of a synchronous subscription. Its awaits run after
        /// SafeSubscribe has handed control back.
        /// </summary>
        private async void OnAttachmentSaved(SaveAttachmentNotification data)
        {
            IsItemChanged?.OnNext(true);

            var attachment = GetAttachment(data.AttachmentId);
            if (attachment != null)
            {
                attachment.ServerId = data.ServerId;             
            }
            else
            {
                // An attachment not yet in the list is loaded by id, given its concrete type by
                // ResolveType and added at the top.
                var newAttachment = (await _attachmentService.GetAttachmentById(data.AttachmentId)).ResolveType();
                Attachments.Insert(0, newAttachment);
            }
        }

        private async Task DeleteAttachmentAndRefreshCache(int attachmentId)
        {
            // The item is reported as changed even when no matching entry is found.
            IsItemChanged?.OnNext(true);
            var attachment = GetAttachment(attachmentId);
            if (attachment != null)
            {
                await DeleteAttachmentAndRefreshCache(attachment);
            }
        }

        private void RemovingAttachment(Attachment attachment)
        {
            IsItemChanged?.OnNext(true);

            var attachmentToDelete = GetAttachment(attachment.Id);
            if (attachmentToDelete != null)
            {
                attachmentToDelete.IsDeleting = true;
            }

            DeleteAttachmentAndRefreshCache(attachmentToDelete);
        }

        /// <summary>
        /// When comments cannot be saved, text alone never enables sending. HasAttachment is
        /// cleared only when no media is staged, and otherwise left as it is.
        /// </summary>
        private void OnDescriptionChanged(string newTextValue)
        {
            if (!CanSaveComment)
            {
                if (MediaFile == null)
                {
                    HasAttachment = false;
                }

                return;
            }

            // When comments can be saved, either staged media or any text enables sending.
            // Example: no MediaFile and text "ok" gives true; no MediaFile and empty text gives
            // false.
            HasAttachment = MediaFile != null || !string.IsNullOrEmpty(newTextValue);
        }

        private async Task OnAttachButtonClick()
        {
            try
            {
                // The dialog returns the label the user chose, which is compared with the
                // localized resource strings. Null or empty means the dialog was dismissed. An
                // unknown label falls through without doing anything.
                var selection = await DialogService.ShowAttachmentDialog(true);
                if (string.IsNullOrEmpty(selection))
                {
                    return;
                }

                if (selection.Equals(AppResources.TakePhoto))
                {
                    await TakePhotoCommandInternal();
                }
                else if (selection.Equals(AppResources.SelectPicture))
                {
                    await SelectPhotosCommandInternal();
                }
                else if (selection.Equals(AppResources.SelectMultiplePictures))
                {
                    await SelectPhotosCommandInternal(true);
                }
            }
            catch (PermissionException)
            {
                // On Android we need the Camera permission, if this is declined on Android we must send the user to the settings as Android does not show
                // the popup for declined permissions anymore and the PermissionRequest will silently fail without a popup.
                var settings = await DialogService.ShowConfirmAsync(AppResources.NoPermissionsTitle, AppResources.NoPermissionsBody, AppResources.OpenSettings, AppResources.Back);
                if (settings)
                {
                    AppInfo.ShowSettingsUI();
                }
            }
            finally
            {
                // Runs on every exit, including a cancel or a permission failure, so the attach
                // button accepts the next tap.
                SingleClickCommandAsync.ResetLastClick();
            }
        }

        private async Task<bool> CheckStoragePermission()
        {
            // Each permission check reads the current status, shows an alert if it is not granted
            // and returns that status. Callers stop when it is false.
            var hasStoragePermission = await PermissionHelperWrapper.GetPermissionStatus<StoragePermission>();

            if (!hasStoragePermission)
            {
                await DialogService.ShowAlertAsync(AppResources.Attention, AppResources.StoragePermissionRequiredToUploadAttachments, AppResources.OK);
            }
            
            return hasStoragePermission;
        }

        private async Task<bool> CheckCameraPermission()
        {
            var hasPermission = await PermissionHelperWrapper.GetPermissionStatus<CameraPermission>();
            
            if (!hasPermission)
            {
                await DialogService.ShowAlertAsync(AppResources.Attention, AppResources.CameraPermissionRequiredToUploadAttachments, AppResources.OK);
            }
            
            return hasPermission;
        }

        private async Task<bool> CheckPhotosPermission()
        {
            var hasPermission = await PermissionHelperWrapper.GetPermissionStatus<PhotosPermission>();
            
            if (!hasPermission)
            {
                await DialogService.ShowAlertAsync(AppResources.Attention, AppResources.CameraPermissionRequiredToUploadAttachments, AppResources.OK);
            }
            
            return hasPermission;
        }

        private async Task TakePhotoCommandInternal()
        {
            // The busy indicator is shown first, and every early return below hides it again.
            IsImageIndicatorVisible = true;
            await Task.Delay(300);

            // The storage permission is checked only on Android with a major version below 13.
            // After that come camera availability and then the camera permission, each ending the
            // capture with the indicator hidden.
            if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major < 13 && !await CheckStoragePermission())
            {
                IsImageIndicatorVisible = false;
                return;
            }

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DialogService.ShowAlertAsync(AppResources.NoCamera, AppResources.NoCameraAvailable, AppResources.OK);
                IsImageIndicatorVisible = false;
                return;
            }

            if (!await CheckCameraPermission())
            {
                IsImageIndicatorVisible = false;
                return;
            }

            // The file name embeds DateTime.Now.Ticks, so photos taken in sequence get distinct
            // names.
            var storeCameraMediaOptions = new StoreCameraMediaOptions
            {
                Directory = "Velbera",
                Name = $"VelbeRa-{DateTime.Now.Ticks}.jpg"
            };

            // When a last known location exists it is attached to the capture options, with
            // missing altitude, accuracy and speed replaced by 0.
            var location = await _locationService.GetLastKnownLocation();
            if (location != null)
            {
                storeCameraMediaOptions.Location = new Plugin.Media.Abstractions.Location
                {
                    Latitude = location.Latitude,
                    Longitude = location.Longitude,
                    Altitude = location.Altitude ?? 0,
                    HorizontalAccuracy = location.Accuracy ?? 0,
                    Speed = location.Speed ?? 0
                };
            }

            FileResult capturedPhoto = null;
            Plugin.Media.Abstractions.MediaFile photo = null;
            // Android captures through Xamarin.Essentials MediaPicker, so the options built above,
            // location included, are used only by the CrossMedia path on other platforms. That
            // path is invoked on the main thread.
            if (Device.RuntimePlatform == Device.Android)
            {
                capturedPhoto = await MediaPicker.CapturePhotoAsync();
            }
            else
            {
                photo = await Device.InvokeOnMainThreadAsync(async () => await CrossMedia.Current.TakePhotoAsync(storeCameraMediaOptions));
            }

            // If the capture is cancelled both results stay null and the draft is left untouched.
            if (capturedPhoto != null || photo != null)
            {
                // Converts whichever result is non-null, then moves the file into the attachments
                // folder. The staged path and the preview point at the moved file.
                MediaFile = (capturedPhoto == null ? photo.ToMediaFile() : capturedPhoto.ToMediaFile());
                MediaFile.Path = _attachmentService.MoveImageToAttachmentsFolder(MediaFile.Path);
                HasAttachment = true;

                IsDescriptionEditorVisible = true;
                IsImageVisible = true;

                CurrentImagePath = MediaFile.Path;
                // The description is prefilled with the file name. Through the
                // DescriptionEditorText setter this also recomputes HasAttachment.
                DescriptionEditorText = Path.GetFileName(MediaFile.Path);
            }

            IsImageIndicatorVisible = false;
        }

        private async Task SelectPhotosCommandInternal(bool multipleSelection = false)
        {
            // Uses the same Android storage check as photo capture, followed by the photos
            // permission check.
            if (Device.RuntimePlatform == Device.Android && DeviceInfo.Version.Major < 13 && !await CheckStoragePermission())
            {
                return;
            }
            
            if (!await CheckPhotosPermission())
            {
                return;
            }

            List<MediaFile> photos = null;

            // Multiple selection goes through the image service. Single selection uses CrossMedia
            // on UWP and the Essentials picker, on the main thread, elsewhere. Both single paths
            // turn the result into a list of this app's MediaFile.
            if (multipleSelection)
            {
                photos = await _imageService.PickPhotosAsync();
            }
            else if (Device.RuntimePlatform == Device.UWP)
            {
                photos = (await CrossMedia.Current.PickPhotoAsync())
                    .ToSafeList()
                    .Select(p => p.ToMediaFile())
                    .ToList();
            }
            else
            {
                photos = await Device.InvokeOnMainThreadAsync(async () => (await Xamarin.Essentials.MediaPicker.PickPhotoAsync()).ToSafeList().Select(p => p.ToMediaFile()).ToList());
            }

            // With one photo, the draft is staged as in photo capture, but the file is not moved
            // into the attachments folder. With more than one, the photos are saved at once and
            // nothing is staged. With none, nothing changes.
            if (photos.Count == 1)
            {
                MediaFile = photos.First();
                HasAttachment = true;

                IsDescriptionEditorVisible = true;
                IsImageVisible = true;

                CurrentImagePath = MediaFile.Path;
                DescriptionEditorText = Path.GetFileName(MediaFile.Path);
            }
            else if (photos.Count > 1)
            {
                HasAttachment = false;
                await AddMultipleAttachments(photos);
                IsDescriptionEditorVisible = true;
            }
        }

        private async Task OnSendButtonClick()
        {
            IsImageIndicatorVisible = true;
            await Task.Delay(300);

            // Without a staged media path the editor text is sent as a comment. Otherwise the text
            // becomes the attachment's description.
            if (string.IsNullOrEmpty(MediaFile?.Path))
            {
                await AddComment(DescriptionEditorText);
            }
            else
            {
                await AddAttachment(MediaFile.Path, DescriptionEditorText);
            }

            // The draft is cleared only after the save has been awaited, so a failing save leaves
            // the draft in place.
            OnClearButtonClicked();
            SingleClickCommandAsync.ResetLastClick();
            IsImageIndicatorVisible = false;
        }

        private void OnClearButtonClicked()
        {
            // MediaFile is cleared before the text, so the OnDescriptionChanged call triggered by
            // the empty text already sees no media.
            CurrentImagePath = string.Empty;
            IsImageVisible = false;
            MediaFile = null;
            DescriptionEditorText = string.Empty;
            HasAttachment = false;
            
            // When comments are allowed the editor stays open for the next message. Otherwise it
            // is hidden along with the cleared draft.
            if (!CanSaveComment)
            {
                IsDescriptionEditorVisible = false;
            }
        }

        private async Task RefreshAttachmentsInternal()
        {
            // Without a reachable server the refresh ends silently.
            if (!NetworkStateService.IsNetworkConnectedAndServerReachable())
            {
                return;
            }

            // A locked item only shows the still-syncing alert, with an empty message, and the
            // list is not reloaded.
            if (await _itemService.IsItemLocked(CurrentItem.Id))
            {
                await DialogService.ShowAlertAsync(AppResources.ItemStillSyncing, "");
                return;
            }

            // CurrentItem is replaced before the reload because LoadAttachmentsThumbnails fetches
            // thumbnails for CurrentItem.
            CurrentItem = await _itemService.GetUpdatedItem(CurrentItem);
                
            await LoadAttachmentsThumbnails();
        }

        private async Task OpenImageAttachment(Attachment attachment)
        {
            // IsBusy makes OpenAttachment ignore further taps on this entry until the navigation
            // has been awaited.
            attachment.IsBusy = true;
            
            // Xamarin cancels the currently running navigation when navigation more than one time in short succession.
            // Thus when a double tap tries to open more than one attachment, only the last attachment has a chance of opening.
            // The only viable solution is waiting before navigating to allow for multiple navigations to queue.
            await Task.Delay(300);

            var request = new AttachmentNavigationRequest { Attachment = attachment };
            await NavigateTo<AttachmentPopUpViewModel>(request);
            
            attachment.IsBusy = false;
        }

        private async Task OpenFileAttachment(Attachment attachment)
        {
            // Unlike images, file attachments navigate right away, with no delay before the popup
            // opens.
            attachment.IsBusy = true;

            var request = new AttachmentNavigationRequest { Attachment = attachment };
            await NavigateTo<FileAttachmentPopUpViewModel>(request);

            attachment.IsBusy = false;
        }
        #endregion
    }
}
