/*
 * Shows the state transition buttons for one item on the overview step and tracks whether a
 * transition is running. Nothing happens while feature UFF_69 is disabled. InitializeAsync stores
 * the item and subscribes to job completion and job failure notifications, running on the task
 * pool and observed on the dispatcher. It also hooks the server status event, then loads the
 * transitions. Tapping a button executes a transition and publishes the state through
 * OnIsExecutingChanged. A completed or failed job for the same item reloads the list and publishes
 * false. Destroy detaches the server status handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.Synchronization;
using VelbeRa.Fennofen.Core.Models.StateTransitions;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Data.Models.StateTransitions;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Dto.Enums;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Forms.Data.Models;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Core.Synchronization.Jobs.Notifications;
using VelbeRa.Fennofen.Core.Models.FlowControl;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Overview.StateTransitions
{
    public class StateTransitionsViewModel : NavigationViewModel, IInitializeModel
    {
        private readonly IJobManager _jobManager;
        private readonly IFennofenScheduler _scheduler;
        /// <summary>
        /// Emits the execution flag together with the transition's target status label and id; it
        /// fires on taps, on completed status jobs and on failed jobs.
        /// </summary>
        private readonly Subject<StateTransitionData> _onIsExecutingChanged = new Subject<StateTransitionData>();

        private ObservableCollection<StateTransition> _stateTransitions;
        private Item Item { get; set; }
        private bool _isViewVisible;
        /// <summary>
        /// Holds the result of the last tap.
        /// </summary>
        private bool _isExecuting;
        /// <summary>
        /// Set by NotifyIsExecutingChanged and read by OnNetworkStatusChanged.
        /// </summary>
        private bool IsExecuting { get; set; }

        public ObservableCollection<StateTransition> StateTransitions
        {
            get => _stateTransitions;
            set => SetProperty(ref _stateTransitions, value);
        }

        public bool IsViewVisible
        {
            get => _isViewVisible;
            set => SetProperty(ref _isViewVisible, value);
        }

        public IObservable<StateTransitionData> OnIsExecutingChanged => _onIsExecutingChanged;

        public StateTransitionsViewModel(IItemService itemService,
            INetworkStateService networkStateService,
            IJobManager jobManager,
            IFennofenScheduler scheduler,
            IFeatureChecker featureChecker,
            Prism.Navigation.INavigationService navigationService,
            IDialogService dialogService,
            IAnalytics analytics,
            IUpdateService updateService,
            ErrorCatcher errorCatcher,
            IListService listService) : base(navigationService,
            analytics,
            errorCatcher,
            dialogService,
            null,
            featureChecker,
            itemService,
            listService,
            networkStateService,
            updateService)
        {
            _jobManager = jobManager;
            _scheduler = scheduler;

            TransitionButtonTappedCommand =
                new SingleClickCommandAsync<StateTransition>(OnTransitionButtonTapped);

            // Kept hidden until UpdateStateTransitions decides from the loaded list.
            IsViewVisible = false;
        }
        public ICommand TransitionButtonTappedCommand { get; }

        public async Task InitializeAsync(object parameter)
        {
            // With UFF_69 disabled, nothing is subscribed and Item stays unset.
            if (FeatureChecker.IsDisabled(Features.UFF_69))
            {
                return;
            }

            // Any parameter that is not an Item is ignored, so no subscriptions are made.
            if (parameter is Item item)
            {
                // Item is set before subscribing because every handler compares notifications
                // against Item.Id.
                Item = item;

                (await _jobManager
                    .JobCompletedNotifications
                    .SubscribeOn(_scheduler.TaskPool)
                    .ObserveOn(_scheduler.Dispatcher)
                    .SafeSubscribeAsync(OnJobCompleted, ErrorCatcher))
                    .DisposeWith(Disposables);

                (await _jobManager
                    .JobStatusChanged
                    .Where(x => x.Status == JobStatus.Failed)
                    .SubscribeOn(_scheduler.TaskPool)
                    .ObserveOn(_scheduler.Dispatcher)
                    .SafeSubscribeAsync(OnJobFailed, ErrorCatcher))
                    .DisposeWith(Disposables);

                // Detached again in Destroy.
                NetworkStateService.ServerStatusChanged += OnNetworkStatusChanged;

                IsViewVisible = false;

                await ErrorCatcher.WrapAsync(UpdateStateTransitions);
            }
        }

        public async Task UpdateStateTransitions()
        {
            if (FeatureChecker.IsDisabled(Features.UFF_69))
            {
                return;
            }

            // The fetch may yield null; UpdateStateTransitionStyle turns that into an empty
            // collection.
            var transitions = await ErrorCatcher.WrapAsync(() => ItemService.GetStateTransitions(Item));
            StateTransitions = UpdateStateTransitionStyle(transitions?.StateTransitions);

            // A queued update-item-field job for this item means a transition is still running, so
            // the buttons stay hidden. For example, three transitions and no job show the view,
            // while zero transitions hide it.
            var isExecuting = _jobManager.FindByAlternativeId(Item.Id.GetUpdateItemFieldJobId("sf7")) != null;
            IsViewVisible = !isExecuting && (StateTransitions?.Count > 0);
        }

        private ObservableCollection<StateTransition> UpdateStateTransitionStyle(IEnumerable<StateTransition> stateTransitions)
        {
            // A null input becomes an empty list, so the result is never null. ForEach changes the
            // transition objects themselves.
            var transitions = (stateTransitions ?? Enumerable.Empty<StateTransition>()).ToList();
            // With UFF_72 disabled and no reachable server, every button is grayed.
            if (FeatureChecker.IsDisabled(Features.UFF_72) && !NetworkStateService.IsNetworkConnectedAndServerReachable())
            {
                transitions.ForEach(item => item.ActionButtonType = ActionButtonType.Gray);
            }

            return transitions.ToObservableCollection();
        }

        private async Task OnJobCompleted(IJobNotification jobNotification)
        {
            // Notifications for other items fall through every case. Only the status notification
            // resets the executing flag.
            switch (jobNotification)
            {
                case ItemStatusJobNotification itemNotification when itemNotification?.Item?.Id == Item.Id:
                    await UpdateStateTransitions();
                    NotifyIsExecutingChanged(false);
                    break;
                case CreateItemJobNotification itemNotification when itemNotification?.Item?.Id == Item.Id:
                    // The created item replaces Item, so later id checks and fetches use it.
                    Item = itemNotification.Item;
                    UpdateStateTransitions();
                    break;
                case ActionButtonJobNotification itemNotification when itemNotification?.Item?.Id == Item.Id:
                    UpdateStateTransitions();
                    break;
            }
        }


        private void OnNetworkStatusChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            // When idle, the list is reloaded so the graying follows connectivity. When a
            // transition is running and the connection drops, the view is hidden. When a
            // transition is running and the connection is up, nothing changes.
            if (!IsExecuting)
            {
                ErrorCatcher.WrapAsync(UpdateStateTransitions);
            }
            else if (!e.IsConnected && IsExecuting)
            {
                IsViewVisible = false;
            }
        }

        public override void Destroy()
        {
            NetworkStateService.ServerStatusChanged -= OnNetworkStatusChanged;
            base.Destroy();
        }

        private async Task OnTransitionButtonTapped(StateTransition transition)
        {
            // Offline execution is enforced only while UFF_72 is disabled.
            var enforceAllowOffline = FeatureChecker.IsDisabled(Features.UFF_72);
            _isExecuting = await ExecuteStateTransition(transition.ToItemStatusId, Item.Id, transition, Item.ServerId, Item.Properties, Item.ListId, enforceAllowOffline);

            // A transition that started while offline hides the buttons until its job reports
            // back.
            if (_isExecuting && !NetworkStateService.IsNetworkConnected)
            {
                IsViewVisible = false;
            }

            NotifyIsExecutingChanged(_isExecuting, transition);
        }

        private void NotifyIsExecutingChanged(bool isExecuting, StateTransition transition = null)
        {
            IsExecuting = isExecuting;

            // On a reset the transition is null, so the label and status id are published as null.
            _onIsExecutingChanged.OnNext(new StateTransitionData(isExecuting, transition?.ToItemStatusScreenLabel, transition?.ToItemStatusId));
        }

        private async Task OnJobFailed(JobInfo job)
        {
            // The stream is already filtered to Failed, so this only checks the item.
            if (job.ItemId == Item.Id)
            {
                await UpdateStateTransitions();
                NotifyIsExecutingChanged(false);
            }
        }
    }
}
