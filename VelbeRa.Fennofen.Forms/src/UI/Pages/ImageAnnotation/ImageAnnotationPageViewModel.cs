/*
 * Backs an image annotation page. On a fresh navigation it takes the attachment passed as
 * navigation data and encodes its file with PictureEncoder into Base64Image, recording the byte
 * size for the view. On save it decodes Base64Image and writes the bytes to a new file beside the
 * original. If the attachment belongs to an item (ItemId above zero), the old attachment is
 * removed from that item and deleted, and a request describing the new file goes back to the
 * previous page; otherwise that page receives null.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using SkiaSharp;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.AttachmentService;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Trace.Utilities;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ImageAnnotation
{
    public class ImageAnnotationPageViewModel : FennofenViewModel
    {
        private readonly IItemService _itemService;
        private readonly IAttachmentService _attachmentService;
        private Attachment _attachment;
        private long _imageFileSizeInBytes;
        private string _base64Image;

        public long ImageFileSizeInBytes
        {
            get => _imageFileSizeInBytes;
            set => SetProperty(ref _imageFileSizeInBytes, value);
        }

        public string Base64Image
        {
            get => _base64Image;
            set => SetProperty(ref _base64Image, value);
        }

        public ICommand CancelAnnotationCommand { get; }
        public ICommand SaveAnnotatedImageCommand { get; }

        public ImageAnnotationPageViewModel(
            INavigationService navigationService,
            IFeatureChecker featureChecker,
            IAnalytics analytics,
            INetworkStateService networkStateService,
            IItemService itemService,
            ErrorCatcher errorCatcher,
            IAttachmentService attachmentService,
            IDialogService dialogService = null
        ) : base(navigationService, analytics, errorCatcher, featureChecker, networkStateService, dialogService)
        {
            _itemService = itemService;
            _attachmentService = attachmentService;

            CancelAnnotationCommand =
                new ErrorCommand(CancelAnnotation);
            SaveAnnotatedImageCommand =
                new ErrorCommandAsync(SaveAnnotatedImage);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Loading runs only on new navigation, so returning to this page keeps the current
            // edit.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {

                _attachment = parameters.GetData<Attachment>();
                // With no attachment, the page leaves at once, so save never runs with a null
                // _attachment.
                if (_attachment == null)
                {
                    NavigateBack();
                    return;
                }

                // A missing file makes the FileStream constructor throw.
                using (FileStream fs = new FileStream(_attachment.LocalFilePath, FileMode.Open, FileAccess.Read))
                {
                    ImageFileSizeInBytes = fs.Length;
                    Base64Image = PictureEncoder.Encode(fs);
                }

            }
        }

        private void CancelAnnotation()
        {
            NavigateBack();
        }

        public async Task SaveAnnotatedImage()
        {
            // The data URL prefix is stripped before decoding; invalid base64 throws
            // FormatException.
            var convertedBinaryImage = Convert.FromBase64String(Base64Image.Replace("data:image/png;base64,", ""));

            // Drops the last four characters, assuming a dot and three-letter extension:
            // "photo.png" becomes "photo_Edited.jpg"; names under four characters throw.
            var fileNameModified = _attachment.FileName.Substring(0, _attachment.FileName.Length - 4) + "_Edited.jpg";

            // Replace swaps every occurrence of the file name in the path, including any in
            // directory names.
            var newLocalFilePath = _attachment.LocalFilePath.Replace(_attachment.FileName, fileNameModified);

            // A description that only repeated the old file name follows the rename; any other
            // description is kept.
            var newDescription = _attachment.Description?.Equals(_attachment.FileName) == true ? fileNameModified : _attachment.Description;

            // CreateNew throws if the edited file already exists, such as on a second save of the
            // same attachment, before anything is deleted.
            using (var fileStream = new FileStream(newLocalFilePath, FileMode.CreateNew, FileAccess.Write))
            {
                await fileStream.WriteAsync(convertedBinaryImage, 0, convertedBinaryImage.Length);
            }

            // delete old, only once the edited file is written, so a failed save keeps the original
            if (_attachment.ItemId > 0)
            {
                // if attachment item is existing in DB, we need to remove the attachment from the item itself and also delete the attachment itself
                await _itemService.TriggerDeleteAttachment((int)_attachment.ItemId, _attachment, _attachment.CustomFieldId);
                await _attachmentService.DeleteAttachment(_attachment);
            }

            // delete old => add new file
            AnnotatedAttachmentRequest annotatedAttachment = null;
            // Attachments not yet stored on an item yield no request, so the caller gets null.
            if (_attachment.ItemId > 0)
            {
                annotatedAttachment = new AnnotatedAttachmentRequest
                {
                    Attachment = _attachment,
                    LocalFilePath = newLocalFilePath,
                    Description = newDescription
                };
            }

            // navigate back to add-item/edit-item screen with data
            await NavigateBack(annotatedAttachment);
        }
    }
}
