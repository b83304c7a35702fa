/*
 * Serves HTTP routes under /api/navigate that open pages and popups through the current Prism
 * page's NavigationViewModel. The routes also read, reset or set list filter and sorting, start a
 * barcode reader, return localized resource texts and show error dialogs. Each UI route runs
 * inside an OpenTelemetry activity that is logged as a user interaction. The item-details and
 * barcode routes share control state through IControlsService: while item details are opening,
 * controls are off, and a barcode request gets an empty response. The collection-settings route
 * turns the popup's result into list-service calls and reports the outcome as a command-type
 * string.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using MoreLinq;
using Prism.Common;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.MobileApi.Controllers;
using VelbeRa.Fennofen.Core.MobileApi.Controllers.Interfaces;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Core.MobileApi.Models;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI;
using VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup;
using VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup.Partials;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateChildItem;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Core.Services.ControlsService;
using LocalizationResources;
using VelbeRa.Fennofen.Dto.Features;

namespace VelbeRa.Fennofen.Forms.MobileApi.FormsControllers
{
    public class FormsNavigationController : BaseMobileController , INavigationController
    {
        #region Private members
        private readonly IListService _listService;
        private readonly IDialogService _dialogService;
        private readonly IAnalytics _analytics;
        private readonly INetworkStateService _networkStateService;
        private readonly IControlsService _controlsService;
        private readonly IFeatureChecker _featureChecker;
        #endregion

        public override string BaseRoute
        {
            get
            {
                return "/api/navigate";
            }
        }

        public FormsNavigationController(IListService listService, IDialogService dialogService, IAnalytics analytics, INetworkStateService networkStateService, IControlsService controlsService, IFeatureChecker featureChecker)
        {
            _listService = listService;
            _dialogService = dialogService;
            _analytics = analytics;
            _networkStateService = networkStateService;
            _controlsService = controlsService;
            _featureChecker = featureChecker;
        }

        public override void RegisterController(WebApiModule module)
        {
            // The factory returns this same instance, so every request is handled by one object
            // and its injected services.
            module.WithController(() => this);
        }

        [Route(HttpVerbs.Get, "/item-details/{serverId}/{localId}")]
        public async Task<string> NavigateToItemDetails(int serverId, int localId)
        {
            // The activity is disposed when the using block ends, so the span covers the whole
            // navigation.
            using (OpenTelemetryUtils.FennofenActivitySource.StartActivity(
                "User interacted with UI.",
                System.Diagnostics.ActivityKind.Internal,
                default(System.Diagnostics.ActivityContext),
                OpenTelemetryUtils.GetLogProperties("React - Cards View", "User tapped on an item card.")))
            {
                // Controls are switched off while the page opens; the barcode route checks this
                // and does nothing while they are off.
                _controlsService.DisableControls();

                // The current page is found from the main page. If its binding context is not a
                // NavigationViewModel, the cast gives null and this call throws
                // NullReferenceException.
                await ((PageUtilities.GetCurrentPage(Prism.PrismApplicationBase.Current.MainPage).BindingContext) as NavigationViewModel).NavigateTo<ItemDetailsPageViewModel>(new NavigateToItemRequest()
                {
                    LocalId = localId,
                    ServerId = serverId,
                });
                // Reached only when navigation finishes without throwing.
                _controlsService.EnableControls();

                return "OK";
            }
        }

        [Route(HttpVerbs.Get, "/list/{listId}/collection-settings")]
        public async Task<NavigateResponse> NavigateToListCollectionSettingsPopup(string listId)
        {
            using (OpenTelemetryUtils.FennofenActivitySource.StartActivity(
                "User interacted with UI.",
                System.Diagnostics.ActivityKind.Internal,
                default(System.Diagnostics.ActivityContext),
                OpenTelemetryUtils.GetLogProperties("React - Cards View", "User tapped on the advanced filter button.")))
            {
                // The current filter and sorting are read first and passed into the popup
                // parameters.
                var filterModel = await _listService.GetFilter(listId);

                var sortModel = await _listService.GetSorting(listId);

                // Passed to the popup as ShouldShowSorting.
                var shouldSetSorting = _featureChecker.IsEnabled(Features.EasySortCollections);

                // Only the first refined and the first original sort field are passed. A null sort
                // model or a null field list gives null here.
                var navigationParameters = new CollectionSettingsPopupParameters()
                {
                    ListId = listId,
                    FilterModel = filterModel, 
                    RefinedSortModel = sortModel?.SortFields?.FirstOrDefault(), 
                    OriginalSortModel = sortModel?.OriginalSortFields?.FirstOrDefault(),
                    ShouldShowSorting = shouldSetSorting
                };

                var navigationResult = await (((PageUtilities.GetCurrentPage(Prism.PrismApplicationBase.Current.MainPage).BindingContext) as NavigationViewModel).NavigateToAndGetResult<CollectionSettingsPopupViewModel, CollectionSettingsResult>(navigationParameters));
                
                // None stays the answer when the popup returns no reset, no filter command and no
                // sort order.
                var commandType = CollectionSettingsCommandType.None;

                // A reset clears both filter and sorting and returns at once, so any filter or
                // sort choices in the same result are ignored.
                if (navigationResult.ShouldResetSettings)
                {
                    await _listService.ResetFilter(listId);
                    await _listService.ResetSorting(listId);

                    commandType = CollectionSettingsCommandType.ResetSettings;                    

                    return new NavigateResponse { Data = commandType.ToString() };
                }

                // Example: FilterCommandType None with SortOrder None returns "None" and makes no
                // list-service call.
                if (navigationResult.FilterCommandType == FilterCommandType.None && navigationResult.SortOrder == SortOrder.None)
                {
                    return new NavigateResponse { Data = commandType.ToString() };
                }

                // Any filter command other than None, or any sort order, reaches this point. Only
                // SetFilter writes a filter, but the answer is SetNewSettings either way.
                commandType = CollectionSettingsCommandType.SetNewSettings;

                if (navigationResult.FilterCommandType == FilterCommandType.SetFilter)
                {
                    await _listService.SetFilter(navigationResult.FilterProperties, listId);
                }

                if (navigationResult.SortOrder != SortOrder.None)
                {
                    // The new sort is a single field at sequence 0. For example,
                    // SortOrder.Descending gives Ascending = false.
                    var sortFieldModel = new SortModel()
                    {
                        FieldId = navigationResult.SortFieldId,
                        Sequence = 0,
                        Ascending = navigationResult.SortOrder == SortOrder.Ascending
                    };

                    await _listService.SetSorting(sortFieldModel, listId);
                }

                // The update time is bumped after the filter and sort writes, whenever new
                // settings were applied.
                await _listService.UpdateLastUpdateTime(listId);

                return new NavigateResponse { Data = commandType.ToString() };
            }
        }

        [Route(HttpVerbs.Get, "/child-list/{listId}/cni")]
        public async Task<string> NavigateToChildItemCNI(string listId, [QueryField] int parentListId, [QueryField] int parentItemId, [QueryField] string childListName)
        {            
            using (OpenTelemetryUtils.FennofenActivitySource.StartActivity(
                "User interacted with UI.",
                System.Diagnostics.ActivityKind.Internal,
                default(System.Diagnostics.ActivityContext),
                OpenTelemetryUtils.GetLogProperties("React - Cards View", "User tapped on the CNI button.")))
            {
                // listId arrives as route text, and Convert.ToInt32 throws FormatException for
                // non-numeric text. The parent ids and the child list name come from the query
                // string.
                await ((PageUtilities.GetCurrentPage(Prism.PrismApplicationBase.Current.MainPage).BindingContext) as NavigationViewModel).NavigateTo<CreateChildItemPopupViewModel>(new CreateNewItemNavigationRequest()
                {
                    ChildListServerId = Convert.ToInt32(listId),
                    ListId = parentListId,
                    ParentItemId = parentItemId,
                    ChildListName = childListName,
                });

                return "OK";
            }
        }

        [Route(HttpVerbs.Get, "/list/barcode-scan")]
        public async Task<NavigateResponse> NavigateToBarcodeScanner()
        {
            using (OpenTelemetryUtils.FennofenActivitySource.StartActivity(
                "User interacted with UI.",
                System.Diagnostics.ActivityKind.Internal,
                default(System.Diagnostics.ActivityContext),
                OpenTelemetryUtils.GetLogProperties("React - Cards View", "User tapped on the barcode scanner button.")))
            {
                // While controls are disabled (for example, while item details are opening), an
                // empty response with Data unset is returned.
                if (!_controlsService.AreControlsEnabled())
                {
                    return new NavigateResponse();
                }

                // A new reader is created for each request and uses the shared analytics and
                // dialog services.
                var barCodeReader = new BarCodeReader(_analytics, _dialogService);
                var code = await barCodeReader.ReadCode();

                return new NavigateResponse { Data = code };
            }
        }
        
        [Route(HttpVerbs.Get, "/getResources")]
        public ResourceDataResponse GetResources()
        {
            // We need to check if the app has connectivity and the server is reachable for deciding the source for data.
            return new ResourceDataResponse
            {
                SearchPlaceholder = _networkStateService.IsNetworkConnectedAndServerReachable() ? AppResources.SearchItemsRemote : AppResources.SearchItemsLocal,
                NoSearchResultMessage = AppResources.NoSearchResult,
                IsConnectionAvailable = _networkStateService.IsNetworkConnectedAndServerReachable(),
            };
        }

        [Route(HttpVerbs.Post, "/error-dialog")]
        public async Task<string> NavigateToErrorDialog()
        {
            try
            {
                // The body carries an error code that may be JSON-quoted. Stripping quotes turns
                // "FetchItems" (quotes included) into FetchItems.
                string errorCode = await HttpContext.GetRequestBodyAsStringAsync();
                errorCode = errorCode.Replace("\"", "");
                string errorMessage;
                // A code that matches no case gets the generic unknown-error text.
                GetErrorMessage(errorCode, out errorMessage);
                await _dialogService.ShowErrorAsync(errorMessage, "");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                await _dialogService.ShowErrorAsync(AppResources.Unknown_error, "");
                return "Server Error";
            }
            return "OK";
        }

        /// <summary>
        /// The error codes the caller may post. The switch compares them exactly and
        /// case-sensitively, so the posted text must match character for character.
        /// </summary>
        private const string FETCH_ITEMS = "FetchItems";
        private const string SCAN_BARCODE = "ScanBarcode";
        private const string NAVIGATING_TO_ITEM = "NavigatingToItem";
        private const string ADVANCED_FILTER = "AdvancedFilter";
        /// <summary>
        /// Maps an error code to localized message text. The default case means errorMessage is
        /// assigned on every path.
        /// </summary>
        public void GetErrorMessage (string errorCode, out string errorMessage)
        {
            switch (errorCode)
            {
                case FETCH_ITEMS:
                    errorMessage = AppResources.FetchItemsError;
                    break;
                case SCAN_BARCODE:
                    errorMessage = AppResources.ScanBarcodeError;
                    break;
                case NAVIGATING_TO_ITEM:
                    errorMessage = AppResources.NavigatingToItemError;
                    break;
                case ADVANCED_FILTER:
                    errorMessage = AppResources.AdvancedFilterError;
                    break;
                default:
                    errorMessage = AppResources.Unknown_error;
                    break;
            }
        }
    }
}
