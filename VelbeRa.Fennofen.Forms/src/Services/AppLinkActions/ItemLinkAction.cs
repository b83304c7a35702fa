/*
 * Handles item app links by checking the link id, converting it to an integer and passing it to
 * the navigation handler's item navigation. The stored app link is cleared only after that
 * navigation completes.
 */
using System;
using System.Threading.Tasks;
using LocalizationResources;
using Prism.DryIoc;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Core.Services.AppLinksService.AppLinks;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.NavigationHandler;
using VelbeRa.Fennofen.Forms.UI.Commands;

namespace VelbeRa.Fennofen.Forms.Services.AppLinkActions
{
    public class ItemLinkAction : BaseAppLinkAction<AppLinkWithId>
    {
        public ItemLinkAction(INavigationService navigationService,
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
            var itemidstring = CurrentAppLink.Id;
            // A null or empty id stops the action before any navigation, with a localized "page
            // could not be opened" message; the link is then not cleared by this method.
            if (itemidstring.IsNullOrEmpty())
            {
                throw new FennofenException(AppResources.PageCouldNotBeOpened);
            }

            // The string id is converted with ToInt; the second argument is passed as true.
            await NavigationHandler.HandleItemNavigation(itemidstring.ToInt(), true);
            // Skipped if HandleItemNavigation throws, leaving the current link in place.
            AppLinksService.ClearCurrentAppLink();
        }
    }
}
