/*
 * Handles collection app links by opening the list named by the link's id through the base class's
 * NavigateToList, then clearing the stored link.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using LocalizationResources;
using Newtonsoft.Json;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.NavigationHandler;
using VelbeRa.Fennofen.Forms.UI.Commands;

namespace VelbeRa.Fennofen.Forms.Services.AppLinkActions
{
    public class CollectionLinkAction : BaseAppLinkAction<AppLinkWithId>
    {

        /// <summary>
        /// Adds no state; all dependencies go to the base action.
        /// </summary>
        public CollectionLinkAction(INavigationService navigationService,
            IProfileService profileService,
            IAppLinksService appLinksService,
            IDialogService dialogService,
            INavigationHandler navigationHandler,
            ErrorCatcher errorCatcher)
            : base(navigationService, profileService, appLinksService, dialogService, navigationHandler, errorCatcher)
        {

        }

        protected override async Task ProceedExecution()
        {
            var listIdstring = CurrentAppLink.Id;

            // Zero fills the second argument, where WorkspaceLinkAction passes the workspace
            // server id.
            await NavigateToList(listIdstring, 0);

            // Runs only after navigation completes, so if NavigateToList throws, the current app
            // link stays set.
            AppLinksService.ClearCurrentAppLink();

        }

    }
}
