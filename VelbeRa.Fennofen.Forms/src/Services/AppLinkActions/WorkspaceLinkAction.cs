/*
 * Handles workspace app links by looking the workspace up in the profile by the link id. If it is
 * missing, it opens the home or welcome page and shows a no-access alert. Otherwise it opens the
 * workspace cover page or, without one, the list of the workspace's first navigation group with an
 * alert. The stored link is cleared on each path that finishes without an exception.
 */
using System;
using System.Threading.Tasks;
using LocalizationResources;
using Newtonsoft.Json;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.NavigationHandler;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.WorkspaceCover;

namespace VelbeRa.Fennofen.Forms.Services.AppLinkActions
{
    public class WorkspaceLinkAction : BaseAppLinkAction<AppLinkWithId>
    {
        public WorkspaceLinkAction(INavigationService navigationService,
            IProfileService profileService,
            IAppLinksService appLinksService,
            INavigationHandler navigationHandler,
            IDialogService dialogService,
            ErrorCatcher errorCatcher)
            : base(navigationService, profileService, appLinksService, dialogService, navigationHandler, errorCatcher)
        {
        }

        protected override async Task ProceedExecution()
        {
            var workspaceIdstring = CurrentAppLink.Id;
            // The string id is converted to an integer here and again for the model and the
            // navigation group lookup.
            var workspace = ProfileService.GetWorkspaceById(workspaceIdstring.ToInt());
            if (workspace == null)
            {
                // The alert is a continuation, so it starts once navigation ends, whether
                // navigation succeeded or failed; the message comes from the override below.
                await NavigationHandler.NavigateToHomePageOrWelcomePage(true)
                .ContinueWith(t => DialogService.ShowAlertAsync(ItemNotFoundErrorMessage()));
                AppLinksService.ClearCurrentAppLink();
                return;
            }
            // The cast to WorkspaceDTOV1 throws InvalidCastException if the profile returns
            // another workspace type.
            var workspaceModel = new WorkspaceModel
            {
                ServerId = workspaceIdstring.ToInt(),
                IsCoverPageVisible = workspace.IsCoverPageVisible,
                Label = ((WorkspaceDTOV1)workspace).Label
            };

            if (workspaceModel.IsCoverPageVisible)
            {
                await NavigationService.NavigateTo<WorkspaceCoverPageViewModel>(workspaceModel);
            }
            else
            {
                // Finds the first child in the workspace's navigation group; its ListId is the
                // list opened, and the workspace server id goes along with it.
                var navGroup = ProfileService.GetFirstChildInNavGroupByWorkspaceId(workspaceIdstring.ToInt());
                await NavigateToList(navGroup.ListId, workspaceModel.ServerId);
                // The alert is started on the thread pool after the list navigation has been
                // awaited.
                await Task.Run(() => { return DialogService.ShowAlertAsync(AppResources.NoCoverPagePriv); });
            }

            // Both visible and hidden cover-page paths end here; an exception in either path skips
            // the clear.
            AppLinksService.ClearCurrentAppLink();
        }

        /// <summary>
        /// Replaces the base message so a missing workspace is reported with the localized
        /// no-access text.
        /// </summary>
        protected override string ItemNotFoundErrorMessage()
        {
            return AppResources.NoAccess;
        }
    }
}
