/*
 * Shows a popup list of picker values, optionally grouped, from which the user picks one; the list
 * can be narrowed by typing search text. OnNavigatedTo reads either a PickerModelCore or a plain
 * value list from the navigation parameters, builds the master groups in AllPickerGroups and the
 * rows bound in ForceTableModels. OnAppearing starts a throttled search subscription and a
 * server-status handler, and OnDisappearing removes both. Every change to the shown rows goes
 * through UpdateForceTableUi, which recomputes the list height, row styling and empty flag.
 * Tapping a value marks it as the only selected row and returns it as the popup result.
 */
using LocalizationResources;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.DataModels;
using VelbeRa.Fennofen.Forms.Utils;
using Plugin.Connectivity.Abstractions;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2
{
    public class SimplePickerPopupViewModel : BasePopupViewModel
    {
        private readonly INetworkStateService _networkStateService;
        private readonly IFennofenScheduler _fennofenScheduler;
        /// <summary>
        /// Holds the search subscription made in InitializeSearchEvent, which DisposeSearchEvent
        /// disposes.
        /// </summary>
        protected IDisposable Disposable;
        private ObservableCollection<IForceTableModel> _forceTableModels;
        private PickerModelCore _model;
        private string _searchText = string.Empty;
        private string _emptyStateLabelText = AppResources.NothingToSelectFrom;
        public ObservableCollection<IForceTableModel> ForceTableModels
        {
            get => _forceTableModels;
            set => SetProperty(ref _forceTableModels, value);
        }

        public PickerModelCore Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public string EmptyStateLabelText
        {
            get => _emptyStateLabelText;
            set => SetProperty(ref _emptyStateLabelText, value);
        }
        public ICommand ValueSelectedCommand { get; }
        public ICommand GroupExpansionIconTappedCommand { get; }
        /// <summary>
        /// Throttle window: a search runs only once SearchText has stayed unchanged for 0.9
        /// seconds.
        /// </summary>
        protected static readonly TimeSpan ORIGINAL_SEARCH_DELAY = TimeSpan.FromSeconds(0.9);

        /// <summary>
        /// Full, ordered groups that act as the unfiltered source for every search.
        /// </summary>
        protected List<ForceTableGroupModel<IPickerValue>> AllPickerGroups = new List<ForceTableGroupModel<IPickerValue>>();
        /// <summary>
        /// Working groups that filtering and group expansion act on, so AllPickerGroups stays
        /// unchanged.
        /// </summary>
        protected List<ForceTableGroupModel<IPickerValue>> AllFilteredPickerGroups = new List<ForceTableGroupModel<IPickerValue>>();

        private double _listHeight;
        private bool _isForceTableModelsEmpty;
        public SimplePickerPopupViewModel(INavigationService navigationService, IDialogService dialogService, IAnalytics analytics, INetworkStateService networkStateService, IFennofenScheduler fennofenScheduler, ErrorCatcher errorCatcher) : base(navigationService, dialogService, analytics, errorCatcher) {
            _networkStateService = networkStateService;
            _fennofenScheduler = fennofenScheduler;

            ValueSelectedCommand = new SingleClickCommandAsync<IForceTableModel>(ValueSelected, enableDoubleTap: true);
            GroupExpansionIconTappedCommand = new ErrorCommand<ForceTableGroupModel<IPickerValue>>(GroupSelectionIconTapped);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // A full model is tried first and a bare value list second; with neither, the popup
            // closes.
            Model = parameters.GetData<PickerModelCore>();
            if (Model == null)
            {
                var values = parameters.GetData<List<PickerValueModelCore>>();
                if (values == null)
                {
                    // Returning here skips UpdateForceTableUi, which would read ForceTableModels
                    // while it is still unset.
                    NavigateBack();
                    return;
                }
                else
                {
                    Model = new PickerModelCore()
                    {
                        Values = values
                    };
                    ForceTableModels = ForceTableViewV2Utils.BuildForceFlatTableModels(values);
                    // One unnamed group holds the values, so the search filters them as it does grouped ones.
                    AllPickerGroups.Add(new ForceTableGroupModel<IPickerValue> { Label = string.Empty, GroupItems = new ObservableCollection<IPickerValue>(values) });
                }
            }
            else
            {
                // Groups are ordered by label, so groups "B" and "A" end up as A then B. Each
                // group takes the values with its GroupId, ordered by SequenceNr. A value whose
                // GroupId matches no group is not added to any group.
                Model.Groups?.ForEach(x =>  AllPickerGroups.Add(ForceTableViewV2Utils.CreateGroupModel(x, false)));
                //sort groups on name
                AllPickerGroups = AllPickerGroups.OrderBy(g => g.Label).ToList();
                //then sort the values
                foreach (var group in AllPickerGroups)
                {
                    Model.Values?.Where(x => x.GroupId == group.GroupId).OrderBy(x => x.SequenceNr).ForEach(x => group.GroupItems.Add(x));
                }

                // Filtering and expansion then work on the copy, while AllPickerGroups stays the
                // full source.
                ForceTableViewV2Utils.DeepCopyPickerGroupCollection(AllPickerGroups, ref AllFilteredPickerGroups);
                // The flag is true only when there are two or more groups.
                ForceTableModels = ForceTableViewV2Utils.BuildForceTableModels(AllFilteredPickerGroups, AllPickerGroups.Count > 1);
            }

            UpdateForceTableUi();

            base.Initialize(parameters);
            // Clears the last-click record that SingleClickCommandAsync keeps at class level.
            SingleClickCommandAsync.ResetLastClick();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing on each appearance and unsubscribing on each disappearance keeps
            // handlers from piling up across repeated shows.
            InitializeSearchEvent();
            _networkStateService.ServerStatusChanged += OnServerStatusChanged;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            DisposeSearchEvent();
            _networkStateService.ServerStatusChanged -= OnServerStatusChanged;
        }

        protected void DisposeSearchEvent()
        {
            Disposable?.Dispose();
        }

        private void OnServerStatusChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only rows that are PickerValueModelCore are checked, and of those only the one with
            // Id 1 has IsActionClickable set to the current network and server reachability.
            ForceTableModels.ForEach(pickerModel =>
            {
                if (!(pickerModel is PickerValueModelCore item))
                {
                    return;
                }

                switch (item?.Id)
                {
                    case 1:
                        item.IsActionClickable = _networkStateService.IsNetworkConnectedAndServerReachable();
                        break;
                    default:
                        break;
                }
            });
        }

        private async Task ValueSelected(IForceTableModel selectedValue)
        {
            if (selectedValue is PickerValueModelCore item)
            {
                // Every row is cleared first so that only the tapped value stays selected before
                // it is sent back as the result.
                ForceTableModels.OfType<PickerValueModelCore>().ForEach(x => x.IsSelected = false);
                item.IsSelected = true;
                await SetPopupResult(item, true);
            }
        }

        private void UpdateForceTableUi()
        {
            // The last row gets no bottom margin. ListHeight is the sum of the row heights, so
            // three rows of 44 give 132. The empty flag drives the empty-state view.
            var lastItem = ForceTableModels.LastOrDefault();
            if (lastItem != null)
            {
                lastItem.BottomMargin = 0;
            }
            ListHeight = ForceTableModels.Sum(x => x.HeightRequest);
            ForceTableViewV2Utils.AddColorInterpolationToList(ForceTableModels);
            IsForceTableModelsEmpty = _forceTableModels.Count == 0;
        }
        private void GroupSelectionIconTapped(ForceTableGroupModel<IPickerValue> group)
        {
            // The helper changes the shown rows, so height, styling and the empty flag are
            // recomputed afterwards.
            ForceTableViewV2Utils.HandleGroupExpansion(group, AllFilteredPickerGroups, ForceTableModels);
            UpdateForceTableUi();
        }

        protected void InitializeSearchEvent()
        {
            // Each SearchText change restarts the throttle, so typing "abc" quickly causes a
            // single filter run. Results are observed on the dispatcher so that FilterValues
            // updates bound properties there.
            Disposable = OnChanged(nameof(SearchText))
                .SubscribeOn(_fennofenScheduler.TaskPool)
                .Throttle(ORIGINAL_SEARCH_DELAY)
                .ObserveOn(_fennofenScheduler.Dispatcher)
                .Subscribe(args => FilterValues());
        }

        private void FilterValues()
        {
            // The shown rows are rebuilt from the master groups, replacing the previous
            // collection.
            ForceTableModels = ForceTableViewV2Utils.FilterGroups(ref AllPickerGroups, ref AllFilteredPickerGroups, SearchText, AllPickerGroups.Count > 1);
            UpdateForceTableUi();
            // The empty-state text tells a list with no values apart from a search with no
            // matches.
            EmptyStateLabelText = string.IsNullOrEmpty(SearchText)
                ? AppResources.NothingToSelectFrom
                : AppResources.NothingFoundWithSearch;
        }

        public double ListHeight
        {
            get => _listHeight;
            set => SetProperty(ref _listHeight, value);
        }

        public bool IsForceTableModelsEmpty
        {
            get => _isForceTableModelsEmpty;
            set => SetProperty(ref _isForceTableModelsEmpty, value);
        }
    }
}
