/*
 * Base class for one step in an item-details step flow. It holds bindable state (title,
 * completion, current, first/last, back and next caption) that raises change notifications through
 * SetProperty, plus the item, list, nested view model and action buttons the step shows. Derived
 * steps override CanRefresh, RefreshItemInfo and OnItemRemoved; by default these return false,
 * store the item, and do nothing. Action buttons are chosen by ExtractVisibleActionButtons and run
 * through ExcecuteItemScriptCommand. Destroy disposes the CompositeDisposable that IsDisposed
 * reports on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;


namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps
{
    public abstract class StepItemViewModel : NavigationViewModel
    {
        protected readonly IJobManager JobManager;

        public StepItemViewModel(IItemService itemService, IAnalytics analytics, IJobManager jobManager, 
            INavigationService navigationService, IDialogService dialogService, ErrorCatcher errorCatcher,
            IEventAggregator eventAggregator = null, IFeatureChecker featureChecker = null, 
            INetworkStateService networkStateService = null, IListService listService = null) 
            : base(navigationService, analytics, errorCatcher, dialogService, eventAggregator, featureChecker, itemService, listService, networkStateService)
        {
            JobManager = jobManager;
            // Binds the command to ExecuteItemScriptWithParameters, which runs against the current
            // Item.
            ExcecuteItemScriptCommand = new ErrorCommandAsync<ActionButtonWithParameters>(ExecuteItemScriptWithParameters);
        }
        
        private bool _isBusy;
        private string _title;
        private bool _isComplete;
        private bool _isCurrent;
        private bool _canBack;
        private string _nextButtonCaption;
        private bool _isFirst;
        private bool _isLast;
        private Type _viewType;
        private object _parameter;
        private string _itemCount;
        private bool _showStepButtons;
        private ObservableCollection<ActionButton> _actionButtons;
        
        /// <summary>
        /// Built from Title. For example, Title "Notes" gives "AutomationId_Steps_Notes", and a
        /// null Title gives only the prefix.
        /// </summary>
        public string AutomationId => "AutomationId_Steps_" + Title;
        public Item Item { get; set; } 
        public ListDTO List { get; set; }  
        
        /// <summary>
        /// Becomes true once Destroy has disposed the composite.
        /// </summary>
        public bool IsDisposed => _compositeDisposable.IsDisposed;
        public ICommand ExcecuteItemScriptCommand { get; set; }

        public virtual string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public bool IsComplete
        {
            get { return _isComplete; }
            set { SetProperty(ref _isComplete, value); }
        }

        public bool IsCurrent
        {
            get { return _isCurrent; }
            set { SetProperty(ref _isCurrent, value); }
        }

        public virtual bool CanBack
        {
            get { return _canBack; }
            set { SetProperty(ref _canBack, value); }
        }

        public virtual string NextButtonCaption
        {
            get { return _nextButtonCaption; }
            set { SetProperty(ref _nextButtonCaption, value); }
        }

        public bool IsFirst
        {
            get { return _isFirst; }
            set { SetProperty(ref _isFirst, value); }
        }

        public bool IsLast
        {
            get { return _isLast; }
            // Setting true also forces CanBack to false. Setting false leaves CanBack unchanged.
            set
            {
                SetProperty(ref _isLast, value);
                if (value)
                {
                    CanBack = false;
                }
            }
        }

        public virtual Type ViewType
        {
            get { return _viewType; }
            set { SetProperty(ref _viewType, value); }
        }

        public object Parameter
        {
            get { return _parameter; }
            set { SetProperty(ref _parameter, value); }
        }

        public string ItemCount
        {
            get { return _itemCount; }
            set { SetProperty(ref _itemCount, value); }
        }

        public bool ShowStepButtons
        {
            get => _showStepButtons;
            set { SetProperty(ref _showStepButtons, value); }
        }

        public Action Refresh { get; set; }
        public ObservableCollection<ActionButton> ActionButtons
        {
            get => _actionButtons;
            // The value must not be null because Count is read. Step buttons show only when there
            // is more than one action: 1 button gives false, 2 give true.
            set
            {
                SetProperty(ref _actionButtons, value);
                ShowStepButtons = value.Count > 1;
            }
        }

        public BaseViewModel ViewModel { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private readonly CompositeDisposable _compositeDisposable = new CompositeDisposable();

        /// <summary>
        /// Delegates to the nested ViewModel when it implements IRefreshable. If ViewModel is null
        /// or not refreshable, this returns an already completed task.
        /// </summary>
        public Task RefreshStep(bool fetchFromServer)
        {
            var refreshableViewModel = ViewModel as IRefreshable;
            return refreshableViewModel?.Refresh(fetchFromServer) ?? Task.CompletedTask;
        }

        public virtual bool CanRefresh(object data, bool forceReload = false)
        {
            return false;
        }

        public virtual void RefreshItemInfo(Item item)
        {
            Item = item;
        }

        public virtual Task OnItemRemoved()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Base teardown runs first, then the subscriptions held in the composite are released.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            _compositeDisposable.Dispose();
        }

        /// <summary>
        /// Flattens the buttons of each visible field, drops hidden buttons and removes duplicates.
        /// For example, tab ids {5} with field 5 holding visible A and hidden B, and field 7
        /// holding C, yields only A.
        /// </summary>
        protected static IEnumerable<ActionButton> ExtractVisibleActionButtons(Item item, TabModel tab)
        {
            return ExtractVisibleActionButtonFields(item, tab).SelectMany(f => f.ActionButtons.Where(ab => !ab.IsButtonHidden)).Distinct();
        }

        private static IEnumerable<ActionButtonField> ExtractVisibleActionButtonFields(Item item, TabModel tab)
        {
            // A field is kept only if it is not hidden and its FieldId appears in the tab's
            // ActionButtonFieldIds. A null id list compares false against true, so it keeps no
            // fields.
            return item.ActionButtonFields.Where(ab =>
                !ab.IsFieldHidden && tab.ActionButtonFieldIds?.Any(f => f.Equals(ab.FieldId)) == true).Select(ActionButtonField.FromDTO);
        }

        private async Task ExecuteItemScriptWithParameters(ActionButtonWithParameters actionButtonWithParameters)
        {
            // A false result from the item service is reported with the
            // ScriptIsAlreadyBeingExecuted message and an empty title.
            if (!await ItemService.TryExecuteActionButton(Item, actionButtonWithParameters))
            {
                DialogService.ShowErrorAsync(LocalizationResources.AppResources.ScriptIsAlreadyBeingExecuted, "");
            }
        }

        /// <summary>
        /// Empty override, so this class subscribes nothing when the base would register its
        /// navigate-to event.
        /// </summary>
        protected override void SubscribeToNavigateToEvent()
        {
            
        }
    }
}
