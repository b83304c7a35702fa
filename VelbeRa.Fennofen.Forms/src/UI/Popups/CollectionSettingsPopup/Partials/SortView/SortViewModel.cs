/*
 * Edits the sort field and direction for a list in the collection settings popup. InitializeAsync
 * copies the refined and original sort models from the navigation parameters into working state
 * and subscribes to server status changes. The user picks a field through a picker popup and flips
 * the direction with a command. The owner then reads GetSortModel, IsSortModelChanged and
 * HasSortingCriteria, and must call Unsubscribe to detach the handler. When the server becomes
 * reachable again, sorting is reloaded from the list service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm.Commands;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.UI.ViewModels.PickersV2;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;

namespace VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup.Partials.SortView
{
    public class SortViewModel : NavigationViewModel
    {
        private readonly INetworkStateService _networkStateService;
        private readonly IListService _listService;
        private readonly ErrorCatcher _errorCatcher;

        /// <summary>
        /// Working direction. The two initial fields below are captured in InitializeProperties and
        /// compared against by IsSortModelChanged.
        /// </summary>
        private SortOrder _sortOrder;
        private string _initialFieldId;
        private SortOrder _initialSortOrder;

        private List<ColumnDTO> _columns;
        private string _sortTitle;
        private bool _isNetworkConnected;
        private bool _isDescending;
        private SortModel _model;
        private SortModel _originalModel;

        public string SortTitle
        {
            get => _sortTitle;
            set
            {
                // TextColor is derived from SortTitle, so it is re-raised here.
                SetProperty(ref _sortTitle, value);
                RaisePropertyChanged(nameof(TextColor));
            }
        }

        public bool IsNetworkConnected
        {
            get => _isNetworkConnected;
            set
            {
                // FrameBackground and ColumnWidth both derive from this flag.
                SetProperty(ref _isNetworkConnected, value);
                RaisePropertyChanged(nameof(FrameBackground));
                RaisePropertyChanged(nameof(ColumnWidth));
            }
        }

        public bool IsDescending
        {
            get => _isDescending;
            set
            {
                // Returns early so no notifications are raised when the value is unchanged. This
                // setter does not touch _sortOrder; ChangeSortingOrder and InitializeProperties
                // keep the two in step.
                if (_isDescending == value)
                {
                    return;
                }

                _isDescending = value;
                RaisePropertyChanged(nameof(IsDescending));
                RaisePropertyChanged(nameof(SortingIconString));
            }
        }

        public SortModel Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        public SortModel OriginalSortModel
        {
            get => _originalModel;
            set => SetProperty(ref _originalModel, value);
        }

        public string SortingIconString => IsDescending ? VelberaFontGlyphs.DescendingOrder : VelberaFontGlyphs.AscendingOrder;

        public Color FrameBackground => !IsNetworkConnected ? Color.Transparent : (Color)Application.Current.Resources["TransparentCloudGray"];

        /// <summary>
        /// A null title means the current field was not found among the columns, so the placeholder
        /// color is used.
        /// </summary>
        public Color TextColor => SortTitle == null ? (Color)Application.Current.Resources["EmptyItemLabelColor"] : Color.Black;

        public int ColumnWidth => !IsNetworkConnected ? 0 : 38;

        private string ListId { get; set; }

        public ICommand ChangeSortingOrderCommand { get; }

        public ICommand ShowSortPopupCommand { get; }

        public SortViewModel(INetworkStateService networkStateService, INavigationService navigationService, IAnalytics analytics, ErrorCatcher errorCatcher,
            IDialogService dialogService, IListService listService) : base(navigationService, analytics, errorCatcher, dialogService)
        {
            _networkStateService = networkStateService;
            _errorCatcher = errorCatcher;
            _listService = listService;
            // Read once here. Later updates come only from OnServerStatusChanged, after
            // InitializeAsync has subscribed.
            IsNetworkConnected = networkStateService.IsNetworkConnectedAndServerReachable();

            ShowSortPopupCommand = new SingleClickCommandAsync(ShowSortPopup);
            ChangeSortingOrderCommand = new MvvmCommand(ChangeSortingOrder);
        }

        public override Task InitializeAsync(INavigationParameters navigationParameters)
        {
            var parameters = navigationParameters.GetData<CollectionSettingsPopupParameters>();
            
            // Without a sort model with columns, nothing is initialized and no handler is
            // attached. Model stays null, so ShowSortPopup does nothing and both change checks
            // return false.
            if (parameters.RefinedSortModel == null || parameters.RefinedSortModel.Columns.IsNullOrEmpty())
            {
                return Task.CompletedTask;
            }

            InitializeProperties(parameters.RefinedSortModel, parameters.OriginalSortModel);

            // Attached only on a successful initialization and detached in Unsubscribe.
            _networkStateService.ServerStatusChanged += OnServerStatusChanged;
            return Task.CompletedTask;
        }

        public SortModel GetSortModel()
        {
            // Combines the current field and sequence with the working direction and the column
            // list.
            return new SortModel
            {
                Ascending = _sortOrder == SortOrder.Ascending,
                FieldId = Model.FieldId,
                Sequence = Model.Sequence,
                Columns = _columns
            };
        }

        public bool IsSortModelChanged()
        {
            if (Model == null)
            {
                return false;
            }

            // For example, with initial field "A" ascending, picking "B" and then "A" again, and
            // toggling twice, gives false.
            return Model.FieldId != _initialFieldId || _sortOrder != _initialSortOrder;
        }

        public bool HasSortingCriteria()
        {
            // Smart lists are judged against the original model, so without one there is nothing
            // to compare.
            if (Model == null || (ListExtensions.IsSmartListId(ListId) && OriginalSortModel == null))
            {
                return false;
            }

            if (ListExtensions.IsSmartListId(ListId))
            {
                return OriginalSortModel.FieldId != Model.FieldId || OriginalSortModel.Ascending != (_sortOrder == SortOrder.Ascending);
            }

            // Any sort other than field "SF1" descending counts as criteria. For example, "SF1"
            // ascending gives true.
            return Model.FieldId != "SF1" || _sortOrder != SortOrder.Descending;
        }

        public void Unsubscribe()
        {
            _networkStateService.ServerStatusChanged -= OnServerStatusChanged;
        }

        /// <summary>
        /// On reconnection with a known list, sort preferences are fetched through the error
        /// catcher. Null or empty results leave the state as it is.
        /// </summary>
        private async void OnServerStatusChanged(object sender, EventArgs e)
        {
            IsNetworkConnected = _networkStateService.IsNetworkConnectedAndServerReachable();

            if (IsNetworkConnected && !string.IsNullOrWhiteSpace(ListId))
            {
                var sortPreferences = await _errorCatcher.WrapResult(async () => await _listService.UpdateSorting(ListId));

                if (sortPreferences == null || sortPreferences.SortFields.IsNullOrEmpty())
                {
                    return;
                }

                // Re-initializing also resets the initial field and direction, so choices made
                // before the reload no longer count as changes.
                InitializeProperties(sortPreferences.SortFields.First(), sortPreferences.OriginalSortFields.FirstOrDefault());
            }
        }

        private async Task ShowSortPopup()
        {
            if (_columns == null || _model == null)
            {
                return;
            }

            // One picker item per column, with the currently sorted column marked as selected.
            List<PickerValueModelCore> items = _columns.Select(m =>
                new PickerValueModelCore
                {
                    FieldCode = m.FieldCode,
                    Value = m.Label,
                    IsVisible = true,
                    IsRoot = true,
                    IsSelected = m.FieldCode == _model.FieldId,
                }).ToList();

            var selectedItem = await NavigateToAndGetResult<SimplePickerPopupViewModel, PickerValueModelCore>(items);
            // A null result means the picker closed without a selection.
            if (selectedItem == null)
            {
                return;
            }

            SortTitle = selectedItem.Value;
            // Model is the same object received in the navigation parameters, so this writes the
            // new field into that object.
            Model.FieldId = selectedItem.FieldCode;
        }

        private void ChangeSortingOrder()
        {
            IsDescending = !IsDescending;
            // Keeps the working direction in step with the toggled flag.
            _sortOrder = IsDescending ? SortOrder.Descending : SortOrder.Ascending;
        }

        private void InitializeProperties(SortModel refinedSortModel, SortModel originalSortModel)
        {
            Model = refinedSortModel;
            OriginalSortModel = originalSortModel;
            ListId = Model.ListId;
            // The working and initial directions both start from Model.Ascending.
            _sortOrder = Model.Ascending ? SortOrder.Ascending : SortOrder.Descending;
            _initialSortOrder = Model.Ascending ? SortOrder.Ascending : SortOrder.Descending;
            IsDescending = _sortOrder == SortOrder.Descending;
            _initialFieldId = Model.FieldId;
            _columns = Model.Columns;
            // Null when no column matches the field, which switches TextColor to the placeholder
            // color.
            SortTitle = _columns.FirstOrDefault(x => x.FieldCode == Model.FieldId)?.Label;
        }
    }
}
