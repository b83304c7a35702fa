/*
 * A view model for a popup over a list page that shows the list's name, its workspace and last
 * update time, a two-button toggle between the card and map panels, an optional create-item entry
 * and toolbar action buttons. The constructor builds the two toggle buttons and marks the map
 * button selected. OnNavigatingTo then fills all list-dependent state from a ListHeaderModel,
 * except when the navigation is a return. Choosing a panel closes the popup and passes a
 * "PanelPosition" parameter down to the page below. Creating an item on a smart list first works
 * out which nested list to create in. Action buttons fetch script parameters, go back to the list
 * restored from cache, and ask the list service to run the script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationResources;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.LogProperties;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Builders;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls.ToggleSelector;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateItem;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.Utils;
using Xamarin.Forms;
using Page = VelbeRa.Fennofen.Core.Analytics.LogProperties.Page;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Views.ListHeaderPopup
{
    public class ListHeaderPopupViewModel : BasePopupViewModel
    {
        private const int FirstPanelPosition = 0;
        /// <summary>
        /// Index of the map button in ToggleSelectorButtonModels, which the constructor selects
        /// before any navigation data arrives.
        /// </summary>
        private const int SecondPanelPosition = 1;
        /// <summary>
        /// Set only in Initialize; the create-item, map and action handlers all read it, so they
        /// depend on OnNavigatingTo having run first.
        /// </summary>
        private ListEntity _list;
        private Color ButtonPanelBackgroundColor => Color.FromHex("#e6e6e6");
        private Color ButtonPanelTextColor => Color.FromHex("#858585");
        private readonly IFeatureChecker _featureChecker;
        private readonly IListService _listService;
        private readonly IPopUpSelectionBuilder _popUpSelectionBuilder;
        private readonly INetworkStateService _networkStateService;

        private string _listName;

        public string ListName
        {
            get => _listName;
            set => SetProperty(ref _listName, value);
        }

        private string _listAttributesText;

        public string ListAttributesText
        {
            get => _listAttributesText;
            set => SetProperty(ref _listAttributesText, value);
        }

        private bool _canCreateItem;

        public bool CanCreateItem
        {
            get => _canCreateItem;
            set => SetProperty(ref _canCreateItem, value);
        }

        private bool _isMapAvailable;

        public bool IsMapAvailable
        {
            get => _isMapAvailable;
            set => SetProperty(ref _isMapAvailable, value);
        }

        private ICollection<ActionButton> _toolBarActionButtons;

        public ICollection<ActionButton> ToolBarActionButtons
        {
            get => _toolBarActionButtons;
            set => SetProperty(ref _toolBarActionButtons, value);
        }

        private bool _showActions;

        public bool ShowActions
        {
            get => _showActions;
            set => SetProperty(ref _showActions, value);
        }

        public ICommand OnListButtonClickCommand { get; set; }
        public ICommand OnMapButtonClickCommand { get; set; }

        public ICommand CreateItemCommand { get; set; }

        public ICommand OnActionClickCommand { get; set; }

        /// <summary>
        /// Filled once in the constructor: index 0 is the cards button and index 1 is the map
        /// button, and SetButtonBackgroundColor indexes this list by position.
        /// </summary>
        public IList<ToggleSelectorButtonModel> ToggleSelectorButtonModels { get; set; } =
            new List<ToggleSelectorButtonModel>();

        public ListHeaderPopupViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IAnalytics analytics,
            IFeatureChecker featureChecker,
            IListService listService,
            IPopUpSelectionBuilder popUpSelectionBuilder,
            INetworkStateService networkStateService,
            ErrorCatcher errorCatcher)
            : base(navigationService, dialogService, analytics, errorCatcher)
        {
            // The commands must exist before CreateToggleSelectorButtonModels runs, because the
            // button models copy these references; building the models first would leave their
            // Command set to null.
            OnListButtonClickCommand = new ErrorCommand(OnListButtonClick);
            OnMapButtonClickCommand = new ErrorCommand(OnMapButtonClick);
            CreateItemCommand = new SingleClickCommandAsync(OnCreateItemCommand);
            OnActionClickCommand = new SingleClickCommandAsync(OnActionButtonClickAsync);

            _featureChecker = featureChecker;
            _listService = listService;
            _popUpSelectionBuilder = popUpSelectionBuilder;
            _networkStateService = networkStateService;

            CreateToggleSelectorButtonModels();

            SetButtonBackgroundColor(SecondPanelPosition);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // When this popup is shown again by going back, the existing state is kept and the
            // incoming parameters are not read.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                return;
            }

            var data = parameters.GetData<ListHeaderModel>();
            Initialize(data);

            base.OnNavigatingTo(parameters);
        }

        private void Initialize(ListHeaderModel model)
        {
            // CurrentPanelPosition is used directly as an index into the two toggle buttons, so it
            // must be 0 or 1.
            SetButtonBackgroundColor(model.CurrentPanelPosition);

            _list = model.List;

            ListName = _list.Label;

            // Falls back to the current time when the list has no update time. The fixed en-GB
            // culture gives a day, an English month abbreviation, the year and 24-hour time,
            // whatever the device culture is.
            var updateDateTime = (_list.LastUpdateDateTime.HasValue ? _list.LastUpdateDateTime.Value : DateTime.Now)
                .ToString("dd MMM yyyy HH:mm", new System.Globalization.CultureInfo("en-GB"));
            var updateText = AppResources.Updated + " " + updateDateTime;
            CanCreateItem = CheckCanCreateItem();
            // Joins the workspace and the update text with a middle dot, for example "Sales ·
            // Updated …".
            ListAttributesText = $"{_list.Workspace} · {updateText}";

            SetMapVisibility();

            ToolBarActionButtons = model.ToolBarActionButtons;
            // Actions show only when the feature flag is on and the header model brought at least
            // one button.
            ShowActions = _featureChecker.IsEnabled(Features.actionButtons) && ToolBarActionButtons.Count > 0;
        }

        private void SetMapVisibility()
        {
            // While the Geomap feature is off, IsMapAvailable is never assigned here and keeps its
            // current value, which starts as false. When the feature is on, the map needs at least
            // one geolocation column.
            if (_featureChecker.IsEnabled(Features.Geomap))
            {
                IsMapAvailable = _list.Columns.Any(col => col.FieldType == ItemFieldTypeDTO.Geolocation);
            }
        }

        private void OnMapButtonClick(object obj)
        {
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(name: OpenTelemetryUtils.UserInteractionActivityName,
                tags: OpenTelemetryUtils.GetLogProperties(page: Page.ListHeaderPopupPage,
                                                          pageFunction: PageFunction.UserTappedOnMapButton));

            // The navigation task is discarded, so the handler returns at once. CreateNavParams
            // also moves the toggle selection to the map button.
            _ = NavigationService.GoBackAsync(CreateNavParams(PanelPosition.SecondPanelPosition));
        }

        private void OnListButtonClick(object obj)
        {
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(name: OpenTelemetryUtils.UserInteractionActivityName,
                tags: OpenTelemetryUtils.GetLogProperties(page: Page.ListHeaderPopupPage,
                                                          pageFunction: PageFunction.UserTappedOnListButton));

            _ = NavigationService.GoBackAsync(CreateNavParams(PanelPosition.FirstPanelPosition));
        }

        /// <summary>
        /// Besides building the parameters, this moves the toggle selection to the chosen panel.
        /// The enum is cast to an int index, so its numeric values must match the button order, 0
        /// for cards and 1 for map.
        /// </summary>
        private NavigationParameters CreateNavParams(PanelPosition panelPosition)
        {
            var parameters = new NavigationParameters
            {
                {"PanelPosition", panelPosition}
            };
            SetButtonBackgroundColor((int)panelPosition);

            return parameters;
        }

        private bool CheckCanCreateItem()
        {
            if (_featureChecker.IsEnabled(Features.NewItemAddition))
            {
                // The button shows only when HideCreateButton is explicitly false. A missing
                // CreateItemInfo or a null flag both give false.
                return _list.CreateItemInfo?.HideCreateButton != null && !(bool)_list.CreateItemInfo.HideCreateButton;
            }

            return false;
        }

        private void SetButtonBackgroundColor(int position)
        {
            // All buttons are cleared first so that exactly one stays selected.
            ToggleSelectorButtonModels.ForEach(button => { button.IsSelected = false; });

            ToggleSelectorButtonModels[position].IsSelected = true;
        }

        private async Task OnCreateItemCommand()
        {
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(name: OpenTelemetryUtils.UserInteractionActivityName,
                tags: OpenTelemetryUtils.GetLogProperties(page: Page.ListHeaderPopupPage,
                                                          pageFunction: "User tapped on the CNI label."));

            // An ordinary list is the target itself, so the create popup opens at once with it.
            if (!_list.Id.IsSmartListId())
            {
                await NavigateTo<CreateItemPopupViewModel>(
                    new CreateItemNavigationParams { SelectedList = _list });

                return;
            }

            // A smart list cannot take items directly, so the service is asked which underlying
            // lists can.
            var nestedLists = (await _listService.GetListsForItemCreation(_list.Id))
                .ToList();

            if (nestedLists.Count == 0)
            {
                await DialogService.ShowAlertAsync(string.Empty, AppResources.NoCreationLists, AppResources.OK);
                return;
            }

            // A single candidate skips the picker. The smart list is passed alongside as context.
            if (nestedLists.Count == 1)
            {
                await NavigateTo<CreateItemPopupViewModel>(
                new CreateItemNavigationParams { SelectedList = nestedLists.First(), SelectedSmartList = _list });
            }
            else
            {
                var model = CreatePickerModel(nestedLists);
                // A null result means nothing was chosen, and then nothing happens.
                var result = await _popUpSelectionBuilder.ShowSingleSelectWithGroups(this, model);

                if (result != null)
                {
                    await NavigateTo<CreateItemPopupViewModel>(
                    new CreateItemNavigationParams { SelectedList = nestedLists.First(p => p.Id == "list" + result.Id.GetValueOrDefault()), SelectedSmartList = _list });
                }
            }
        }

        /// <summary>
        /// Values are grouped by workspace only when the lists span more than one. For example,
        /// three lists in two workspaces give containsGroups true and two groups, while lists all
        /// in one workspace give a flat picker.
        /// </summary>
        private PickerModelCore CreatePickerModel(List<ListEntity> lists)
        {
            var workspaces = lists.GroupBy(p => p.WorkspaceId)
                .ToList();

            var containsGroups = workspaces.Count > 1;

            var pickerModel = new PickerModelCore
            {
                Values = lists.Select(p => p.ToPickerValueModel(containsGroups)).ToList()
            };

            if (containsGroups)
            {
                pickerModel.Groups = workspaces.Select(p => p.ToPickerGroupModel()).ToList();
            }

            return pickerModel;
        }

        private async Task OnActionButtonClickAsync(object obj)
        {
            var currentAction = obj as ActionButton;

            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(name: OpenTelemetryUtils.UserInteractionActivityName,
                tags: OpenTelemetryUtils.GetLogProperties(page: Page.ListHeaderPopupPage,
                                                          pageFunction: $"User tapped on action button '{currentAction.ButtonCaption}'."));

            // Offline taps show an error and return before any service call.
            if (!_networkStateService.IsNetworkConnected)
            {
                DialogService.ShowErrorAsync(AppResources.CannotExecuteActionButtonWhileOffline, "");
                return;
            }

            var parameters = await ErrorCatcher.WrapAsync(async () =>
                await _listService.GetListScriptParameters(_list.Id, currentAction.ListScriptId));

            // A script without parameters closes the popup straight away, restoring the list from
            // cache, and only then runs.
            if (parameters.Count == 0)
            {
                await NavigationService.GoBackAsync(new NavigationParameters
                {
                    {NavigationParameterKeys.BackState, BackState.RestoreFromCache}
                });
            }

            // GetScriptParametersFromPopup is called even when the parameter list is empty.
            var actionButtonWithParameters = new ActionButtonWithParameters()
            {
                ActionButton = currentAction,
                ScriptParameters = await GetScriptParametersFromPopup(parameters)
            };

            // With parameters required, a null result means no values came back from the popup.
            // The method then stops without navigating or running anything.
            if (parameters.Count > 0 && actionButtonWithParameters.ScriptParameters == null)
            {
                return;
            }

            // Return to the list before a parameterised run is queued: the go-back closes the top popup, which
            // would be the alert of a run that failed at once. The list is restored from cache rather than reloaded.
            if (parameters.Count > 0)
            {
                await NavigationService.GoBackAsync(new NavigationParameters
                {
                    {NavigationParameterKeys.BackState, BackState.RestoreFromCache}
                });
            }

            // A true result is reported to the user as the script already being executed.
            var isScriptRunning =
                await ErrorCatcher.WrapAsync(() => _listService.TryExecuteListActionButton(_list.Id, actionButtonWithParameters));

            if (isScriptRunning)
            {
                await DialogService.ShowErrorAsync(AppResources.ScriptIsAlreadyBeingExecuted, "");
            }
        }

        /// <summary>
        /// Adds the buttons in a fixed order, cards then map, which the panel-position indexes rely
        /// on. The AutomationdId values let UI tests find each button.
        /// </summary>
        private void CreateToggleSelectorButtonModels()
        {
            ToggleSelectorButtonModels.Add(new ToggleSelectorButtonModel
            {
                Text = $"{VelberaFontGlyphs.Cards} {AppResources.Cards}",
                Command = OnListButtonClickCommand,
                AutomationdId = "AutomationId_SwitchListViewButton"
            });

            ToggleSelectorButtonModels.Add(new ToggleSelectorButtonModel
            {
                Text = $"{VelberaFontGlyphs.Map} {AppResources.Map}",
                Command = OnMapButtonClickCommand,
                AutomationdId = "AutomationId_SwitchMapViewButton"
            });
        }
    }
}
