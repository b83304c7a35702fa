/*
 * Drives an item header popup with a title, status selector, toolbar action buttons, a
 * three-button panel toggle, a parent link and a delete button. The constructor builds the
 * commands and toggle buttons. OnNavigatingTo then subscribes to job notifications and network
 * changes, and InitData copies the incoming HeaderPopupModel into bindable properties. A user
 * status change runs OnStatusUpdated, which either executes a state transition or sends a plain
 * field update. Completed or failed status jobs replace Status and resubscribe to it. Panel and
 * action buttons record their result in HeaderModel, navigate back and call Destroy, which unhooks
 * the network handler and nulls the collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationResources;
using Plugin.Connectivity.Abstractions;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.StateTransitions;
using VelbeRa.Fennofen.Core.Models.Synchronization;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Core.Synchronization.Jobs.Notifications;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Events;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.FieldFactory;
using VelbeRa.Fennofen.Forms.UI.CustomControls.ToggleSelector;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.Utils;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.HeaderPopup
{
    public class HeaderPopupViewModel : BasePopupViewModel
    {
        #region private fields

        private readonly IItemService _itemService;
        private readonly INetworkStateService _networkStateService;
        private readonly IJobManager _jobManager;
        private readonly IFennofenScheduler _scheduler;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFeatureChecker _featureChecker;
        /// <summary>
        /// Style classes for the delete button while offline. The enabled style is an empty list,
        /// so connected state adds no class.
        /// </summary>
        private IList<string> _deleteButtonDisabledStyle = new List<string> {"is-dimmed"};
        private IList<string> _deleteButtonEnabledStyle = new List<string>();
        /// <summary>
        /// Stays empty until RefreshDeleteButtonStyle runs during OnNavigatingTo.
        /// </summary>
        private IList<string> _deleteButtonStyle = new List<string>();
        private string _statusTitle;
        private string _itemTitle;
        private SingleSelectProperty _status;
        private ICollection<ActionButton> _toolBarActionButtons;
        private bool _showActions;
        private Item _parentItem;
        private IEnumerable<StateTransition> _stateTransitions;
        private bool _canDelete;
        /// <summary>
        /// The subscription to the current Status property's changes. It is replaced whenever
        /// Status is replaced, so only the newest property object triggers OnStatusUpdated.
        /// </summary>
        private IDisposable _statusSubscription;

        #endregion

        #region colors

        private Xamarin.Forms.Color ButtonPanelBackgroundColor => Xamarin.Forms.Color.FromHex("#e6e6e6");
        private Xamarin.Forms.Color ButtonPanelTextColor => Xamarin.Forms.Color.FromHex("#858585");
        #endregion
        
        #region public fields

        /// <summary>
        /// The default instance lets the constructor set PanelPosition before any navigation.
        /// OnNavigatingTo swaps in the caller's model when one is passed.
        /// </summary>
        public HeaderPopupModel HeaderModel { get; set; } = new HeaderPopupModel();
        /// <summary>
        /// CreateToggleSelectorButtonModels fills this with three buttons in the order steps,
        /// overview, feed. SetButtonBackgroundColor indexes it by panel position, and InitData uses
        /// Last() for the feed button.
        /// </summary>
        public IList<ToggleSelectorButtonModel> ToggleSelectorButtonModels { get; set; } = new List<ToggleSelectorButtonModel>();
        private IEnumerable<StateTransition> StateTransitions { get => _stateTransitions; set => _stateTransitions = value; }

        public string StatusTitle
        {
            get => _statusTitle;
            set => SetProperty(ref _statusTitle, value);
        }
        
        public string ItemTitle
        {
            get => _itemTitle;
            set => SetProperty(ref _itemTitle, value);
        }
        
        public SingleSelectProperty Status
        {
            get => _status;
            // The setter mirrors the value into HeaderModel so the caller sees it on return. It
            // does not resubscribe, so anyone replacing Status must call SubscribeToStatus
            // afterwards.
            set
            {
                SetProperty(ref _status, value);
                HeaderModel.Status = value;
            }
        }

        public ICollection<ActionButton> ToolBarActionButtons
        {
            get => _toolBarActionButtons;
            set => SetProperty(ref _toolBarActionButtons, value);
        }

        public IList<string> DeleteButtonStyle
        {
            get => _deleteButtonStyle;
            set => SetProperty(ref _deleteButtonStyle, value);
        }

        public bool ShowActions
        {
            get => _showActions;
            set => SetProperty(ref _showActions, value);
        }

        public Item ParentItem
        {
            get => _parentItem;
            // Raises both derived flags. ItemHasParents depends on CurrentItem, which raises no
            // change notification of its own, so raising it here refreshes it once
            // InitHierarchicalLocation has run.
            set
            {
                SetProperty(ref _parentItem, value);
                RaisePropertyChanged(nameof(ItemHasParents));
                RaisePropertyChanged(nameof(ItemHasElderParents));
            }
        }

        public bool CanDelete
        {
            get => _canDelete;
            set => SetProperty(ref _canDelete, value);
        }

        public bool ItemHasParents => CurrentItem?.ParentServerId != null;
        /// <summary>
        /// True when the loaded parent has its own parent, i.e. the current item sits at least two
        /// levels deep.
        /// </summary>
        public bool ItemHasElderParents => ParentItem?.ParentServerId != null;
        public Item CurrentItem { get; set; }
        public ICommand OnStepsClickCommand { get; set; }
        public ICommand OnStepwiseClickCommand { get; set; }
        public ICommand OnFeedPanelClickCommand { get; set; }
        public ICommand OnActionClickCommand { get; set; }
        public ICommand OnParentTitleClickCommand { get; set; }
        public ICommand OnRemoveItemCommand { get; set; }

        #endregion

        #region constructor

        /// <summary>
        /// The commands are created before CreateToggleSelectorButtonModels because the button
        /// models capture the command references; in the other order their Command would be null.
        /// </summary>
        public HeaderPopupViewModel(INavigationService navigationService, IDialogService dialogService, IAnalytics analyticsService, IItemService itemService, INetworkStateService networkStateService, IJobManager jobManager, IFennofenScheduler scheduler, IEventAggregator eventAggregator, IFeatureChecker featureChecker, IUpdateService updateService, ErrorCatcher errorCatcher, IListService listService) 
            : base(navigationService, dialogService, analyticsService, errorCatcher, itemService, updateService, networkStateService, featureChecker, listService)
        {
            OnStepsClickCommand = new SingleClickCommand(OnStepPanelButtonClick);
            OnStepwiseClickCommand = new SingleClickCommand(OnStepwisePanelButtonClick);
            OnFeedPanelClickCommand = new SingleClickCommand(OnFeedPanelButtonClick);
            
            OnActionClickCommand = new SingleClickCommandAsync(OnActionButtonClickAsync);
            OnParentTitleClickCommand = new SingleClickCommandAsync(OnParentTitleClickAsync);

            OnRemoveItemCommand = new SingleClickCommandAsync(OnRemoveItemClickAsync);

            _itemService = itemService;
            _networkStateService = networkStateService;
            _jobManager = jobManager;
            _scheduler = scheduler;
            _eventAggregator = eventAggregator;
            _featureChecker = featureChecker;
            
            // Position 1 selects the second toggle button, overview, until a HeaderModel arrives.
            HeaderModel.PanelPosition = 1;
            
            CreateToggleSelectorButtonModels();
            SetButtonBackgroundColor(HeaderModel.PanelPosition);
        }

        #endregion
        
        #region overridden methods

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // The page being returned to receives HeaderModel, including the chosen panel and the
            // lock flag.
            parameters.Add("HeaderModel", HeaderModel);
            base.OnNavigatedFrom(parameters);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            HeaderPopupModel headerPopupModel = parameters.GetData<HeaderPopupModel>();

            // Subscriptions are made only for New navigation, so coming back to the popup does not
            // add duplicate handlers.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // Work is subscribed on the task pool and observed on the dispatcher, so the
                // handlers set bindable properties on the UI thread. Disposables owns the
                // subscription.
                _jobManager.JobCompletedNotifications.OfType<ItemStatusJobNotification>()
                    .SubscribeOn(_scheduler.TaskPool).ObserveOn(_scheduler.Dispatcher)
                    .Subscribe(OnItemStatusChanged).DisposeWith(Disposables);
                
                _jobManager.JobCompletedNotifications
                    .OfType<UpdatePropertyFailedJobNotification>()
                    .SubscribeOn(_scheduler.TaskPool).ObserveOn(_scheduler.Dispatcher)
                    .Subscribe(OnPropertyUpdateFailed).DisposeWith(Disposables);
                
                // Destroy removes this handler.
                _networkStateService.NetworkStatusChanged += OnNetworkStatusChanged;
            }
            
            RefreshDeleteButtonStyle();

            // Without an incoming model, the previous HeaderModel and bound values are kept and
            // InitData is not rerun.
            if (headerPopupModel != null)
            {
                HeaderModel = headerPopupModel;
                
                InitData();
            }
            
            base.OnNavigatingTo(parameters);
        }

        #endregion

        #region public methods

        private void OnItemStatusChanged(ItemStatusJobNotification jobNotification)
        {
            // Shows the status of the item returned by the completed status job.
            var updatedItem = jobNotification.Item;
            UpdateItemStatus(updatedItem);
        }

        private void OnPropertyUpdateFailed(UpdatePropertyFailedJobNotification jobNotification)
        {
            // Restores the status from the item as it was before the failed update.
            var originalItem = jobNotification.OriginalItem;
            UpdateItemStatus(originalItem);
        }

        /// <summary>
        /// Finds the "sf7" property, which OnStatusUpdated also uses as the status field id, and
        /// builds a fresh SingleSelectProperty for it. A new property object has its own change
        /// stream, so it resubscribes. The notification handlers call this without awaiting.
        /// </summary>
        async Task UpdateItemStatus(Item item)
        {
            var statusProperty = item.Properties.FirstOrDefault(p => p.PropertyId.EqualsIgnoreCase("sf7"));
            Status = (SingleSelectProperty) ItemFieldFactory.GetItemField(statusProperty, NavigationService, _eventAggregator);
            
            await SubscribeToStatus();
        }
        
        #endregion

        #region private methods

        /// <summary>
        /// Async void, so OnNavigatingTo continues to base.OnNavigatingTo before the awaited parent
        /// load and subscription finish.
        /// </summary>
        private async void InitData()
        {
            SetButtonBackgroundColor(HeaderModel.PanelPosition);
            
            CurrentItem = HeaderModel.CurrentItem;
            Status = HeaderModel.Status;
            ItemTitle = HeaderModel.ItemTitle;
            
            ToolBarActionButtons = HeaderModel.ToolBarActionButtons ?? new List<ActionButton>();
            ShowActions = ToolBarActionButtons.Count > 0;
            StateTransitions = HeaderModel.StateTransitions ?? new List<StateTransition>();
            
            // Hides the feed panel button, the last of the three, when the feed panel is
            // unavailable.
            ToggleSelectorButtonModels.Last().IsVisible = HeaderModel.IsFeedPanelAvailable;
            
            if (CurrentItem != null)
            {
                // Deletion is allowed when the item permits it or the item is new.
                CanDelete = CurrentItem.CanDelete || CurrentItem.IsNew;
                await InitHierarchicalLocation();
            }
         
            // Runs after Status has been assigned above, so the subscription targets the incoming
            // property.
            await SubscribeToStatus();
        }

        /// <summary>
        /// Only the old status subscription is ended; the job notification subscriptions made in
        /// OnNavigatingTo stay active.
        /// </summary>
        private async Task SubscribeToStatus()
        {
            // Disposing first stops the previous property's changes from still calling
            // OnStatusUpdated.
            _statusSubscription?.Dispose();
            _statusSubscription = await Status.OnChanged().SafeSubscribeAsync(OnStatusUpdated, ErrorCatcher);
            _statusSubscription.DisposeWith(Disposables);
        }

        private async Task InitHierarchicalLocation()
        {
            if (CurrentItem.ParentServerId != null)
            {
                // The parent is loaded only when the item has a parent server id. Assigning
                // ParentItem raises the two hierarchy flags.
                ParentItem = await ErrorCatcher.WrapAsync(async () => await _itemService.GetByServerId(CurrentItem.ParentServerId.Value, true));
            }
        }

        private async Task OnStatusUpdated(IProperty status)
        {
            // Waits 400 ms before acting on the selected status.
            await Task.Delay(400);
            // Takes the first transition whose target matches the selected value id. It is null
            // when none matches or StateTransitions is null.
            var transition = StateTransitions?.FirstOrDefault(x => x.ToItemStatusId == status.ValueId);
            bool disableConfirmation = _featureChecker.IsDisabled(Features.DisableConfirmationPopup);
            
            if (await ExecuteStateTransition(status.ValueId, CurrentItem.Id, transition, CurrentItem.ServerId, CurrentItem.Properties, CurrentItem.ListId, disableConfirmation))
            {
                // When the transition executes, the item is marked locked for the caller and the
                // popup stack is cleared.
                HeaderModel.IsItemLocked = true;
                ClearPopupStack();
            }
            else
            {
                // Otherwise the new value is sent as an ordinary update of the "sf7" field.
                await UpdateService.UpdateItemField(new PropertyUpdateRequest("sf7", CurrentItem.Id, status.Value, status.ValueId));
            }
        }

        private async Task OnRemoveItemClickAsync()
        {
            // Requires both permission and a reachable server. The button style reflects only
            // IsNetworkConnected.
            if (CanDelete && _networkStateService.IsNetworkConnectedAndServerReachable())
            {
                var confirmationMessage = string.Format(AppResources.ConfirmRemove, ItemTitle);
                if(await DialogService.ShowConfirmAsync(AppResources.ConfirmationTitle, confirmationMessage, AppResources.OK, AppResources.Cancel))
                {
                    await _itemService.TriggerDeleteItem(CurrentItem);
                    HeaderModel.IsItemLocked = true;
                    // Publishes RefreshDataEvent with this popup as sender before navigating back.
                    RefreshStack(this);
                    await NavigateBack(true);
                }
            }
            // The static reset runs on every path, including cancel and offline, so the button
            // accepts the next click.
            SingleClickCommand.ResetLastClick();
        }

        private async void OnFeedPanelButtonClick()
        {
            // The chosen panel travels in HeaderModel, which OnNavigatedFrom adds to these
            // parameters during the back navigation. Destroy follows once navigation completes.
            await NavigationService.GoBackAsync(CreateNavParams(PanelPosition.ThirdPanelPosition));
            Destroy();
        }
        private async void OnStepwisePanelButtonClick()
        {
            await NavigationService.GoBackAsync(CreateNavParams(PanelPosition.SecondPanelPosition));
            Destroy();
        }
        private async void OnStepPanelButtonClick()
        {
            await NavigationService.GoBackAsync(CreateNavParams(PanelPosition.FirstPanelPosition));
            Destroy();
        }
        /// <summary>
        /// Returns an empty parameter set after recording the position in HeaderModel and
        /// highlighting the matching button.
        /// </summary>
        private NavigationParameters CreateNavParams(PanelPosition panelPosition)
        {
            
            HeaderModel.PanelPosition = (int)panelPosition;
            SetButtonBackgroundColor((int)panelPosition);
            
            var navParams = new NavigationParameters();
            return navParams;
        }

        /// <summary>
        /// Clears every selection, then selects one. A position outside 0 to 2 makes the list
        /// indexer throw.
        /// </summary>
        public void SetButtonBackgroundColor(int position)
        {
            ToggleSelectorButtonModels.ForEach(button => button.IsSelected = false);
            ToggleSelectorButtonModels[position].IsSelected = true;
        }

        private async Task OnActionButtonClickAsync(object obj)
        {
            // Offline, the error dialog is shown without awaiting and the action stops before
            // Destroy.
            if (!_networkStateService.IsNetworkConnected)
            {
                DialogService.ShowErrorAsync(AppResources.CannotExecuteActionButtonWhileOffline, "");
                return;
            }

            var currentAction = obj as ActionButton;
            IReadOnlyCollection<IProperty> parameters = await _itemService.GetScriptParameters(currentAction.ListScriptId, CurrentItem);
            // With no script parameters the popup navigates back first and still executes the
            // action below.
            if (parameters.Count == 0)
            {
                await NavigateBack(false);
            }
           
            var actionButtonWithParameters = new ActionButtonWithParameters();
            actionButtonWithParameters.ActionButton = currentAction;
            actionButtonWithParameters.ScriptParameters = await GetScriptParametersFromPopup(parameters);

            // When the action has parameters and the parameter popup returns null, nothing is
            // executed and Destroy is skipped.
            if (parameters.Count > 0 && actionButtonWithParameters.ScriptParameters == null)
            {
                return;
            }
           
            // Every parameter flagged IsAttachment must be an AttachmentsProperty, or Cast throws
            // when the sequence is enumerated.
            IEnumerable<AttachmentFieldViewModel> attachmentViewModels = parameters.Where(x => x.IsAttachment)
                .Cast<AttachmentsProperty>()
                .Select(x => x.ViewModel);

            if (attachmentViewModels != null && attachmentViewModels.Any())
            {
                // Each attachment field's media is uploaded and written into the script parameters
                // before execution.
                foreach (AttachmentFieldViewModel attachmentVm in attachmentViewModels)
                {
                    var inputParameter = new AttachmentScriptParameterData
                    {
                        Attachments = attachmentVm.MediaStore.ToList(),
                        Code = attachmentVm.Property.Code
                    };
                    await _itemService.UpdateScriptParametersAndUploadFiles(inputParameter, actionButtonWithParameters, CurrentItem);
                }
            }
           
            // A false result means execution was refused, and the user gets the already-executing
            // error.
            if (!await _itemService.TryExecuteActionButton(CurrentItem, actionButtonWithParameters))
            {
                DialogService.ShowErrorAsync(AppResources.ScriptIsAlreadyBeingExecuted, "");
            }
            else if (parameters.Count > 0)
            {
                // After a successful run with parameters, one more back navigation follows; it is
                // not awaited.
                NavigationService.GoBackAsync();
            }
            
            Destroy();
        }

        private async Task OnParentTitleClickAsync()
        {
            // Does nothing until InitHierarchicalLocation has loaded the parent.
            if (ParentItem != null)
            {
                await NavigateTo<ItemDetailsPageViewModel>(ParentItem);
            }
        }

        private void RefreshDeleteButtonStyle()
        {
            // The assignment is marshalled to the UI thread because the network status event also
            // reaches this method.
            RunOnUiThread(() =>
            {
                DeleteButtonStyle = _networkStateService.IsNetworkConnected ? _deleteButtonEnabledStyle : _deleteButtonDisabledStyle;
            });
        }
        
        private void OnNetworkStatusChanged(object sender, ConnectivityChangedEventArgs e)
        {
            RefreshDeleteButtonStyle();
        }
        
        /// <summary>
        /// Afterwards the toggle list, transitions and style lists are null. The network handler is
        /// removed even if it was never attached, which C# events allow.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            ToggleSelectorButtonModels?.Clear();
            ToggleSelectorButtonModels = null;
            StateTransitions = null;
            _deleteButtonEnabledStyle = null;
            _deleteButtonDisabledStyle = null;
            _networkStateService.NetworkStatusChanged -= OnNetworkStatusChanged;
        }
        
        #endregion

        public void RefreshStack(object Sender, Boolean isPullToRefresh = false)
        {
            // Subscribers receive the sender and whether the refresh came from pull-to-refresh.
            _eventAggregator.GetEvent<RefreshDataEvent>().Publish(new RefreshData() { Sender = Sender, IsPullToRefresh = isPullToRefresh });
        }

        /// <summary>
        /// The order fixes the index used by SetButtonBackgroundColor and makes the feed button
        /// last for InitData.
        /// </summary>
        private void CreateToggleSelectorButtonModels()
        {
            ToggleSelectorButtonModels.Add(new ToggleSelectorButtonModel
            {
                Text = VelberaFontGlyphs.StepsPanelIcon,
                Command = OnStepsClickCommand,
                AutomationdId = "AutomationId_HeaderView_Steps"
            });

            ToggleSelectorButtonModels.Add(new ToggleSelectorButtonModel
            {
                Text = VelberaFontGlyphs.OverviewPanelIcon,
                Command = OnStepwiseClickCommand,
                AutomationdId = "AutomationId_HeaderView_Overview"
            });

            ToggleSelectorButtonModels.Add(new ToggleSelectorButtonModel
            {
                Text = VelberaFontGlyphs.CommentsAndAttachmentsIcon,
                Command = OnFeedPanelClickCommand,
                AutomationdId = "AutomationId_HeaderView_AttachmentsAndComments"
            });
        }
    }
}
