/*
 * Opens an attachment in a pop-up chosen by its runtime type, and marks the attachment busy while
 * it navigates. OpenAttachment sends FileAttachment and ImageAttachment to their own handlers,
 * each run through the ErrorCatcher's WrapAsync. Any other Attachment subtype does nothing. Both
 * handlers set IsBusy before navigating and clear it once NavigateTo completes.
 */
using Prism.Events;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel
{
    public class AttachmentsViewModel : FennofenViewModel
    {
        public AttachmentsViewModel(INavigationService navigationService,
                                    IFeatureChecker featureChecker,
                                    IAnalytics analytics,
                                    INetworkStateService networkStateService,
                                    ErrorCatcher errorCatcher)
            : base(navigationService, analytics, errorCatcher, featureChecker, networkStateService, null, null, null)
        {

        }

        public async Task OpenAttachment(Attachment attachment)
        {
            if (attachment is FileAttachment)
            {
                await this.ErrorCatcher.WrapAsync<Attachment>(OpenFileAttachment, attachment);
            }
            else if (attachment is ImageAttachment)
            {
                await this.ErrorCatcher.WrapAsync<Attachment>(OpenImageAttachment, attachment);
            }
        }

        /// <summary>
        /// Image attachments wait 300 ms with IsBusy set before navigating, while file attachments
        /// navigate at once.
        /// </summary>
        private async Task OpenImageAttachment(Attachment attachment)
        {
            attachment.IsBusy = true;
            await Task.Delay(300);
            // The attachment itself is passed as the navigation argument to the pop-up view model.
            await NavigateTo<AttachmentPopUpViewModel>(attachment);
            attachment.IsBusy = false;
        }

        private async Task OpenFileAttachment(Attachment attachment)
        {
            attachment.IsBusy = true;
            await NavigateTo<FileAttachmentPopUpViewModel>(attachment);
            attachment.IsBusy = false;
        }
    }
}
