using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    /// <summary>
    /// Base of the popup view models. A popup hands its result to whoever opened it with
    /// NavigateToAndGetResult through SetPopupResult, which also closes it. The weaving adds no
    /// equality check to its setters, so setting the same error message again still shows it.
    /// </summary>
    [PropertyChanged.DoNotCheckEquality]
    public class BasePopupViewModel : NavigationViewModel
    {
        /// <summary>Wrong PINs in a row after which PIN entry is blocked for one minute.</summary>
        protected const int IncorrectPinAttemptsBeforeBlockProfileOne = 3;

        /// <summary>Wrong PINs in a row after which PIN entry is blocked for five minutes.</summary>
        protected const int IncorrectPinAttemptsBeforeBlockProfileTwo = 5;

        private bool _isClosing;

        public BasePopupViewModel(INavigationService navigationService, IDialogService dialogService, IAnalytics analytics,
            ErrorCatcher errorCatcher, IItemService itemService = null, IUpdateService updateService = null,
            INetworkStateService networkStateService = null, IFeatureChecker featureChecker = null, IListService listService = null,
            object popupPageCreatorFactory = null, object modalSlidingPopupPageCreatorFactory = null,
            IEventAggregator eventAggregator = null)
            : base(navigationService, analytics, errorCatcher, dialogService, eventAggregator, featureChecker, itemService,
                listService, networkStateService, updateService)
        {
        }

        /// <summary>The popup page showing this view model, when it is on the popup stack.</summary>
        protected PopupPage PopupPage => PopupNavigation.Instance.PopupStack.LastOrDefault(p => p.BindingContext == this);

        /// <summary>
        /// Closes the popup and then completes the result the opener awaits, so the opener goes on with
        /// the popup gone (its go-back closes the opener, not this popup). While the popup is already
        /// closing itself (background tap, back button) it is closed only when forceClose is set.
        /// </summary>
        public async Task SetPopupResult<TResult>(TResult result, bool forceClose = false) where TResult : class
        {
            var page = PopupPage;
            if (page != null && (forceClose || !_isClosing))
            {
                _isClosing = true;
                // A popup closing itself (background tap, back key) may still be leaving the stack;
                // only a popup still on top is closed here, so the one below is never popped.
                // A forced close waits a moment for a popup above that is still closing (a menu that chose for it).
                await Task.Yield();
                for (var i = 0; forceClose && i < 20 && PopupNavigation.Instance.PopupStack.Contains(page) && PopupNavigation.Instance.PopupStack.LastOrDefault() != page; i++)
                    await Task.Delay(50);
                if (PopupNavigation.Instance.PopupStack.LastOrDefault() == page)
                    await NavigateBack();
            }

            switch (page)
            {
                case BasePopup<TResult> popup:
                    popup.SetResult(result);
                    break;
                case BaseDialogPopup<TResult> dialogPopup:
                    dialogPopup.SetResult(result);
                    break;
                default:
                    page?.GetType().GetMethod("SetResult")?.Invoke(page, new object[] { result });
                    break;
            }
        }

        /// <summary>Called by the popup when it closes without a choice (background tap or back button).</summary>
        public virtual void PopupOnClosed(bool withoutSelection = true)
        {
            _isClosing = true;
        }

        protected async void GoBack()
        {
            await NavigateBack();
        }

        protected Task ClearPopupStack()
        {
            return NavigationService.ClearPopupStackAsync();
        }

        public override void OnAppearing()
        {
            _isClosing = false;
            base.OnAppearing();
        }
    }
}
