/*
 * Runs step-by-step navigation through an item's detail steps, where each step carries its own
 * view type and view model. NextStepCommand never changes the current step itself; it marks the
 * current step complete and publishes the next one on ChangeStepClicked. SetCurrentStep does the
 * actual switch: it notifies the old and new steps, resolves and initializes the step's view,
 * refreshes its view model, and then rewrites the completion and current flags on every entry in
 * ItemsSource. Init is separate and only builds the state transitions view model for the item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationResources;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Overview;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Overview.StateTransitions;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.StepWiseControl
{
    /// <summary>
    /// ViewModel for the <see cref="StepWiseControlView"/>
    /// </summary>
    public class StepWiseControlViewModel : FennofenViewModel
    {
        #region Private fields

        /// <summary>
        /// <see cref="IItemService"/>
        /// </summary>
        private readonly IItemService _itemService;

        
        /// <summary>
        /// <see cref="IUpdateService"/>
        /// </summary>
        private readonly IUpdateService _updateService;

        
        /// <summary>
        /// <see cref="IJobManager"/>
        /// </summary>
        private readonly IJobManager _jobManager;

        
        /// <summary>
        /// <see cref="IFennofenScheduler"/>
        /// </summary>
        private readonly IFennofenScheduler _scheduler;

        
        /// <summary>
        /// <see cref="StateTransitionsViewModel"/>
        /// </summary>
        private StateTransitionsViewModel _stateTransitionsViewModel;

        
        /// <summary>
        /// <see cref="ItemsSource"/>
        /// </summary>
        private IList<StepItemViewModel> _itemsSource;

        
        /// <summary>
        /// <see cref="CurrentStep"/>
        /// </summary>
        private StepItemViewModel _currentStep;

        
        /// <summary>
        /// <see cref="Title"/>
        /// </summary>
        private string _title;

        
        /// <summary>
        /// <see cref="SelectedView"/>
        /// </summary>
        private ContentView _selectedView;

        
        /// <summary>
        /// <see cref="ShowStepHeader"/>
        /// </summary>
        private bool _showStepHeader = false;

        #endregion

        #region Public properties

        /// <summary>
        /// NextStep publishes the wanted step here instead of assigning CurrentStep, so a
        /// subscriber decides whether and when SetCurrentStep runs.
        /// </summary>
        public Subject<StepItemViewModel> ChangeStepClicked { get; set; }

        /// <summary>
        /// <see cref="StateTransitionsViewModel"/>
        /// </summary>
        public StateTransitionsViewModel StateTransitionsViewModel
        {
            get => _stateTransitionsViewModel;
            set => SetProperty(ref _stateTransitionsViewModel, value);
        }

        
        /// <summary>
        /// <see cref="ItemsSource"/> 
        /// </summary>
        public IList<StepItemViewModel> ItemsSource
        {
            get => _itemsSource;
            set => SetProperty(ref _itemsSource, value);
        }

        
        /// <summary>
        /// <see cref="CurrentStep"/>
        /// </summary>
        public StepItemViewModel CurrentStep
        {
            get => _currentStep;
            // The value must not be null because its Title is read; the step header is hidden only
            // when that title equals the localized Overview text.
            private set
            {
                SetProperty(ref _currentStep, value);
                Title = value.Title;
                ShowStepHeader = Title != AppResources.Overview;
            }
        }

        
        /// <summary>
        /// <see cref="Title"/> 
        /// </summary>
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        
        /// <summary>
        /// <see cref="SelectedView"/>
        /// </summary>
        public ContentView SelectedView
        {
            get => _selectedView;
            set => SetProperty(ref _selectedView, value);
        }

        
        /// <summary>
        /// <see cref="ShowStepHeader"/>
        /// </summary>
        public bool ShowStepHeader
        {
            get => _showStepHeader;
            set => SetProperty(ref _showStepHeader, value);
        }

        #endregion

        #region Commands

        public ICommand NextStepCommand { get; set; }

        #endregion

        #region Constructor

        public StepWiseControlViewModel(IItemService itemService, IUpdateService updateService, IJobManager jobManager,
            IListService listService, IFennofenScheduler scheduler, IFeatureChecker featureChecker,
            IAnalytics analytics,
            INavigationService navigationService, INetworkStateService networkStateService, ErrorCatcher errorCatcher,
            IEventAggregator eventAggregator, IDialogService dialogService)
            : base(navigationService, analytics, errorCatcher, featureChecker, networkStateService, dialogService,
                eventAggregator, listService)
        {
            _itemService = itemService;
            _updateService = updateService;
            _jobManager = jobManager;
            _scheduler = scheduler;

            NextStepCommand = new ErrorCommand(NextStep);

            ChangeStepClicked = new Subject<StepItemViewModel>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Each call replaces any earlier StateTransitionsViewModel with a new one and awaits its
        /// initialization for the given item.
        /// </summary>
        public async Task Init(Item currentItem)
        {
            StateTransitionsViewModel = new StateTransitionsViewModel(_itemService, NetworkStateService, _jobManager, _scheduler, FeatureChecker, NavigationService, DialogService, Analytics,
                _updateService, ErrorCatcher, ListService);

            await StateTransitionsViewModel.InitializeAsync(currentItem);
        }

        #endregion

        #region Private methods

        private void NextStep(object obj)
        {
            // With no current step, the first entry is published; a null or empty ItemsSource
            // publishes nothing.
            if (CurrentStep == null)
            {
                var s = ItemsSource?.FirstOrDefault();
                if (s != null)
                    ChangeStepClicked.OnNext(s);
            }
            else
            {
                // The step is marked complete before the next one is looked up. With three steps
                // and the current one at index 1, Skip(2) yields the third step; on the last step
                // FirstOrDefault gives null and null is published. If the current step is not in
                // ItemsSource, index is -1 and nothing is published, but the flag stays set.
                CurrentStep.IsComplete = true;
                var index = ItemsSource?.IndexOf(CurrentStep) ?? -1;
                if (index >= 0)
                {
                    var nextStep = ItemsSource?.Skip(index + 1)?.FirstOrDefault();
                    ChangeStepClicked.OnNext(nextStep);
                }
            }
        }

        /// <summary>
        /// The previous step gets OnDisappearing before it is replaced; currentStep must be
        /// non-null because the setter reads its Title and OnAppearing is called on it.
        /// isInitializing is passed through so SelectedItemChanged can skip one refresh during
        /// first load.
        /// </summary>
        public async Task SetCurrentStep(StepItemViewModel currentStep, bool isInitializing = false)
        {
            if (CurrentStep != null)
            {
                CurrentStep.OnDisappearing();
            }

            CurrentStep = currentStep;

            CurrentStep.OnAppearing();

            await SelectedItemChanged(CurrentStep, isInitializing);

            UpdateStepPanel(CurrentStep);
        }
        
        /// <summary>
        /// The view is created through the container from the step's ViewType; if that is not a
        /// ContentView the method returns and SelectedView keeps the previous view.
        /// </summary>
        private async Task SelectedItemChanged(StepItemViewModel newValue, bool isInitializing)
        {
            if (newValue is null)
                return;
            if (!(AppContainer.Container.Resolve(newValue.ViewType) is ContentView view))
                return;

            // The binding context and step reference are set before InitializeAsync, and
            // SelectedView is assigned only after initialization finishes, so the view is shown
            // with an initialized model.
            view.BindingContext = newValue.ViewModel;

            if (view.BindingContext is IStepAccessor stepAccessor)
                stepAccessor.Step = CurrentStep;

            if (newValue.ViewModel is IInitializeModel viewModel)
                await viewModel.InitializeAsync(newValue.Parameter);

            SelectedView = view;

            if (newValue.ViewModel is IRefreshable refreshableModel)
            {
                // During initialization a GeneralTabPanelViewModel is shown without being
                // refreshed.
                if (isInitializing && newValue.ViewModel is GeneralTabPanelViewModel)
                    return;

                var forceToLoad = false;
                
                // A child list always refreshes with forced loading, and its list page URL is set
                // before Refresh runs.
                if (newValue.ViewModel is ChildListViewModel model)
                {
                    forceToLoad = true;
                    
                    model.SetListPageUrl();
                }
                
                await refreshableModel.Refresh(forceToLoad);
            }
        }

        private void UpdateStepPanel(StepItemViewModel step)
        {
            // Flags are derived from position alone, overwriting whatever NextStep set. With four
            // steps and the step at index 2, steps 0 and 1 become complete, step 2 current, step 3
            // neither; a step not in the list gives index -1, so no entry is complete or current.
            var index = ItemsSource.IndexOf(step);
            for (int i = 0; i < ItemsSource.Count; i++)
            {
                ItemsSource[i].IsComplete = i < index;
                ItemsSource[i].IsCurrent = i == index;
            }
        }

        #endregion
    }
}
