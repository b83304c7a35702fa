/*
 * Shows native alerts and confirmations, coloured message popups and the attachment action sheet.
 * Every method except the action sheet first checks that it runs on a known platform and on the
 * main thread. If so it calls the UI directly; otherwise it marshals the call with
 * Device.InvokeOnMainThreadAsync. Coloured popups are not built here: they are requested by
 * publishing a navigation to AlertMessageViewModel through the event aggregator, carrying the
 * header, text and colour.
 */
using System.Threading.Tasks;
using Prism.Events;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Forms.Common.PermissionHelper;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using XFColor = Xamarin.Forms.Color;
using LocalizationResources;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace VelbeRa.Fennofen.Forms.Services.DialogService
{
    public class DialogService : IDialogService
    {
        private readonly IEventAggregator _eventAggregator;

        public DialogService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public async Task ShowAlertAsync(string title, string message, string buttonLabel)
        {
            // On an unknown platform the call is always marshalled, even when the caller is
            // already on the main thread.
            if (DeviceInfo.Platform != DevicePlatform.Unknown && MainThread.IsMainThread)
            {
                await Application.Current.MainPage.DisplayAlert(title, message, buttonLabel);
            }
            else
            {
                await Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(title, message, buttonLabel));
            }
        }

        public async Task<bool> ShowConfirmAsync(string title, string message, string okLabel, string cancelLabel)
        {
            if (DeviceInfo.Platform != DevicePlatform.Unknown && MainThread.IsMainThread)
            {
                return await Application.Current.MainPage.DisplayAlert(title, message, okLabel, cancelLabel);
            }

            return await Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(title, message, okLabel, cancelLabel));
        }
        
        /// <summary>
        /// Green popup. Unlike the three-argument overload above, it uses the event-aggregator
        /// popup rather than a native alert.
        /// </summary>
        public async Task ShowAlertAsync(string message, string header = "") //used when a message needs to be shown in the dialog
        {
            await ShowDialogAsync(message, XFColor.ForestGreen, header);
        }

        public async Task ShowErrorAsync(string subHeader, string header = "")
        {
            await ShowDialogAsync(subHeader, XFColor.Red, header);
        }

        /// <summary>
        /// The returned task completes once the navigation request is published, not when the popup
        /// closes.
        /// </summary>
        public async Task ShowDialogAsync(string message, XFColor backgroundColor, string header)
        {
            if (DeviceInfo.Platform != DevicePlatform.Unknown && MainThread.IsMainThread)
            {
                await NavigateToAlertMessage(message, backgroundColor, header);
            }
            else
            {
                await Device.InvokeOnMainThreadAsync(() => NavigateToAlertMessage(message, backgroundColor, header));
            }
        }

        public async Task<string> ShowAttachmentDialog(bool multipleAttachmentsEnabled)
        {
            // Any open message popups are removed before the permissions are read and the sheet is
            // built.
            await PopupNavigationUtils.PopAllMessagePopupsFromStack();

            var isCameraPermissionEnabled = await PermissionHelperWrapper.GetPermissionStatus<CameraPermission>();
            var isStoragePermissionEnabled = await PermissionHelperWrapper.GetPermissionStatus<StoragePermission>();

            // Options follow permissions: camera permission adds taking a photo, and storage
            // permission adds picking one picture. The multiple-pictures option depends only on
            // the flag, not on storage permission. With neither permission and the flag off, a
            // PermissionException is thrown instead of showing an empty sheet.
            var displayedOptions = new System.Collections.Generic.List<string>();

            if (isCameraPermissionEnabled)
            {
                displayedOptions.Add(AppResources.TakePhoto);
            }

            if (isStoragePermissionEnabled)
            {
                displayedOptions.Add(AppResources.SelectPicture);
            }

            if (multipleAttachmentsEnabled)
            {
                displayedOptions.Add(AppResources.SelectMultiplePictures);
            }

            if (displayedOptions.Count == 0)
            {
                throw new Xamarin.Essentials.PermissionException(AppResources.NoPermissionsBody);
            }

           // Returns the text of the tapped button, as DisplayActionSheet does.
           return await Application.Current.MainPage.DisplayActionSheet(null, AppResources.Cancel, null, displayedOptions.ToArray());
        }

        private Task NavigateToAlertMessage(string subHeader, XFColor backgroundColor, string header)
        {
            // Any popup without a header gets the error headline, including green alerts from
            // ShowAlertAsync.
            if (header.IsNullOrEmpty())
            {
                header = AppResources.ErrorHeadline;
            }

            (_eventAggregator).NavigateTo<AlertMessageViewModel>(new System.Tuple<string, string, XFColor>(header, subHeader, backgroundColor));

            return Task.CompletedTask;
        }
    }
}
