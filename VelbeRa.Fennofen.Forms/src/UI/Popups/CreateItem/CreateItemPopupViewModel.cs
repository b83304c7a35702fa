/*
 * A popup view model that loads the creatable properties of a selected list, shows them for
 * editing, validates them and creates an item. After creation it saves any attachments and opens
 * the new item's details. On navigation it reads CreateItemNavigationParams and fetches properties
 * on a background task, then filters and publishes them on the main thread while listening for
 * their changes. Create and Cancel taps both go through FlowControlActionButtonTapped, and errors
 * from loading or creating go to CatchAction, which tries to close the popup. Any edit to a
 * property's TypedValue sets a dirty flag, which makes closing ask for confirmation.
 */
using DryIoc;
using LocalizationResources;
using Prism.Events;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.FlowControl;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ControlsService;
using VelbeRa.Fennofen.Core.Services.Feedback;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.UserActivityService;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.MessagingService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.Validation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace VelbeRa.Fennofen.Forms.UI.Popups.CreateItem
{
    public class CreateItemPopupViewModel : BaseDialogPopupViewModel
    {
        /// <summary>
        /// Set by OnItemPropertyChanged once any property's TypedValue changes and never cleared
        /// here; NavigateBack uses it to decide whether to ask before closing.
        /// </summary>
        private bool _isDataChanged;
        private bool _isBusyAnimating;
        private string _popupHeader;
        private IEnumerable<IProperty> _itemProperties;
        private readonly IItemService _itemService;
        private readonly IControlsService _controlsService;

        private readonly IItemValidator _itemValidator;
        private readonly IFennofenScheduler _fennofenScheduler;

        /// <summary>
        /// Resolves to the create button only because CreateFlowControlActionButtons puts it first;
        /// reordering that list changes which button animates.
        /// </summary>
        private FlowControlActionButton CreateButton => FlowControlActionButtons.FirstOrDefault();

        public bool IsBusyAnimating
        {
            get => _isBusyAnimating;
            set
            {
                SetProperty(ref _isBusyAnimating, value);
                // Guards against an empty button list, where FirstOrDefault yields null.
                if (CreateButton != null)
                {
                    CreateButton.IsAnimating = value;
                }
            }
        }

        public string PopupHeader
        {
            get => _popupHeader;
            set => SetProperty(ref _popupHeader, value);
        }

        public IEnumerable<IProperty> ItemProperties
        {
            get => _itemProperties;
            set => SetProperty(ref _itemProperties, value);
        }

        /// <summary>
        /// Taken from the navigation parameters; loading only proceeds when it is set, and its Id
        /// and ServerListId feed the property fetch and each property's ListId.
        /// </summary>
        public ListEntity List { get; set; }

        /// <summary>
        /// Passed unchanged to the item service together with List when creating.
        /// </summary>
        public ListEntity SmartList { get; set; }

        public IList<FlowControlActionButton> FlowControlActionButtons { get; set; }

        public SingleClickCommandAsync<FlowControlActionButton> FlowControlActionButtonTappedCommand { get; }


        public CreateItemPopupViewModel(
            IListService listService,
            IItemService itemService,
            IDialogService dialogService,
            INavigationService navigationService,
            IFeatureChecker featureChecker,
            IEventAggregator eventAggregator,
            IAnalytics analytics,
            IItemValidator itemValidator,
            IFeedbackServiceBase feedbackService,
            IFennofenScheduler fennofenScheduler,
            IProfileService profileService,
            IControlsService controlsService,
            INetworkStateService networkStateService,
            IMessagingService messagingService,
            IUserActivityService userActivityService,
            ErrorCatcher errorCatcher)
            : base(listService, dialogService, navigationService, featureChecker, eventAggregator, analytics, networkStateService, errorCatcher)
        {
            _itemService = itemService;
            _itemValidator = itemValidator;
            _fennofenScheduler = fennofenScheduler;
            _controlsService = controlsService;
            // The command can only execute while the controls service reports controls enabled, so
            // disabling controls during a create also blocks further taps.
            FlowControlActionButtonTappedCommand = new SingleClickCommandAsync<FlowControlActionButton>(FlowControlActionButtonTapped, _ => _controlsService.AreControlsEnabled());
            FlowControlActionButtons = CreateFlowControlActionButtons();
        }

        /// <summary>
        /// Runs as async void, so every failure must be handled inside ErrorCatcher.WrapAsync;
        /// FinallyAction re-enables controls and CatchAction tries to close the popup.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await ErrorCatcher.WrapAsync(async () =>
                {
                    var data = parameters.GetData<CreateItemNavigationParams>();
                    // With no parameters or no selected list nothing is loaded and ItemProperties
                    // stays null, which makes button taps return early.
                    if (data != null)
                    {
                        List = data.SelectedList;
                        SmartList = data.SelectedSmartList;
                        if (List != null)
                        {
                            // Joins the resource strings and the list label with single spaces,
                            // for example CreateNew + " " + "Tasks" + " " + Item for a list
                            // labelled Tasks.
                            PopupHeader = AppResources.CreateNew + " " + List.Label + " " + AppResources.Item;
                            // Fetching and preparing properties runs off the UI thread; the
                            // results are handed back to the main thread below.
                            await Task.Run(async () =>
                            {
                                var properties = new List<IProperty>();

                                // The remote source is used only when the feature is on and the
                                // server is reachable; in every other case the local source is
                                // used.
                                if (FeatureChecker.IsEnabled(Features.USE_BACKEND_CREATE_PENDING_ITEM_PROPERTIES_2) &&
                                    NetworkStateService.IsNetworkConnectedAndServerReachable())
                                {
                                    properties = new List<IProperty>(await ListService.GetCreateItemPropertiesRemote(List.Id));
                                }
                                else
                                {
                                    properties = new List<IProperty>(await ListService.GetCreateItemProperties(List.Id));
                                }

                                foreach (var p in properties)
                                {
                                    // Inject ListId in LocationProperty for setting its default values
                                    if (p is LocationProperty property && p.SetDefaultValueByClient)
                                    {
                                        await property.UpdateLocationProperty();
                                    }
                                    // Each property gets the same list instance, so it also sees
                                    // entries that are filtered out of the display and the
                                    // attachments property added later.
                                    p.ItemProperties = properties;
                                    p.ListId = List.ServerListId;
                                }

                                // BeginInvokeOnMainThread queues the update without waiting, so
                                // the background task and FinallyAction may finish before
                                // ItemProperties is assigned.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (FeatureChecker.IsEnabled(Features.ATTACHMENTS_UPLOAD) && List.ShowAttachmentsOnCni)
                                    {
                                        // This property id is excluded again in CreateItem,
                                        // because attachments are saved separately once the item
                                        // exists.
                                        properties.Add(new AttachmentsProperty("SF33", this, NavigationService));
                                    }

                                    // Tags and rich-text properties are left out of the displayed
                                    // set, and so also out of validation and creation.
                                    ItemProperties = properties
                                        .Where(p => !(p is TagsProperty) && !(p is RtfProperty))
                                        .ToObservableCollection();
                                    
                                    // Handlers attached here are detached in OnDisappearing and
                                    // DisposeInternals.
                                    ItemProperties.ForEach(p =>
                                        {
                                            p.PropertyChanged += OnItemPropertyChanged;
                                            (p as AttachmentsProperty)?.OnAppearing();
                                        });
                                });
                            });
                        }
                    }
                }, FinallyAction, CatchAction);
        }

        private void FinallyAction()
        {
            // Shared by the load in OnNavigatedTo and by the create subscription, so controls come
            // back after either path ends.
            _controlsService.EnableControls();
        }

        private async Task<Task> CatchAction(Exception ex)
        {
            // The short delay runs before navigation is attempted.
            await Task.Delay(500); //Hack to fix navigation exceptions caused by XF bugs
            // NavigateBack returns null when the user chooses to stay after a confirmation prompt.
            var navigationResult = await NavigateBack();

            if (navigationResult == null ||
                (ex is FennofenApiException fennofenApiException &&
                fennofenApiException.ErrorType == FennofenApiException.ErrorEnum.InvalidFeedback))
            {
                // The busy state is cleared for invalid-feedback API errors and when the popup
                // stays open. Otherwise the popup is closed, so the animation state no longer matters.
                IsBusyAnimating = false;
            }

            return Task.CompletedTask;
        }

        public override async Task<INavigationResult> NavigateBack(bool refreshBack = false)
        {
            // Closing goes ahead unless data changed and the user answers No, in which case null
            // is returned and the popup stays.
            var goBack = true;
            if (_isDataChanged)
            {
                goBack = await DialogService.ShowConfirmAsync(AppResources.ConfirmationTitle,
                    AppResources.ConfirmCancellation, AppResources.Yes, AppResources.No);
            }
            return goBack ? await base.NavigateBack(refreshBack) : null;
        }

        public override void Destroy()
        {
            // Detaches handlers and disposes properties before the base teardown runs.
            DisposeInternals();
            base.Destroy();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            // ItemProperties is null when loading never finished, so there is nothing to detach.
            if (ItemProperties != null)
            {
                foreach (var property in ItemProperties)
                {
                    property.PropertyChanged -= OnItemPropertyChanged;
                    property.Dispose();
                    (property as AttachmentsProperty)?.OnDisappearing();
                }
            }
        }

        private async Task FlowControlActionButtonTapped(FlowControlActionButton tappedButton)
        {
            // Taps are ignored until properties have loaded.
            if (ItemProperties == null)
            {
                return;
            }

            // Opens a telemetry activity for the tap; the finally block disposes it so it ends
            // whether the action succeeds, throws or navigates away.
            var openTelemetryProperties = OpenTelemetryUtils.GetLogProperties(
                "CNI Popup",
                $"User tapped the '{tappedButton.ScreenLabel}' flow control button.");
            
            var startedActivity =
                OpenTelemetryUtils.FennofenActivitySource.StartActivity(tags: openTelemetryProperties,
                    name: "User interacted with UI.");

            try
            {
                SingleClickCommandAsync.ResetLastClick();
                if (tappedButton.ActionButtonType == ActionButtonType.CreateItem)
                {
                    // Controls stay disabled until the create succeeds or fails. This stops a
                    // second create while the first is running.
                    _controlsService.DisableControls();
                    await CreateCommandInternal();
                }
                else if (tappedButton.ActionButtonType == ActionButtonType.Cancel)
                {
                    // Goes through NavigateBack, so unsaved edits trigger the confirmation prompt.
                    await NavigateBack();
                }
            }
            finally
            {
                startedActivity?.Dispose();
            }
        }

        private async Task CreateCommandInternal()
        {
            // The busy animation starts before validation; ValidateModel clears it again on
            // failure.
            IsBusyAnimating = true;
            // ValidateModel either returns true or throws, so CreateItem runs only for valid
            // input.
            if (ValidateModel())
            {
                await CreateItem();
            }
        }

        private async Task CreateItem()
        {
            // If attachments property is there we need to wait for all attachments download
            await ItemProperties.WaitForLockedAttachmentsToComplete();

            // Creation runs on the task pool and its results are observed on the dispatcher.
            // Failures go to CatchAction and FinallyAction, and the subscription is added to
            // Disposables so it ends with the view model.
            var propertiesToSave = ItemProperties.Where(p => p.PropertyId != "SF33").ToList();

            (await _itemService.CreateItem(List, SmartList, propertiesToSave)
                .ObserveOn(_fennofenScheduler.Dispatcher)
                .SubscribeOn(_fennofenScheduler.TaskPool)
                .SafeSubscribeAsync(
                    async item =>
                    {
                        // If attachments property is there we need to save the attachments
                        foreach (var attachment in ItemProperties.OfType<AttachmentsProperty>())
                        {
                            // Each attachments property is locked while its files are uploaded
                            // against the new item's Id; only entries with a local file path are
                            // uploaded, and the lock is lifted afterwards.
                            attachment.ViewModelIsLocked = true;
                            foreach (var attachmentTobeSaved in attachment.TypedValue.Where(v => !string.IsNullOrEmpty(v.LocalFilePath)))
                            {
                                await _itemService.SaveNewAttachment(
                                    item.Id, attachmentTobeSaved.LocalFilePath,
                                    null, attachmentTobeSaved.Id, attachment.PropertyId);
                            }
                            attachment.ViewModelIsLocked = false;
                        }
                        // Marks the item as newly created before it is passed to the details page.
                        item.IsNewItemCreated = true;
                        await RefreshAndGoToItem(item);
                        // The busy state is cleared only after navigation to the details page
                        // completes.
                        IsBusyAnimating = false;
                    }, ErrorCatcher, FinallyAction, CatchAction, null, true))
                .DisposeWith(Disposables);
        }

        private async Task RefreshAndGoToItem(Core.Models.Item item)
        {
            // Subscriptions tied to this popup's appearance are disposed before navigating away.
            OnAppearingDisposables.Dispose();

            await NavigationService.NavigateTo<ItemDetailsPageViewModel>(item);
        }

        private bool ValidateModel()
        {
            // Validates only the displayed properties, so tags and rich-text ones are not checked.
            var result = _itemValidator.ValidateNewItemProperties(ItemProperties);

            if (!result.IsValid)
            {
                // Busy state and controls are reset before throwing, because the exception skips
                // the rest of the create path and the subscription that would call FinallyAction.
                IsBusyAnimating = false;
                _controlsService.EnableControls();
                throw new ValidationException(result.ErrorMessage);
            }
            return result.IsValid;
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only value edits count as changes; other notifications from a property leave the
            // flag alone.
            if (e.PropertyName == nameof(IProperty.TypedValue))
            {
                _isDataChanged = true;
            }
        }

        private IList<FlowControlActionButton> CreateFlowControlActionButtons()
        {
            // The create button must stay first in the returned list, since CreateButton takes the
            // first entry.
            var createButton = new FlowControlActionButton
            {
                ScreenLabel = AppResources.CreateAndOpen,
                ActionButtonType = ActionButtonType.CreateItem
            };
            var cancelButton = new FlowControlActionButton
            {
                ScreenLabel = AppResources.Cancel,
                ActionButtonType = ActionButtonType.Cancel
            };

            return new List<FlowControlActionButton> { createButton, cancelButton };
        }

        /// <summary>
        /// Repeats the OnDisappearing cleanup so properties are released on Destroy even if the
        /// popup never disappeared.
        /// </summary>
        private void DisposeInternals()
        {
            if (ItemProperties != null)
            {
                foreach (var property in ItemProperties)
                {
                    property.PropertyChanged -= OnItemPropertyChanged;
                    property.Dispose();
                    (property as AttachmentsProperty)?.OnDisappearing();
                }
            }
        }
    }
}
