/*
 * Backs a popup that asks the user to fill in required item fields before continuing.
 * OnNavigatedTo reads a RequiredFieldsPopupRequest, turns its fields into editable properties
 * through the field factory, and spreads them over tabs built from the list's tab definitions.
 * Info tabs and header-only sections are left out. Proceed checks the fields, lists any missing
 * labels in an error dialog, and otherwise saves each field through the update service and returns
 * the list as the popup result. Cancel returns null. The Proceed button switches between Primary
 * and Disabled as server status change events arrive.
 */
using Plugin.Connectivity.Abstractions;
using Prism.Events;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VelbeRa.Controls.TabView;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.FlowControl;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Core.Services.ControlsService;
using VelbeRa.Fennofen.Core.Services.Feedback;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Core.Services.UserActivityService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.MessagingService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using LocalizationResources;

namespace VelbeRa.Fennofen.Forms.UI.Popups.RequiredFieldsPopup
{
    public class RequiredFieldsPopupViewModel : BaseDialogPopupViewModel
    {
        private readonly IItemFieldFactory _itemFieldFactory;
        private readonly IUpdateService _updateService;

        /// <summary>
        /// Holds Proceed first and then Cancel. UpdateFlowControlButtonsStyle replaces the whole
        /// collection rather than editing it in place.
        /// </summary>
        private ObservableCollection<FlowControlActionButton> _flowControlActionButtons;
        public ObservableCollection<FlowControlActionButton> FlowControlActionButtons
        {
            get => _flowControlActionButtons;
            set => SetProperty(ref _flowControlActionButtons, value);
        }

        private ObservableCollection<TabItem> _tabs = new ObservableCollection<TabItem>();
        public ObservableCollection<TabItem> Tabs
        {
            get => _tabs;
            set => SetProperty(ref _tabs, value);
        }

        private string _popupHeader;
        public string PopupHeader
        {
            get => _popupHeader;
            set => SetProperty(ref _popupHeader, value);
        }

        /// <summary>
        /// The same property instances are shown in the tabs, checked, saved and returned as the
        /// popup result.
        /// </summary>
        private List<IProperty> _fields = new List<IProperty>();
        public List<IProperty> Fields
        {
            get => _fields;
            set => SetProperty(ref _fields, value);
        }
        public ICommand FlowControlActionButtonTappedCommand { get; set; }

        public RequiredFieldsPopupViewModel(
            IListService listService,
            IDialogService dialogService,
            INavigationService navigationService,
            IFeatureChecker featureChecker,
            IEventAggregator eventAggregator,
            IAnalytics analytics,
            IFeedbackServiceBase feedbackService,
            IProfileService profileService,
            INetworkStateService networkStateService,
            IMessagingService messagingService,
            IUserActivityService userActivityService,
            IItemFieldFactory itemFieldFactory,
            IControlsService controlsService,
            ErrorCatcher errorCatcher,
            IUpdateService updateService) : base(listService, dialogService, navigationService, featureChecker, eventAggregator, analytics, networkStateService, errorCatcher)
        {
            _itemFieldFactory = itemFieldFactory;
            _updateService = updateService;

            FlowControlActionButtons = CreateFlowControlActionButtons();
            // Taps are ignored while the controls service reports that controls are disabled.
            FlowControlActionButtonTappedCommand = new SingleClickCommandAsync<FlowControlActionButton>(FlowControlActionButtonTapped, flowControlButton => controlsService.AreControlsEnabled());
        }

        private ObservableCollection<FlowControlActionButton> CreateFlowControlActionButtons()
        {
            return new ObservableCollection<FlowControlActionButton>
            {
                new FlowControlActionButton()
                {
                    ScreenLabel = AppResources.Proceed,
                    ActionButtonType = ActionButtonType.Primary
                },
                new FlowControlActionButton()
                {
                    ScreenLabel = AppResources.Cancel,
                    ActionButtonType = ActionButtonType.Danger
                }
            };
        }

        private async Task FlowControlActionButtonTapped(FlowControlActionButton tappedButton)
        {
            SingleClickCommandAsync.ResetLastClick();

            // A button whose type is Disabled matches neither branch, so tapping it does nothing.
            if (tappedButton.ActionButtonType == ActionButtonType.Primary)
            {
                await OnProceed();
            }
            else if (tappedButton.ActionButtonType == ActionButtonType.Danger)
            {
                // A null result tells the caller the user cancelled. Proceed returns the field
                // list instead.
                SetPopupResult<List<IProperty>>(null);
            }
        }

        private async Task OnProceed()
        {
            // If the check fails, the error dialog has already been shown and the popup stays
            // open.
            if (await CheckRequiredFieldsParameters())
            {
                foreach (IProperty f in Fields)
                {
                    // Section headers only lay out the form, so they are not saved. Updates are
                    // awaited one by one in list order, and the result is set only after all of
                    // them finish.
                    if (f.DtoType != ItemFieldTypeDTO.SectionHeader)
                        await _updateService.UpdateItemField(f);
                }
                await SetPopupResult(Fields);
            }
        }

