using Prism.Events;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    /// <summary>
    /// Base of the dialog popups that edit a set of fields (create item, create child item,
    /// required fields). The fields they build get the event aggregator as their context.
    /// </summary>
    public class BaseDialogPopupViewModel : BasePopupViewModel
    {
        public BaseDialogPopupViewModel(IListService listService, IDialogService dialogService, INavigationService navigationService,
            IFeatureChecker featureChecker, IEventAggregator eventAggregator, IAnalytics analytics,
            INetworkStateService networkStateService, ErrorCatcher errorCatcher)
            : base(navigationService, dialogService, analytics, errorCatcher, networkStateService: networkStateService,
                featureChecker: featureChecker, listService: listService, eventAggregator: eventAggregator)
        {
        }

        /// <summary>What the field factory hands to the fields it creates for this dialog.</summary>
        protected IEventAggregator FieldFactoryContext => EventAggregator;
    }
}
