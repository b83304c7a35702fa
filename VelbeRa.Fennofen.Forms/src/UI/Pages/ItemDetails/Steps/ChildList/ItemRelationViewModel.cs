/*
 * Backs a popup that shows a web page listing relations for one field of an item. Opening the
 * popup, or coming back to it, reads an ItemRelationNavigationRequest from the navigation
 * parameters, takes the item and field ids (preferring those on its property) and builds the page
 * URL. After that, Refresh only posts a reload message. All messages to the page go out through
 * WebMessage: network changes post reachability together with the search placeholder, and
 * refreshes post a reload request. The network subscription made in the constructor is removed in
 * Destroy.
 */
using System;
using System.Threading.Tasks;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.MobileApi;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using LocalizationResources;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList
{
    public class ItemRelationViewModel : BasePopupViewModel, IStepAccessor, IInitializeModel, IRefreshable
    {
        #region Fields

        private readonly INetworkStateService _networkStateService;
        private WebViewMessage _webMessage;
        /// <summary>
        /// Holds the ids used for the URL; InitializeInternalAsync may overwrite them with the ids
        /// from the property.
        /// </summary>
        private ItemRelationNavigationRequest _navigationRequest;
        private string _searchPlaceHolder;
        private string _tabName;
        private string _itemRelationUrl;
        private ItemRelationProperty _property;
        /// <summary>
        /// Set only after the URL is built; both Refresh and OnNavigatedTo check it.
        /// </summary>
        private bool _isInitialized;
        private StepItemViewModel _step;
        #endregion

        #region Properties
        /// <summary>
        /// Every send assigns a new WebViewMessage; this class uses the Action values "Network" and
        /// "Refresh".
        /// </summary>
        public WebViewMessage WebMessage
        {
            get => _webMessage;
            set => SetProperty(ref _webMessage, value);
        }

        public string SearchPlaceHolder
        {
            get => _searchPlaceHolder;
            // Unlike the other properties, this one goes through the UI-thread setter; it is also
            // written from the ServerStatusChanged handler.
            set => SetPropertyOnUiThread(ref _searchPlaceHolder, value);
        }

        public string TabName
        {
            get => _tabName;
            set => SetProperty(ref _tabName, value);
        }

        public string ItemRelationUrl
        {
            get => _itemRelationUrl;
            set => SetProperty(ref _itemRelationUrl, value);
        }

        /// <summary>
        /// If Step is set before initialization, its Refresh callback is wired to this view model's
        /// Refresh.
        /// </summary>
        public StepItemViewModel Step
        {
            get => _step;
            set => SetProperty(ref _step, value);
        }
        #endregion

        #region Constructor
        public ItemRelationViewModel(INavigationService navigationService, IAnalytics analytics,
            INetworkStateService networkStateService, IDialogService dialogService, ErrorCatcher errorCatcher)
            : base(navigationService, dialogService, analytics, errorCatcher)
        {

            _networkStateService = networkStateService;
            // The subscription lasts until Destroy removes it.
            _networkStateService.ServerStatusChanged += OnNetworkStatusChanged;

        }
        #endregion
        #region Public Methods
        public Task InitializeAsync(object parameter)
        {
            // The wrapped work is synchronous, so the returned task is already complete once the
            // call returns.
            ErrorCatcher.Wrap(() =>
            {
                InitializeInternalAsync(parameter);
            });

            return Task.CompletedTask;
        }


        /// <inheritdoc />
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Initialization runs here when the popup opens (a field's tap) and on back navigation,
            // and only when the parameters carry an ItemRelationNavigationRequest.
            if (parameters?.GetNavigationMode() == NavigationMode.Back || !_isInitialized)
            {
                base.OnNavigatedTo(parameters);

                var navigationRequest = parameters.GetData<ItemRelationNavigationRequest>();
                if (navigationRequest != null)
                {
                    await InitializeAsync(navigationRequest);
                }
            }
        }

        /// <summary>
        /// Reload the page to reflect any added/removed items
        /// </summary>
        public Task Refresh(bool fetchFromServer, Item item = null)
        {
            ErrorCatcher.Wrap(() =>
            {
                // Before the first initialization, a refresh does nothing; the first load comes
                // from OnNavigatedTo.
                if (_isInitialized)
                {
                    Reload();
                }
            });

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public override void Destroy()
        {
            base.Destroy();
            // Unsubscribing stops the service from calling into this instance after it is
            // destroyed.
            _networkStateService.ServerStatusChanged -= OnNetworkStatusChanged;
        }

        #endregion
        #region Private Methods

        private void InitializeInternalAsync(object parameter)
        {
            // This runs before the request is read, so the page gets the network state and
            // placeholder even if the cast below fails.
            UpdateSearchPlaceHolder();

            // The parameter must be an ItemRelationNavigationRequest; any other type throws here,
            // inside ErrorCatcher.Wrap.
            _navigationRequest = (ItemRelationNavigationRequest)parameter;

            _property = _navigationRequest.Property;
            if (_property != null)
            {
                // The property's ids win only when they have values; for example, request ItemId 5
                // with property ItemId 12 gives a URL built from 12.
                if (_property.ItemId.HasValue)
                {
                    _navigationRequest.ItemId = _property.ItemId.Value;
                }
                if (_property.FieldId.HasValue)
                {
                    _navigationRequest.FieldId = _property.FieldId.Value;
                }
            }

            // Falls back to an empty tab name when the request has no tab model.
            TabName = _navigationRequest.TabModel?.TabName ?? string.Empty;

            if (Step != null)
            {
                Step.Refresh = () =>{ Refresh(true); };
            }

            // The constant's format placeholders receive ItemId first and FieldId second.
            ItemRelationUrl = string.Format(
                PageUrlConstants.ITEM_RELATION_VIEW_URL,
                _navigationRequest.ItemId,
                _navigationRequest.FieldId);

            // Set last, so Refresh is ignored until the URL exists.
            _isInitialized = true;
        }

        private void Reload()
        {
            // The URL stays the same; a Refresh message with Data true asks the loaded page to
            // reload itself.
            WebMessage = new WebViewMessage
            {
                Action = "Refresh",
                Data = true
            };
        }

        private void UpdateSearchPlaceHolder()
        {
            // Chooses the remote or the local search text depending on whether the network is
            // connected and the server can be reached.
            SearchPlaceHolder = _networkStateService.IsNetworkConnectedAndServerReachable() ?
                AppResources.SearchItemsRemote :
                AppResources.SearchItemsLocal;

            // The payload carries reachability and the chosen placeholder text, sent under the
            // name "parent".
            WebMessage = new WebViewMessage()
            {
                Action = "Network",
                Data = new { ServerReachable = _networkStateService.IsNetworkConnectedAndServerReachable(), parent = SearchPlaceHolder }
            };
        }

        private void OnNetworkStatusChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            // The event arguments are ignored, and the current state is read again from the
            // service.
            UpdateSearchPlaceHolder();
        }

        #endregion
    }
}