        private async Task<bool> CheckRequiredFieldsParameters()
        {
            // && binds tighter than ||. A field is missing when it has no value and is not a
            // header, or when it is a select widget whose Value is null even though IsHasValue is
            // true.
            var missingFieldsProcessed = Fields
                .Where(p => !p.IsHasValue && p.DtoType != ItemFieldTypeDTO.SectionHeader ||
                    (p.DtoType == ItemFieldTypeDTO.SelectWidget && !p.Value.IsNotNull()))
                .Select(p => p.Label)
                .ToList();
            
            var result = string.Join("\n", missingFieldsProcessed);

            if (!string.IsNullOrEmpty(result))
            {
                // With one missing label "A", that label is formatted into FillRequiredField. With
                // labels "A" and "B", the FillRequiredFields text is followed by "\nA\nB".
                var errorText = missingFieldsProcessed.Count() > 1
                    ? AppResources.FillRequiredFields + "\n" + result
                    : string.Format(AppResources.FillRequiredField, result);

                await DialogService.ShowErrorAsync(errorText, "");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts a new section at every SectionHeader. The first section collects the fields that
        /// come before any header. For [X, H1, H2, Y] the sections are [X], [H1] and [H2, Y]. [H1]
        /// is dropped, which gives [X, H2, Y].
        /// </summary>
        private List<IProperty> BuildSectionsByLabels(List<IProperty> fieldsInTab)
        {
            var sections = new List<List<IProperty>>()
            {
                new List<IProperty>()
            };

            foreach (var f in fieldsInTab)
            {
                if (f.DtoType == ItemFieldTypeDTO.SectionHeader)
                {
                    sections.Add(new List<IProperty>());
                }

                sections.Last().Add(f);
            }

            return sections.Where(list => ContainsRequiredField(list)).SelectMany(l => l).ToList();
        }

        /// <summary>
        /// Only empty sections and sections holding just a header are rejected. A section with any
        /// field after its header is kept.
        /// </summary>
        private bool ContainsRequiredField(List<IProperty> list)
        {
            if (list.Count == 0 || (list.Count == 1 && list.First().DtoType == ItemFieldTypeDTO.SectionHeader))
            {
                return false;
            }

            return true;
        }

        private TabItem CreateTab(TabModel tab)
        {
            // Keeps the fields whose PropertyId appears in the tab's FieldIds, compared ignoring
            // case. Info tabs never match.
            var tabFields = Fields.Where(field => IsIncludedInTab(tab, field)).ToList();

            if (tabFields.Count == 0)
            {
                return null;
            }

            List<IProperty> fieldsBySections = BuildSectionsByLabels(tabFields);

            if (fieldsBySections == null)
            {
                return null;
            }

            // A tab whose fields are all headers ends up empty here. It returns null and is
            // filtered out in OnNavigatedTo.
            if (fieldsBySections.Count > 0)
            {
                var fieldsView = new RequiredFieldsView()
                {
                    RequiredFieldsProperties = fieldsBySections
                };

                return new TabItem() { HeaderText = tab.TabName, Content = fieldsView };
            }

            return null;
        }

        private void UpdateFlowControlButtonsStyle()
        {
            var actionButtons = new ObservableCollection<FlowControlActionButton>();
            // Reachability is read once, so every button in this pass sees the same state.
            var isConnectedAndIsServerReachable = NetworkStateService.IsNetworkConnectedAndServerReachable();

            // Changes the type on the existing button objects. Danger buttons are never touched.
            // The new collection is assigned so that SetProperty raises a change for the binding.
            _flowControlActionButtons.ForEach(b =>
            {
                if (!isConnectedAndIsServerReachable && b.ActionButtonType == ActionButtonType.Primary)
                {
                    b.ActionButtonType = ActionButtonType.Disabled;
                }
                else if (isConnectedAndIsServerReachable && b.ActionButtonType == ActionButtonType.Disabled)
                {
                    b.ActionButtonType = ActionButtonType.Primary;
                }

                actionButtons.Add(b);
            });

            FlowControlActionButtons = actionButtons;
        }

        private void OnNetworkStatusChanged(object sender, ConnectivityChangedEventArgs e)
        {
            UpdateFlowControlButtonsStyle();
        }

        private bool IsIncludedInTab(TabModel tab, IProperty property)
        {
            // Info tabs always get no fields, so CreateTab returns null for them.
            bool isInfoTab = tab.TabType.Equals(TabType.Info);
            // A null FieldIds gives null, which is not equal to true, so the field is excluded.
            bool isIncluded = tab.FieldIds?.Any(fieldId => fieldId.EqualsIgnoreCase(property.PropertyId)) == true;

            return !isInfoTab && isIncluded;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Without request data the header, fields and tabs keep their defaults, and no status
            // handler is attached.
            RequiredFieldsPopupRequest data = parameters.GetData<RequiredFieldsPopupRequest>();

            if (data == null)
            {
                return;
            }

            PopupHeader = string.Format(AppResources.FillInLabel_RequiredFields, data.ScreenLabel);
            Fields = data.RequiredFields?.Select(_itemFieldFactory.GetCreateItemField).ToList();
            // Assumes the request's List is a ListDTOV1. Tab order follows the list's tabs, and
            // tabs that produced null are dropped.
            Tabs = ((ListDTOV1)data.List).Tabs.Select(CreateTab).Where(tab => tab.IsNotNull()).ToObservableCollection();

            // Until the first status event, the buttons keep the Primary and Danger types set in
            // the constructor.
            NetworkStateService.ServerStatusChanged += OnNetworkStatusChanged;
        }
    }
}
