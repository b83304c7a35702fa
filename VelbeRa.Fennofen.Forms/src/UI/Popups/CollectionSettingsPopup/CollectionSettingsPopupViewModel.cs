namespace VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using LocalizationResources;
    using Plugin.Connectivity.Abstractions;
    using Prism.Navigation;
    using Rg.Plugins.Popup.Pages;
    using VelbeRa.Controls.Mvvm;
    using VelbeRa.Fennofen.Core.Models;
    using VelbeRa.Fennofen.Core.Navigation;
    using VelbeRa.Fennofen.Core.Services.ListService;
    using VelbeRa.Fennofen.Forms.Common;
    using VelbeRa.Fennofen.Forms.Services.DialogService;
    using VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup.Partials.SortView;
    using VelbeRa.Fennofen.Forms.UI.ViewModels;
    using Xamarin.Forms;
    using INetworkStateService = Core.Services.NetworkStateService.INetworkStateService;

    /// <summary>
    /// CollectionSettingsPopupViewModel class.
    /// </summary>
    public class CollectionSettingsPopupViewModel : BasePopupViewModel
    {
        /// <summary>
        /// The list service.
        /// </summary>
        private readonly IListService _listService;

        /// <summary>
        /// The network state service.
        /// </summary>
        private readonly INetworkStateService _networkStateService;

        /// <summary>
        /// The is network connected.
        /// </summary>
        private bool _isNetworkConnected;

        /// <summary>
        /// The is popup loaded field.
        /// </summary>
        private bool _isPopupLoaded;

        /// <summary>
        /// The is reset filter button visible field.
        /// </summary>
        private bool _isResetFilterButtonVisible;

        /// <summary>
        /// The advanced filter view model.
        /// </summary>
        private AdvancedFilterViewModel _advancedFilterViewModel;

        /// <summary>
        /// The sort view model.
        /// </summary>
        private SortViewModel _sortViewModel;

        /// <summary>
        /// The show sorting.
        /// </summary>
        private bool _showSorting;

        /// <summary>
        /// Gets the sort model.
        /// </summary>
        /// <value>
        /// The sort model.
        /// </value>
        private SortModel SortModel => this._sortViewModel.Model != null ? this._sortViewModel.GetSortModel() : null;

        /// <summary>
        /// Gets or sets the list identifier.
        /// </summary>
        /// <value>
        /// The list identifier.
        /// </value>
        private string ListId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is network connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is network connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsNetworkConnected
        {
            get => _isNetworkConnected;
            set
            {
                // Setting the network state also notifies the reset button visibility so bindings
                // that depend on connectivity re-evaluate.
                SetProperty(ref _isNetworkConnected, value);
                RaisePropertyChanged(nameof(IsResetFilterButtonVisible));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is popup loaded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is popup loaded; otherwise, <c>false</c>.
        /// </value>
        public bool IsPopupLoaded
        {
            get => _isPopupLoaded;
            set => SetProperty(ref _isPopupLoaded, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is reset filter button visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is reset filter button available; otherwise, <c>false</c>.
        /// </value>
        public bool IsResetFilterButtonVisible
        {
            get => _isResetFilterButtonVisible;
            set
            {
                SetProperty(ref _isResetFilterButtonVisible, value);
                // The advanced filter variant depends on this value, so it is notified here too.
                RaisePropertyChanged(nameof(IsResetFilterButtonVisibleInAdvancedFilterView));
            }
        }

        /// <summary>
        /// Gets or sets the advanced filter view model.
        /// </summary>
        /// <value>
        /// The advanced filter view model.
        /// </value>
        public AdvancedFilterViewModel AdvancedFilterViewModel
        {
            get => _advancedFilterViewModel;
            set => SetProperty(ref _advancedFilterViewModel, value);
        }

        /// <summary>
        /// Gets or sets the sort view model.
        /// </summary>
        /// <value>
        /// The sort view model.
        /// </value>
        public SortViewModel SortViewModel
        {
            get => _sortViewModel;
            set => SetProperty(ref _sortViewModel, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is sorting sort available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is sorting sort available; otherwise, <c>false</c>.
        /// </value>
        public bool ShowSorting
        {
            get => _showSorting;
            set => SetProperty(ref _showSorting, value);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is reset filter button visible when advanced filter view is shown.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is reset filter button available; otherwise, <c>false</c>.
        /// </value>
        public bool IsResetFilterButtonVisibleInAdvancedFilterView => IsResetFilterButtonVisible && !ShowSorting;

        /// <summary>
        /// Gets the reset data command.
        /// </summary>
        public ICommand ResetFilterCommand { get; }

        /// <summary>
        /// Gets the reset settings icon button path.
        /// </summary>
        public string ResetSettingsIcon { get; } = VelberaFontGlyphs.ResetSettings;

        public CollectionSettingsPopupViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            Core.Analytics.IAnalytics analytics,
            IListService listService,
            AdvancedFilterViewModel advancedFilterViewModel,
            SortViewModel sortViewModel,
            Core.Services.NetworkStateService.INetworkStateService networkStateService,
            Commands.ErrorCatcher errorCatcher)
            : base(navigationService,
                  dialogService,
                  analytics,
                  errorCatcher)
        {
            _listService = listService;
            _networkStateService = networkStateService;
            _advancedFilterViewModel = advancedFilterViewModel;
            _sortViewModel = sortViewModel;
            IsNetworkConnected = networkStateService.IsNetworkConnectedAndServerReachable();

            // Reset can run only while the server is reachable.
            ResetFilterCommand = new Commands.ErrorCommand(ResetFilter, () => IsNetworkConnected);
        }

        /// <inheritdoc/>
        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            CollectionSettingsPopupParameters navParams = parameters.GetData<CollectionSettingsPopupParameters>();

            // Returning to this popup by back navigation must not reinitialize the panels or
            // subscribe the status handler a second time.
            if (navParams == null || parameters.GetNavigationMode() == NavigationMode.Back)
            {
                return;
            }

            // A blank list id keeps the previous value, and with no list id the connectivity
            // refresh is skipped.
            if (!string.IsNullOrWhiteSpace(navParams.ListId))
            {
                ListId = navParams.ListId;
            }

            // Sorting is required only when ShouldShowSorting is set; the filter model is required
            // in every case. Missing either ends the popup at once with an error.
            if (navParams.FilterModel == null || (navParams.ShouldShowSorting && navParams.RefinedSortModel == null))
            {
                // With no connection the missing data is attributed to the network rather than to
                // an unknown error.
                string message = IsNetworkConnected
                    ? AppResources.UnknownErrorMessage
                    : AppResources.No_internet_connection;

                // Closing the popup and showing the dialog are marshalled to the UI thread because
                // this runs inside navigation.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetResult(SortModel, FilterCommandType.None);
                    DialogService.ShowErrorAsync(message, string.Empty);
                });
            }
            else
            {
                var initializeTasks = new List<Task>();
                var advancedFilterInitialize = _advancedFilterViewModel.InitializeAsync(parameters);
                initializeTasks.Add(advancedFilterInitialize);

                if (navParams.RefinedSortModel != null)
                {
                    ShowSorting = true;
                    var sortInitialize = _sortViewModel.InitializeAsync(parameters);
                    initializeTasks.Add(sortInitialize);
                }

                // Filter and sort panels load at the same time; sort is included only when a
                // refined sort model was passed, so on a missing sort model only the filter panel
                // is awaited.
                await Task.WhenAll(initializeTasks);

                // The reset button is shown once either panel already holds criteria, judged after
                // both panels have finished loading.
                IsResetFilterButtonVisible = navParams.FilterModel.HasFilteringCriteria || _sortViewModel.HasSortingCriteria();

                // The server status handler is attached only on a successful load, which is why
                // the unsubscribe on leaving is guarded only by the absence of a result.
                _networkStateService.ServerStatusChanged += OnServerStatusChanged;
                // Closing the popup reports a result only after this flag is set, so a popup
                // closed during loading or after the error path returns nothing from that close.
                IsPopupLoaded = true;
            }
        }

        /// <summary>
        /// Gets called when the navigate minus operation is invoked from the previous Page.
        /// </summary>
        /// <param name="parameters">Navigation Params.</param>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // A result in the parameters means the popup is handing settings back; subscriptions
            // are released only when no result is present.
            if (parameters.GetData<CollectionSettingsResult>() == null)
            {
                _networkStateService.ServerStatusChanged -= OnServerStatusChanged;
                _advancedFilterViewModel.Unsubscribe();
                _sortViewModel.Unsubscribe();
            }
        }

        /// <summary>
        /// Resets the filter.
        /// </summary>
        private void ResetFilter()
        {
            using var activity = Core.Analytics.Utils.OpenTelemetryUtils.FennofenActivitySource.StartActivity(System.Diagnostics.ActivityKind.Internal,
                tags: Core.Analytics.Utils.OpenTelemetryUtils.GetLogProperties(origin: "Advanced Filter Popup",
                    message: "User reset the filter."),
                name: "User interacted with UI.");

            // Reset closes the popup and asks the list to reset its settings, carrying the current
            // sort model along.
            SetResult(SortModel, FilterCommandType.None, true, true);
        }

        /// <inheritdoc/>
        public override void PopupOnClosed(bool withoutSelection = true)
        {
            using var activity = Core.Analytics.Utils.OpenTelemetryUtils.FennofenActivitySource.StartActivity(System.Diagnostics.ActivityKind.Internal,
                tags: Core.Analytics.Utils.OpenTelemetryUtils.GetLogProperties(origin: "Advanced Filter Popup",
                    message: "User closed the popup."),
                name: "User interacted with UI.");

            if (IsPopupLoaded)
            {
                // Apply is reported only when the filter panel reports a change; otherwise the
                // list receives no filter command.
                var filterCommandType = _advancedFilterViewModel.IsFilterChanged()
                    ? FilterCommandType.Apply
                    : FilterCommandType.None;

                // The popup is already closing, so the result is set without closing it again.
                SetResult(SortModel, filterCommandType, false);
                base.PopupOnClosed(withoutSelection);
            }
        }

        /// <summary>
        /// Callback for server status change.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private async void OnServerStatusChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Refreshes the connection state first so the reset command and the reset button
            // visibility follow the current server reachability.
            IsNetworkConnected = _networkStateService.IsNetworkConnectedAndServerReachable();

            // Filter and sort are reloaded only when the connection has come back and a list id is
            // known.
            if (IsNetworkConnected && !string.IsNullOrWhiteSpace(ListId))
            {
                // Both updates run silently; a failure yields null and is then handled below as
                // one combined error.
                var updatedFilter = await ErrorCatcher.WrapAsync(
                    async () => await _listService.UpdateFilter(ListId), silent: true);

                var updatedSorting = await ErrorCatcher.WrapResult(
                    async () => await _listService.UpdateSorting(ListId), silent: true);

                // If either refresh failed, the popup closes with no filter command and the
                // current sort, and a generic error is shown.
                if (updatedFilter == null || updatedSorting == null)
                {
                    SetResult(SortModel, FilterCommandType.None);
                    DialogService.ShowErrorAsync(AppResources.UnknownErrorMessage, string.Empty);
                    return;
                }

                // Uses the refreshed filter, not the one passed in on opening, to decide the reset
                // button.
                IsResetFilterButtonVisible = updatedFilter.HasFilteringCriteria || _sortViewModel.HasSortingCriteria();
            }
        }

        /// <summary>
        /// Set the settings Popup result.
        /// </summary>
        private void SetResult(
            SortModel sortModel,
            FilterCommandType filterCommandType,
            bool closePopup = true,
            bool shouldResetSettings = false)
        {
            var sortOrder = SortOrder.None;
            // A sort order is reported only when a sort title exists, the sort model changed and
            // the server is reachable; otherwise it stays None. For example, a changed ascending
            // sort while offline still reports None.
            if (!string.IsNullOrWhiteSpace(_sortViewModel.SortTitle) &&
                _sortViewModel.IsSortModelChanged() &&
                IsNetworkConnected)
            {
                // sortModel is dereferenced here without a null check, so this branch relies on
                // the sort panel having a model whenever it reports a change.
                sortOrder = sortModel.Ascending ? SortOrder.Ascending : SortOrder.Descending;
            }

            var result = new CollectionSettingsResult
            {
                SortOrder = sortOrder,
                SortFieldId = sortModel?.FieldId,
                FilterCommandType = filterCommandType,
                FilterProperties = _advancedFilterViewModel.Properties,
                ShouldResetSettings = shouldResetSettings
            };

            // closePopup decides whether the popup is dismissed together with storing the result.
            SetPopupResult(result, closePopup);
        }
    }
}
