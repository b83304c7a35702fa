using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationResources;
using Prism.Events;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.Feedback;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.SignalRService;
using VelbeRa.Fennofen.Core.Services.UserActivityService;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.MessagingService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateChildItem;
using VelbeRa.Fennofen.Forms.UI.Popups.GlobalSearch;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    /// <summary>
    /// Base of the full pages and panels inside a profile (list, welcome, workspace cover, item
    /// details and its panels): the app header's buttons, the panel layout flags, server feedback
    /// messages, job alerts and logging out.
    /// </summary>
    public abstract class FennofenViewModel : NavigationViewModel
    {
        private readonly IFeedbackServiceBase _feedbackService;
        protected readonly IMessagingService _messagingService;

        protected FennofenViewModel(ErrorCatcher errorCatcher, IDialogService dialogService)
            : base(null, null, errorCatcher, dialogService)
        {
            InitCommands();
        }

        protected FennofenViewModel(INavigationService navigationService, IAnalytics analytics, ErrorCatcher errorCatcher,
            IFeatureChecker featureChecker, INetworkStateService networkStateService, IDialogService dialogService = null,
            IEventAggregator eventAggregator = null, IListService listService = null)
            : base(navigationService, analytics, errorCatcher, dialogService, eventAggregator, featureChecker,
                listService: listService, networkStateService: networkStateService)
        {
            InitCommands();
        }

        protected FennofenViewModel(IFeedbackServiceBase feedbackService, IListService listService, IMessagingService messagingService,
            IProfileService profileService, IUserActivityService userActivityService, IFeatureChecker featureChecker,
            IAnalytics analytics, INavigationService navigationService, INetworkStateService networkStateService,
            ErrorCatcher errorCatcher, IEventAggregator eventAggregator, IDialogService dialogService)
            : this(navigationService, analytics, errorCatcher, featureChecker, networkStateService, dialogService, eventAggregator, listService)
        {
            _feedbackService = feedbackService;
            _messagingService = messagingService;
            ProfileService = profileService;
            UserActivityService = userActivityService;
            IsGlobalSearchButtonVisible = featureChecker?.IsEnabled(Features.GlobalSearch) ?? false;
            IsGlobalSearchEnabled = networkStateService?.IsNetworkConnectedAndServerReachable() ?? false;
        }

        private void InitCommands()
        {
            TappedCommand = new Command(() => IsShowListNavigation = false);
            NavButtonClickCommand = new Command(() => IsShowListNavigation = !IsShowListNavigation);
            NavigateBackButtonCommand = new SingleClickCommandAsync(() => NavigateBack());
            GlobalSearchCommand = new SingleClickCommandAsync(() => NavigateTo<GlobalSearchPopupViewModel>());
            ShowLogoutPopupCommand = new SingleClickCommandAsync(ShowLogoutPopup);
        }

        #region Properties

        public IProfileService ProfileService { get; }
        public IUserActivityService UserActivityService { get; }

        public bool IsPageLoading { get; set; }
        public bool IsBackButtonVisible { get; set; } = true;
        public bool IsShowListNavigation { get; set; }
        public bool IsGlobalSearchEnabled { get; set; }
        public bool IsGlobalSearchButtonVisible { get; set; }
        public bool IsLogoutButtonVisible { get; set; } = true;
        public bool IsNavigationButtonVisible { get; set; } = true;

        public bool ShouldShowOnlyFirstPanel { get; set; }
        public bool ShouldShowOnlySecondPanel { get; set; }
        public bool ShouldShowOnlyThirdPanel { get; set; }

        /// <summary>Local id of the item the page or panel shows.</summary>
        public int CurrentItemId { get; set; }

        /// <summary>Tells the item page that a panel changed the item (comment, attachment, field).</summary>
        public Subject<bool> IsItemChanged { get; set; }

        public ICommand TappedCommand { get; private set; }
        public ICommand NavButtonClickCommand { get; private set; }
        public ICommand NavigateBackButtonCommand { get; private set; }
        public ICommand GlobalSearchCommand { get; private set; }
        public ICommand ShowLogoutPopupCommand { get; private set; }

        #endregion

        public override void OnAppearing()
        {
            base.OnAppearing();

            var messages = _feedbackService?.MessageReceived;
            if (messages != null)
            {
                messages.SafeSubscribe(m => OnFeedbackMessageReceived(m), ErrorCatcher)
                        .DisposeWith(OnAppearingDisposables);
            }
        }

        /// <summary>Ends the subscriptions made when the page appeared (the app went to the background).</summary>
        public void DisposeOnAppearingDisposables()
        {
            if (OnAppearingDisposables != null && !OnAppearingDisposables.IsDisposed)
            {
                OnAppearingDisposables.Clear();
            }
        }

        /// <summary>A server push for this page; errors and warnings are shown as alerts.</summary>
        protected virtual Task OnFeedbackMessageReceived(FeedbackMessage message)
        {
            if (message != null && (message.Type == FeedbackMessageType.error || message.Type == FeedbackMessageType.warning))
            {
                // With the item kept on the device for the message's item id, so that tapping the alert opens it.
                ShowAlertMessage(new AlertMessage(AppResources.Attention, message.Message, AppContainer.Resolve<ItemStore>().FindByServerId(message.ItemId), null, message.Type.GetMessageType()));
            }

            return Task.CompletedTask;
        }

        /// <summary>A message of the synchronisation (e.g. items that failed) shown as a warning.</summary>
        protected void OnSyncMessage(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                ShowAlertMessage(new AlertMessage(AppResources.Info, message, MessageType.Warning));
            }
        }

        protected void ShowAlertMessage(AlertMessage message)
        {
            if (message != null)
            {
                _messagingService?.AddMessage(message);
            }
        }

        /// <summary>The alert of a finished item-creation or synchronisation job.</summary>
        protected AlertMessage GetAlertMessageForCNI(JobInfo jobInfo, Item item)
        {
            var failed = jobInfo.Status == JobStatus.Failed || jobInfo.Status == JobStatus.CompletedWithErrors;
            var title = item?.Title ?? jobInfo.DisplayTitle;
            var message = failed ? AppResources.FailedItemsDescription : AppResources.FinishedItemsDescription;
            return new AlertMessage(title, message, item, item?.ListId.ToString(), failed ? MessageType.Error : MessageType.Info);
        }

        /// <summary>Tells the user that an attachment download or e-mail job finished or failed.</summary>
        protected void HandleAttachmentJob(JobInfo jobInfo)
        {
            if (jobInfo.Status == JobStatus.Complete)
            {
                ShowAlertMessage(new AlertMessage(AppResources.AttachmentDownload, jobInfo.DisplayTitle));
            }
            else if (jobInfo.Status == JobStatus.Failed || jobInfo.Status == JobStatus.CompletedWithErrors)
            {
                // A download that failed before it had its file name tells why instead.
                ShowAlertMessage(new AlertMessage(AppResources.AttachmentDownload, string.IsNullOrEmpty(jobInfo.DisplayTitle) ? jobInfo.ErrorMessage : jobInfo.DisplayTitle, MessageType.Error));
            }
        }

        protected Task NavigateToCreateChildItemPopup(int parentItemId, int parentListId, int childListId)
        {
            return NavigateTo<CreateChildItemPopupViewModel>(new CreateNewItemNavigationRequest
            {
                ParentItemId = parentItemId,
                ListId = parentListId,
                ChildListServerId = childListId
            });
        }

        protected Task RunOnUiThreadAsync(Action action)
        {
            return Device.InvokeOnMainThreadAsync(action);
        }

        private async Task ShowLogoutPopup()
        {
            if (await DialogService.ShowConfirmAsync(AppResources.ConfirmationTitle, AppResources.ConfirmLogout,
                    AppResources.Yes, AppResources.No))
            {
                CompleteLogout(null);
            }
        }

        /// <summary>
        /// Ends the session: the current profile is deactivated, the background synchronisation and the
        /// hub connection stop, pending toasts are dropped, popups closed and the profiles list becomes
        /// the only page, an open alert message shown again over it. With a profile (its session or
        /// token expired) the list asks it to sign in again.
        /// </summary>
        public async void CompleteLogout(Profile profile)
        {
            await ErrorCatcher.WrapAsync(async () =>
            {
                await AppContainer.Resolve<IProfileService>().DeactivateCurrentProfile();
                MessagingCenter.Send<string>("StopSynchronization", "StopLongRunningTaskMessage");
                AppContainer.Resolve<ISignalRService>().CheckConnection();
                _messagingService?.ClearMessageQueue();
                _messagingService?.ClearMessageHistory();
                // An open alert message (e.g. why the session ended) shows again over the profiles list, whose navigation closes every popup.
                var alert = PopupNavigation.Instance.PopupStack.Select(p => p.BindingContext).OfType<AlertMessageViewModel>().LastOrDefault();
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync(false);
                }

                if (profile != null)
                    await NavigationService.NavigateTo<ProfilesListViewModel>(profile, true);
                else
                    await NavigationService.NavigateTo<ProfilesListViewModel>(true);
                if (alert != null)
                    await DialogService.ShowDialogAsync(alert.SubHeader, alert.BackgroundColor, alert.Header);
            });
        }
    }
}
