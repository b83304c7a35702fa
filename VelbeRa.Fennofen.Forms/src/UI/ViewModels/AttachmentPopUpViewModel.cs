/*
 * Popup view model previewing one attachment. OnNavigatedTo reads the attachment, either from an
 * AttachmentNavigationRequest or passed directly, and shows the full local file when it exists,
 * otherwise the thumbnail. The menu command opens a ContextMenuPopupViewModel with Delete and
 * Annotate entries, enabled by the attachment's flags, and awaits the chosen entry. Delete
 * triggers removal through the item service, marks the attachment as deleting and closes with it
 * as the result. Annotate closes with the attachment as the result and then opens the annotation
 * page.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationResources;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls.ContextMenu;
using VelbeRa.Fennofen.Forms.UI.Pages.ImageAnnotation;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    /// <summary>
    /// Full-screen preview of an image attachment. Its menu deletes the attachment (the popup then
    /// returns it marked as deleting) or opens it for annotation.
    /// </summary>
    public class AttachmentPopUpViewModel : BasePopupViewModel
    {
        private readonly IItemService _itemService;
        private Attachment _attachment;
        private AttachmentsProperty _property;

        public AttachmentPopUpViewModel(INavigationService navigationService, IDialogService dialogService, IAnalytics analytics,
            ErrorCatcher errorCatcher, IItemService itemService)
            : base(navigationService, dialogService, analytics, errorCatcher, itemService)
        {
            _itemService = itemService;
            // Busy until the view runs OnImageFinishLoadingCommand.
            IsBusy = true;
            OnImageFinishLoadingCommand = new Command(() => IsBusy = false);
            OpenContextMenuAndGetResultCommand = new SingleClickCommandAsync(OpenContextMenu);
        }

        public string AttachmentName { get; private set; }
        public string AttachmentPath { get; private set; }
        public bool IsContextMenuVisible => _attachment != null && (_attachment.CanDelete || _attachment.CanAnnotate);

        public ICommand OnImageFinishLoadingCommand { get; }
        public ICommand OpenContextMenuAndGetResultCommand { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Back from its menu (closed before its choice comes back) the popup keeps its attachment.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
                return;
            var request = parameters?.GetData<AttachmentNavigationRequest>();
            // The attachment from a request wins over a bare Attachment parameter; the property is
            // known only through a request.
            _attachment = request?.Attachment ?? parameters?.GetData<Attachment>();
            _property = request?.Property;
            if (_attachment == null)
                return;

            // Example: if LocalFilePath is set but the file is gone, the thumbnail is shown.
            var hasFullImage = !string.IsNullOrEmpty(_attachment.LocalFilePath) && File.Exists(_attachment.LocalFilePath);
            AttachmentPath = hasFullImage ? _attachment.LocalFilePath : _attachment.ThumbnailPath;
            // An empty DisplayText falls back to the file name.
            AttachmentName = string.IsNullOrEmpty(_attachment.DisplayText) ? _attachment.FileName : _attachment.DisplayText;
            // IsContextMenuVisible is computed from _attachment, so it must be raised by hand
            // after _attachment changes.
            RaisePropertyChanged(nameof(IsContextMenuVisible));
        }

        private async Task OpenContextMenu()
        {
            var delete = new ContextMenuItem(AppResources.Delete, "AutomationId_AttachmentPopUp_Delete", _attachment.CanDelete);
            var annotate = new ContextMenuItem("Annotate", "AutomationId_AttachmentPopUp_Annotate", _attachment.CanAnnotate);
            var chosen = await NavigateToAndGetResult<ContextMenuPopupViewModel, ContextMenuItem>(new List<ContextMenuItem> { delete, annotate });

            // The comparison is by reference with the entries built above. Any other result, such
            // as null, does nothing.
            if (chosen == delete)
            {
                // The field id is the property's PropertyId when the popup was opened with a
                // property, otherwise the attachment's CustomFieldId. ItemId is cast to int.
                await _itemService.TriggerDeleteAttachment((int)_attachment.ItemId, _attachment, _property?.PropertyId ?? _attachment.CustomFieldId);
                // The flag is set after the trigger completes and before the result is handed
                // back, so the receiver sees IsDeleting.
                _attachment.IsDeleting = true;
                await SetPopupResult(_attachment, forceClose: true);
            }
            else if (chosen == annotate)
            {
                var attachment = _attachment;
                // The popup is closed with the attachment as its result before the annotation page
                // is opened.
                await SetPopupResult(attachment, forceClose: true);
                await NavigateTo<ImageAnnotationPageViewModel>(attachment);
            }
        }

        public override void PopupOnClosed(bool withoutSelection = true)
        {
            base.PopupOnClosed(withoutSelection);
            // After the base handling, closing sets a null Attachment result.
            SetPopupResult<Attachment>(null);
        }
    }
}
