/*
 * View model of the item page. It builds four child view models from the container, shares one
 * IsItemChanged subject among three of them, and sends their step-change requests one at a time
 * through ChangeStep. InitializeAsync turns the navigation parameter into an Item through LoadItem
 * and fills the header, steps and panels in ShowItem. OnNavigatedTo handles returns from the
 * header popup, the create popup and the annotation page. Info fields are re-read from the item
 * service after edits (throttled), completed status jobs and failed property updates of the
 * current item.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationResources;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.RestClient;
using VelbeRa.Fennofen.Core.Services.Feedback;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.UserActivityService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Core.Synchronization.Jobs.Notifications;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.FieldFactory;
using VelbeRa.Fennofen.Forms.Services.MessagingService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.HeaderPopup;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepProgressControl;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepWiseControl;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateItem;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails
{
    /// <summary>
    /// The record screen: a carousel of three panels (step progress with the item's info fields,
    /// the current step with its fields, and the feed of comments and attachments) under a header
    /// with the item's title. The page is opened with a NavigateToItemRequest, an Item or a list row.
    /// </summary>
    public class ItemDetailsPageViewModel : FennofenViewModel
    {
        /// <summary>
        /// Index of the current-step panel in PanelViews. It is also the start position and the
        /// position ChangeStep returns to.
        /// </summary>
        private const int StepWisePanelPosition = 1;

        private readonly IItemService _itemService;
        private readonly IContainerProvider _containerProvider;
        private readonly IProfileBasedRestClient _restClient;
        private readonly IFennofenScheduler _scheduler;
        /// <summary>
        /// Starts on the step panel; ShowItem clamps it to the panels that exist.
        /// </summary>
        private int _carouselPosition = StepWisePanelPosition;

        public ItemDetailsPageViewModel(IFeedbackServiceBase feedbackService, IListService listService, IMessagingService messagingService,
            IProfileService profileService, IUserActivityService userActivityService, IFeatureChecker featureChecker, IAnalytics analytics,
            INavigationService navigationService, INetworkStateService networkStateService, ErrorCatcher errorCatcher,
            IEventAggregator eventAggregator, IDialogService dialogService, IItemService itemService, IContainerProvider containerProvider,
            IProfileBasedRestClient restClient, IFennofenScheduler scheduler)
            : base(feedbackService, listService, messagingService, profileService, userActivityService, featureChecker, analytics,
                navigationService, networkStateService, errorCatcher, eventAggregator, dialogService)
        {
            _itemService = itemService;
            _containerProvider = containerProvider;
            _restClient = restClient;
            _scheduler = scheduler;

            // Created before the panels take it, so all three share one instance and an edit
            // reported by any of them reaches the throttled refresh below.
            IsItemChanged = new Subject<bool>();
            Steps = containerProvider.Resolve<StepsViewModel>();
            StepProgress = containerProvider.Resolve<StepProgressControlViewModel>();
            StepWise = containerProvider.Resolve<StepWiseControlViewModel>();
            FeedPanel = containerProvider.Resolve<FeedPanelViewModel>();
            StepProgress.IsItemChanged = StepWise.IsItemChanged = FeedPanel.IsItemChanged = IsItemChanged;

            // Requests from both panels are merged, and each ChangeStep runs on the dispatcher.
            // Concat starts the next change only after the previous one finishes, so two quick
            // taps cannot interleave SetCurrentStep calls.
            StepProgress.ChangeStepClicked.Merge(StepWise.ChangeStepClicked)
                        .ObserveOn(scheduler.Dispatcher)
                        .Select(step => Observable.FromAsync(() => ErrorCatcher.WrapAsync(() => ChangeStep(step))))
                        .Concat()
                        .Subscribe()
                        .DisposeWith(Disposables);

            // Throttle waits for one second of quiet. Example: five edits within one second
            // trigger a single RefreshInfoFields one second after the last edit.
            IsItemChanged.Throttle(TimeSpan.FromSeconds(1))
                         .ObserveOn(scheduler.Dispatcher)
                         .SafeSubscribe(_ => RefreshInfoFields(), ErrorCatcher)
                         .DisposeWith(Disposables);

            // The header reads CurrentItem: a completed status job of the item, or a refused change of it, reloads it.
            var jobs = containerProvider.Resolve<IJobManager>().JobCompletedNotifications;
            // Both notification kinds are reduced to an item id and kept only when it equals the
            // current item's id, read at notification time. While CurrentItem is null, a
            // notification carrying no item also passes (null equals null), and RefreshInfoFields
            // then returns at once.
            jobs.OfType<ItemStatusJobNotification>().Select(n => n.Item?.Id)
                .Merge(jobs.OfType<UpdatePropertyFailedJobNotification>().Select(n => n.OriginalItem?.Id))
                .Where(id => id == CurrentItem?.Id)
                .ObserveOn(scheduler.Dispatcher)
                .SafeSubscribe(_ => RefreshInfoFields(), ErrorCatcher)
                .DisposeWith(Disposables);

            OpenHeaderPopupButtonCommand = new SingleClickCommandAsync(OpenHeaderPopup);
            NavigationDrawerView = new NavigationListDrawerView
            {
                BindingContext = containerProvider.Resolve<NavigationListsViewModel>()
            };
        }

        /// <summary>Raised once the item is shown, so the header logo can start its animation.</summary>
        public event Action InitLogoAnimation;

        public StepsViewModel Steps { get; }
        public StepProgressControlViewModel StepProgress { get; }
        public StepWiseControlViewModel StepWise { get; }
        public FeedPanelViewModel FeedPanel { get; }

        /// <summary>
        /// ShowItem replaces the collection as a whole and raises the property change by hand,
        /// since this setter raises none.
        /// </summary>
        public ObservableCollection<object> PanelViews { get; private set; } = new ObservableCollection<object>();

        /// <summary>The panel shown: 0 step progress, 1 current step, 2 feed.</summary>
        public int CarouselPosition
        {
            get => _carouselPosition;
            set => SetProperty(ref _carouselPosition, value);
        }

        public View NavigationDrawerView { get; }

        public Item CurrentItem { get; private set; }
        public ListDTO List { get; private set; }
        public string ItemTitle { get; private set; }
        public string ItemAttributesText { get; private set; }
        public bool IsItemTitleVisible => !string.IsNullOrEmpty(ItemTitle);
        public bool IsAttributesFrameVisible => !string.IsNullOrEmpty(ItemAttributesText);
        private bool IsFeedPanelAvailable => List != null && (List.AreCommentsAvailable || List.AreAttachmentsAvailable);

        public ICommand OpenHeaderPopupButtonCommand { get; }

        public override async Task InitializeAsync(INavigationParameters parameters)
        {
            await base.InitializeAsync(parameters);
            // On a back navigation the item is already shown; OnNavigatedTo handles returns.
            if (parameters.GetNavigationMode() == NavigationMode.Back)
                return;

            // The callback after the work clears IsPageLoading again.
            IsPageLoading = true;
            await ErrorCatcher.WrapAsync(async () =>
            {
                var item = await LoadItem(parameters.GetData());
                if (item == null)
                {
                    // Thrown on (silently), so the navigation stops before the page is pushed and the alert stays on the page the tap came from.
                    await DialogService.ShowErrorAsync(AppResources.NavigatingToItemError);
                    throw new OperationCanceledException(AppResources.NavigatingToItemError);
                }

                await ShowItem(item);
            }, () => IsPageLoading = false, true);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Only returns to this page are handled below; the first arrival is handled by
            // InitializeAsync.
            if (parameters.GetNavigationMode() != NavigationMode.Back)
                return;

            // Back from the header popup: it names the panel to show and whether the item changed.
            // A deleted item's popup goes back with a refresh (the page leaves); a status
            // transition's popup clears the popup stack (the page stays on the item).
            if (parameters.TryGetValue("HeaderModel", out HeaderPopupModel headerModel) && headerModel != null)
            {
                CarouselPosition = headerModel.PanelPosition;
                // A locked item whose popup also sent a BackState makes this page leave too,
                // skipping the checks below.
                if (headerModel.IsItemLocked && parameters.ContainsKey("BackState"))
                {
                    await NavigateBack(true);
                    return;
                }
            }

            if (parameters.TryGetValue("BackState", out BackState backState) && backState == BackState.Refresh && CurrentItem != null)
            {
                // An item no longer there (deleted with its parent) goes back further.
                await ErrorCatcher.WrapAsync(async () =>
                {
                    // Reloads with the same arguments as LoadItem; null means the item is gone.
                    var item = await _itemService.GetById(CurrentItem.Id, true, true);
                    await (item == null ? NavigateBack(true) : ShowItem(item));
                });
            }

            // Back from a create popup that made an item (a child): the steps read their counts again.
            if (parameters.GetData<CreateItemPopupResult>()?.IsItemCreated == true)
            {
                // Each step is refreshed against CurrentItem as held; the item itself is not
                // reloaded here.
                foreach (var step in Steps)
                    step.RefreshItemInfo(CurrentItem);
            }

            // Back from the annotation page: the edited photo replaces the one it was drawn on.
            if (parameters.GetData<AnnotatedAttachmentRequest>() is AnnotatedAttachmentRequest annotated)
            {
                // Saving comes first so that the thumbnail reload includes the annotated photo.
                await ErrorCatcher.WrapAsync(async () =>
                {
                    await FeedPanel.SaveAttachment(annotated);
                    await FeedPanel.LoadAttachmentsThumbnails();
                });
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed again on every appearance, with the rest client and scheduler held by
            // this page.
            SubscribeForTokenExpiration(_restClient, _scheduler);
            FeedPanel.OnAppearing();
        }

        public override void OnDisappearing()
        {
            // The feed panel is told before the base handling, the reverse of OnAppearing.
            FeedPanel.OnDisappearing();
            base.OnDisappearing();
        }

        public override void Destroy()
        {
            Steps.Destroy();
            StepProgress.Destroy();
            StepWise.Destroy();
            FeedPanel.Destroy();
            base.Destroy();
        }

        /// <summary>The item the navigation parameter names, read from the local store (server as fallback).</summary>
        private async Task<Item> LoadItem(object data)
        {
            // The guarded case must precede the plain one. Example: a NavigateToItemRequest with
            // LocalId 12 loads local item 12, while one with LocalId 0 is looked up by ServerId.
            // An Item falls back to the passed object when the store has none, a list row uses its
            // item as is, and an int is a server id. Anything else gives null, which
            // InitializeAsync reports as a navigation error.
            switch (data)
            {
                case NavigateToItemRequest request when request.LocalId != 0:
                    return await _itemService.GetById(request.LocalId, true, true);
                case NavigateToItemRequest request:
                    return await _itemService.GetByServerId(request.ServerId, true);
                case Item item:
                    return await _itemService.GetById(item.Id, true, true) ?? item;
                case ListItemViewModel listItem:
                    return listItem.Item;
                case int serverId:
                    return await _itemService.GetByServerId(serverId, true);
                default:
                    return null;
            }
        }

        private async Task ShowItem(Item item)
        {
            // The item and header texts are set before the awaits. The list may be null, in which
            // case the attributes frame hides and the feed panel is left out.
            CurrentItem = item;
            CurrentItemId = item.Id;
            List = await ListService.GetListByServerListId(item.ListId);
            ItemTitle = item.Title;
            ItemAttributesText = List?.Label;
            RaisePropertyChanged(nameof(IsItemTitleVisible));
            RaisePropertyChanged(nameof(IsAttributesFrameVisible));

            // Steps are initialised first because the progress panel copies them into a new
            // collection and the step panel uses them as its source.
            await Steps.Init(item, List);
            StepProgress.Steps = new ObservableCollection<StepItemViewModel>(Steps);
            StepProgress.SetInfoFields(item);
            StepWise.ItemsSource = Steps;
            await StepWise.Init(item);
            // With no steps no current step is set; otherwise the first step becomes current in
            // both panels.
            if (Steps.Count > 0)
            {
                await StepWise.SetCurrentStep(Steps[0], true);
                StepProgress.CurrentStep = StepWise.CurrentStep;
            }

            // The two step panels are always present; the feed is added only when the list allows
            // comments or attachments.
            PanelViews = new ObservableCollection<object> { StepProgress, StepWise };
            if (IsFeedPanelAvailable)
            {
                FeedPanel.CurrentItem = item;
                await FeedPanel.Initialize(new FeedPanelModel { List = List, IsItemReadOnly = item.IsReadOnly });
                PanelViews.Add(FeedPanel);
            }

            RaisePropertyChanged(nameof(PanelViews));
            // Example: the position was 2 (the feed) and the new list has no feed, so there are
            // two panels and the position becomes min(2, 1) = 1.
            CarouselPosition = Math.Min(CarouselPosition, PanelViews.Count - 1);
            InitLogoAnimation?.Invoke();
        }

        /// <summary>A step was chosen in the progress panel or by "next"; no step (after the last one) closes the item.</summary>
        private async Task ChangeStep(StepItemViewModel step)
        {
            if (step == null)
            {
                await NavigateBack(true);
                return;
            }

            await StepWise.SetCurrentStep(step);
            StepProgress.CurrentStep = step;
            // After any change the carousel returns to the step panel, also when the tap came from
            // the progress panel at position 0.
            CarouselPosition = StepWisePanelPosition;
        }

        /// <summary>
        /// CurrentItem is replaced only when the store still has the item, and only the progress
        /// panel's info fields are refreshed, not the steps.
        /// </summary>
        private async void RefreshInfoFields()
        {
            if (CurrentItem == null)
                return;

            var item = await _itemService.GetById(CurrentItem.Id, true, true);
            if (item != null)
            {
                CurrentItem = item;
                StepProgress.SetInfoFields(item);
            }
        }

        /// <summary>The header popup with the item's status field, its visible action buttons and its open state transitions.</summary>
        private async Task OpenHeaderPopup()
        {
            // The status field is found by property id, compared without case. Without an item,
            // both the status and the transitions stay null.
            var status = CurrentItem?.Properties.FirstOrDefault(p => p.PropertyId.EqualsIgnoreCase("sf7"));
            var transitions = CurrentItem == null ? null : await ErrorCatcher.WrapAsync(() => _itemService.GetStateTransitions(CurrentItem));
            // Hidden action-button fields and hidden buttons inside visible fields are both
            // dropped before all buttons are flattened into one list. The status becomes null when
            // the factory returns another field type. CarouselPosition goes along as
            // PanelPosition, which OnNavigatedTo restores on return.
            await NavigateTo<HeaderPopupViewModel>(new HeaderPopupModel
            {
                ItemTitle = ItemTitle,
                CurrentItem = CurrentItem,
                Status = status == null ? null : ItemFieldFactory.GetItemField(status, NavigationService, EventAggregator, currentItem: CurrentItem) as SingleSelectProperty,
                ToolBarActionButtons = CurrentItem?.ActionButtonFields.Where(f => !f.IsFieldHidden).Select(ActionButtonField.FromDTO)
                    .SelectMany(f => f.ActionButtons.Where(b => !b.IsButtonHidden)).ToList(),
                StateTransitions = transitions?.StateTransitions,
                PanelPosition = CarouselPosition,
                IsFeedPanelAvailable = IsFeedPanelAvailable
            });
        }
    }
}
