/*
 * Builds and maintains the list of field view models shown in one custom tab of an item-details
 * step. InitializeAsync takes the tab from a TabNavigationRequest and calls UpdateFields.
 * UpdateFields reloads the list, finds the tab again, turns the item's properties into field
 * objects through ItemFieldFactory, filters them to the tab and publishes them to Fields on the
 * main thread. While the page is visible, OnAppearing subscribes to job-manager notifications
 * whose handlers replace CurrentItem and rebuild the fields or reload inline children, and
 * OnDisappearing drops those subscriptions. Refresh and RefreshCommand rebuild on demand, and
 * WaitForItemsToShow completes after the first throttled ItemAppearingCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationResources;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Controls.Mvvm.Collections;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Common;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Models.Synchronization;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Synchronization.Jobs.Notifications;
using VelbeRa.Fennofen.Core.Synchronization.JobManager;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.Services.FieldFactory;
using VelbeRa.Fennofen.Forms.Services.PropertyChangedListener;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Tabs.Custom
{
    public class CustomTabPanelViewModel : BaseViewModel, IStepAccessor, IInitializeModel, IRefreshable
    {
        private readonly IListService _listService;
        private readonly IItemService _itemService;
        private readonly IPropertyChangedListener _propertyChangedListener;
        private readonly IAnalytics _analytics;
        private readonly IJobManager _jobManager;
        private readonly IDialogService _dialogService;
        private readonly IFennofenScheduler _fennofenScheduler;
        private readonly IEventAggregator _eventAggregator;
        private readonly ErrorCatcher _errorCatcher;
        private readonly INavigationService _navigationService;
        
        private CompositeDisposable _disposables = new CompositeDisposable();
        private IDisposable _collectionChangedDisposable;
        private TabModel _tab;
        private ListDTO _list;
        /// <summary>
        /// The subset of _allfields shown in this tab, kept so UnsubscribeFields can stop its
        /// attachment and rich-text fields before a rebuild replaces them.
        /// </summary>
        private List<IProperty> localFields;
        /// <summary>
        /// Every valid, known field built for the item, including fields outside this tab; all of
        /// them are subscribed to the property-changed listener, and the map field takes its
        /// location fields from here.
        /// </summary>
        private List<IProperty> _allfields = new List<IProperty>();

        /// <summary>
        /// Completed once by the first throttled appearing event and never reset, so any later
        /// WaitForItemsToShow returns an already finished task.
        /// </summary>
        private readonly TaskCompletionSource<bool> _initializeCompletionSource =
            new TaskCompletionSource<bool>();
        private readonly Subject<object> _onAppearingObservable = new Subject<object>();

        /// <summary>
        /// Holds the subscriptions made in OnAppearing; once OnDisappearing disposes it, the
        /// OnAppearingDisposables getter creates a fresh one on the next access.
        /// </summary>
        private CompositeDisposable _onAppearingDisposalbles = new CompositeDisposable();

        public readonly IFeatureChecker FeatureChecker;

        /// <summary>
        ///     The current <see cref="Item" /> instance.
        /// </summary>
        private Item _currentItem;

        /// <summary>
        /// Controls whether a refresh operation is currently in progress.
        /// </summary>
        private bool IsRefreshInProgress { get; set; }

        /// <summary>
        /// Lazy initialized OnAppearing disposables
        /// </summary>
        private CompositeDisposable OnAppearingDisposables => _onAppearingDisposalbles != null && !_onAppearingDisposalbles.IsDisposed
            ? _onAppearingDisposalbles
            : _onAppearingDisposalbles = new CompositeDisposable();

        /// <summary>
        /// The passed item seeds CurrentItem; Fields stays empty until InitializeAsync has built
        /// the tab's fields.
        /// </summary>
        public CustomTabPanelViewModel(IListService listService, INavigationService navigationService,
            IItemService itemService, IPropertyChangedListener propertyChangedListener, IAnalytics analytics,
            IEventAggregator eventAggregator, IJobManager jobManager, IDialogService dialogService, IFeatureChecker featureChecker, IFennofenScheduler fennofenScheduler, ErrorCatcher errorCatcher, Item item)
        {
            _listService = listService;
            _itemService = itemService;
            _propertyChangedListener = propertyChangedListener;
            _analytics = analytics;
            _jobManager = jobManager;
            _dialogService = dialogService;
            FeatureChecker = featureChecker;
            _fennofenScheduler = fennofenScheduler;
            _eventAggregator = eventAggregator;
            _errorCatcher = errorCatcher;
            _navigationService = navigationService;
            CurrentItem = item;

            RefreshCommand = new ErrorCommandAsync(RefreshInternal);

            // Each appearing event is pushed into the subject, and only the throttled stream
            // reaches the completion source.
            ItemAppearingCommand = new ErrorCommand(p => _onAppearingObservable?.OnNext(p));
            
            // Initialize Observable Collection
            Fields = new ObservableRangeCollection<IProperty>();

            // Subscribe to the handling of the property appearance to show the items for this tab
            _onAppearingObservable
                .Throttle(TimeSpan.FromSeconds(1))
                .SafeSubscribe(p =>
                {
                    // SetResult throws InvalidOperationException on an already completed task, so
                    // only the first throttled event completes it and later ones do nothing.
                    // Throttle waits for a one-second quiet period: events at 0.0, 0.3 and 0.6 s
                    // produce a single emission at about 1.6 s.
                    if (!_initializeCompletionSource.Task.IsCompleted)
                    {
                        _initializeCompletionSource.SetResult(true);
                    }
                }, errorCatcher);
        }

        /// <summary>
        /// Command that refreshes this tab
        /// </summary>
        public ICommand RefreshCommand { get; }
        public ICommand ItemAppearingCommand { get; }

        /// <summary>
        /// Whether this tab has been initialized
        /// </summary>
        public bool IsInitalized { get; private set; }

        /// <summary>
        /// Replaced by the sync handlers and by Refresh; UpdateFields always builds from the value
        /// held here at the time it runs.
        /// </summary>
        public Item CurrentItem
        {
            get => _currentItem;
            set => SetProperty(ref _currentItem, value);
        }

        /// <summary>
        /// Shows the loading spinner that can block controls
        /// </summary>
        private bool _shouldShowSpinner = false;
        public bool ShouldShowSpinner
        {
            get => _shouldShowSpinner;
            // The value is set through the UI thread, so background continuations such as
            // RefreshInternal's finally block can clear it.
            set => SetPropertyOnUiThread(ref _shouldShowSpinner, value);
        }

        /// <summary>
        /// Observable that represents the fields in this tab.
        /// </summary>
        private ObservableCollection<IProperty> _fields;
        /// <summary>
        /// RefreshFields replaces this collection with a new instance rather than editing it, and
        /// bindings pick up the new instance through the property change.
        /// </summary>
        public ObservableCollection<IProperty> Fields
        {
            get => _fields;
            set => SetProperty(ref _fields, value);
        }

        /// <summary>
        /// Set to RecycleElement only when the item is read-only at initialization; otherwise it
        /// keeps its default value.
        /// </summary>
        public ListViewCachingStrategy CachingStrategy { get; set; }

        /// <summary>
        /// Reference to the step containing this view model.
        /// </summary>
        private StepItemViewModel _step;
        public StepItemViewModel Step
        {
            get => _step;
            set => SetProperty(ref _step, value);
        }
        
        /// <summary>
        /// Whether the current item is read only.
        /// </summary>
        private bool _isItemReadOnly;
        public bool IsItemReadOnly
        {
            get => _isItemReadOnly;
            set => SetProperty(ref _isItemReadOnly, value);
        }
		
        /// <summary>
        /// The parameter must be a TabNavigationRequest, or the cast throws InvalidCastException.
        /// IsInitalized turns true only after UpdateFields returns, so any Refresh call made
        /// earlier returns at once. It still turns true if UpdateFields returned early because the
        /// tab was gone.
        /// </summary>
        public async Task InitializeAsync(object parameter)
        {
            TabNavigationRequest request = (TabNavigationRequest) parameter;
            _tab = request.TabModel;
            if (CurrentItem.IsReadOnly)
            {
                CachingStrategy = ListViewCachingStrategy.RecycleElement;
            }
            await UpdateFields();

            IsInitalized = true;
        }

        /// <summary>
        /// The two SafeSubscribeAsync subscriptions are awaited in order, and all four
        /// subscriptions go into OnAppearingDisposables. Every handler is observed on the
        /// dispatcher. Each call adds a new set of subscriptions, and only OnDisappearing removes
        /// them.
        /// </summary>
        public override async void OnAppearing()
        {
            (await _jobManager.JobCompletedNotifications
                    .OfType<CreateItemJobNotification>()
                    .SubscribeOn(_fennofenScheduler.TaskPool)
                    .ObserveOn(_fennofenScheduler.Dispatcher)
                    .SafeSubscribeAsync(OnNewItemSyncCompleted, _errorCatcher))
                .DisposeWith(OnAppearingDisposables);
            
            // A failed property update carries the item as it was before the change, and
            // OnPropertyUpdateFailed uses it to roll the tab back.
            _jobManager.JobCompletedNotifications
                .OfType<UpdatePropertyFailedJobNotification>()
                .SubscribeOn(_fennofenScheduler.TaskPool)
                .ObserveOn(_fennofenScheduler.Dispatcher)
                .Subscribe(OnPropertyUpdateFailed)
                .DisposeWith(OnAppearingDisposables);
            
            // Like the other three, this subscription observes on the dispatcher, so
            // OnItemStatusChanged runs on the same thread as the other handlers.
            _jobManager.JobCompletedNotifications
                .OfType<ItemStatusJobNotification>()
                .SubscribeOn(_fennofenScheduler.TaskPool)
                .ObserveOn(_fennofenScheduler.Dispatcher)
                .Subscribe(OnItemStatusChanged)
                .DisposeWith(OnAppearingDisposables);

            (await _jobManager.JobStatusChanged
                .Where(x => x.Status == JobStatus.JobFinished || x.Status == JobStatus.JobFailed)
                .SubscribeOn(_fennofenScheduler.TaskPool)
                .ObserveOn(_fennofenScheduler.Dispatcher)
                .SafeSubscribeAsync(OnJobCompleted, _errorCatcher))
                .DisposeWith(OnAppearingDisposables);
        }

        public override void OnDisappearing()
        {
            // Disposing a CompositeDisposable leaves it disposed, and Rx disposes anything later
            // added to such an instance immediately. The getter's swap to a fresh instance keeps
            // the next OnAppearing's subscriptions alive.
            OnAppearingDisposables?.Dispose();
        }

        /// <summary>
        /// Fields may be replaced on the main thread while a Load is awaited, so the loop works on
        /// a snapshot; loads run one after another, and a null Fields yields nothing.
        /// </summary>
        public async Task UpdateInlineChildFields()
        {
            var properties = Fields?.OfType<InlineChildProperty>() ?? Enumerable.Empty<InlineChildProperty>();
            List<InlineChildProperty> propertiesCopy = properties.ToList();
            foreach (InlineChildProperty p in propertiesCopy)
            {
                await p.Load();
            }
        }

        /// <summary>
        /// Only jobs that finished or failed reach this method. The listed job types return early;
        /// any other such job ends by reloading the inline child fields of the current Fields.
        /// </summary>
        private async Task OnJobCompleted(JobInfo jobInfo)
        {
            // All jobs we should ignore
            if (jobInfo.JobType == JobType.SyncDeclineList
                || jobInfo.JobType == JobType.SyncItemRelation
                || jobInfo.JobType == JobType.SyncItemCountList
                || jobInfo.JobType == JobType.RefreshTabsList
                || jobInfo.JobType == JobType.DownloadListV1
                || jobInfo.JobType == JobType.ImportItemProps)
            {
                return;
            }

            switch (jobInfo.JobType)
            {
                case JobType.SyncItemRelation:
                {
                    // refresh cascade items
                    var itemRelationProperties = Fields?.OfType<ItemRelationProperty>().ToList();
                    if (itemRelationProperties == null) return;
                    foreach (ItemRelationProperty item in itemRelationProperties)
                    {
                        if (item.ItemId.HasValue)
                        {
                            item.Value = (await _itemService.UpdateItemProperty(item.ItemId.Value, item.PropertyId))
                                .Value.ToString();
                        }
                    }

                    break;
                }
            }

            await UpdateInlineChildFields();
        }

        /// <summary>
        /// The rollback applies only when the notification's original item has the same Id as the
        /// shown item; then the original replaces CurrentItem and the fields are rebuilt from it.
        /// </summary>
        private void OnPropertyUpdateFailed(UpdatePropertyFailedJobNotification jobNotification)
        {
            if (jobNotification == null || CurrentItem == null) return;
            var originalItemId = jobNotification.OriginalItem?.Id;
            var currentItemId = CurrentItem.Id;

            if (originalItemId == currentItemId)
            {
                CurrentItem = jobNotification.OriginalItem;
                UpdateFields();
            }
        }

        /// <summary>
        /// When the create job completes for the shown item (matched by Id), the synced instance
        /// replaces CurrentItem so the fields are rebuilt from the server-confirmed data.
        /// </summary>
        private async Task OnNewItemSyncCompleted(CreateItemJobNotification jobNotification)
        {
            if (jobNotification == null || CurrentItem == null) return;
            var newItemId = jobNotification.Item?.Id;
            var currentItemId = CurrentItem.Id;
            if (newItemId == currentItemId)
            {
                CurrentItem = jobNotification.Item;
                await UpdateFields();
            }
        }

        private void OnItemStatusChanged(ItemStatusJobNotification jobNotification)
        {
            // The Ids are compared with null propagation; a match reloads the item through GetById
            // rather than the server, and Refresh itself skips the call if the tab is not
            // initialized or a refresh is running.
            if (jobNotification?.Item?.Id != CurrentItem?.Id) return;
            Refresh(false);
        }

        /// <summary>
        /// Requires _tab to be set by InitializeAsync. The previous fields are unsubscribed first
        /// so the listener and the attachment and rich-text handlers do not stay attached to fields
        /// that are about to be replaced.
        /// </summary>
        private async Task UpdateFields()
        {
            UnsubscribeFields();

            _list = await _listService.GetListByServerListId(_tab.ListId);

            // The tab is looked up again in the freshly loaded list so that changes to its field
            // ids or type are picked up. If it no longer exists, the method returns with the old
            // Fields still shown but already unsubscribed.
            _tab = _list.Tabs.FirstOrDefault(w => w.TabId == _tab.TabId);

            if (_tab == null) return;

            // Check if the item is read only.
            IsItemReadOnly = CurrentItem.IsReadOnly ||
                             await _itemService.IsItemReadOnly(CurrentItem.Id);

            // Mark all properties are read only when the tab contains read only items
            if (IsItemReadOnly)
            {
                // The item's properties are marked read-only before the factory builds field
                // objects from them, so every field is created read-only.
                CurrentItem.Properties.ForEach(p => { p.IsReadOnly = true; });
            }

            localFields = new List<IProperty>();

            // Properties pass IsValidProperty, are mapped by the factory and lose any
            // UnknownProperty result, so unsupported field types never reach the tab.
            _allfields = CurrentItem.Properties
                .Where(p => IsValidProperty(p))
                .Select(p => ItemFieldFactory.GetItemField(p, _navigationService, _eventAggregator, currentItem: CurrentItem))
                .Where(p => !(p is UnknownProperty))
                .ToList();

            // Map tabs ignore FieldIds and show only map fields; every other tab type is filtered
            // by the tab's field id list.
            if (_tab.TabType == TabType.Map)
            {
                localFields = _allfields.Where(p => p.DtoType == ItemFieldTypeDTO.Map).ToList();
            }
            else
            {
                try
                {
                    localFields = _allfields.Where(x => IsIncludedInTab(x)).ToList();
                }
                catch (Exception e)
                {
                    // After a filtering failure, localFields stays the empty list created above,
                    // so the tab shows no fields instead of failing.
                    _analytics.Exception(e);
                }

                // set the locations property on the map
                if (localFields.FirstOrDefault(x => x is MapProperty) is MapProperty mapProperty)
                {
                    // The map receives every location field of the item, including fields that
                    // this tab does not show.
                    mapProperty.LocationProperties = _allfields
                        .Where(p => p.DtoType == ItemFieldTypeDTO.Location).OfType<LocationProperty>().ToList();
                }
            }
            _propertyChangedListener.Subscribe(_allfields);
            
            // Load the item field inlines so that a consistant layout will be present
            var properties = localFields.OfType<InlineChildProperty>().ToList();
            foreach (var property in properties)
            {
                await property.Load();
            }            
            // Publishing is posted to the main thread, so Fields may not hold the new list yet
            // when UpdateFields returns.
            RefreshFields(localFields);

            // start attachment providors
            var attachments = localFields.Where(f => f.IsAttachment);
            foreach (var attachment in attachments)
            {
                (attachment as AttachmentsProperty)?.OnAppearing();
            }

            var rtfFields = localFields.Where(f => f.DtoType == ItemFieldTypeDTO.Html);
            foreach (var rtfField in rtfFields)
            {
                (rtfField as RtfProperty)?.OnAppearing();
            }
        }

        /// <summary>
        /// Both branches post a new collection to the main thread. The else branch first clears the
        /// old instance so views still bound to it see it empty. The constructor's
        /// ObservableRangeCollection is replaced by a plain ObservableCollection on the first call.
        /// </summary>
        private void RefreshFields(IList<IProperty> fields)
        {
            if (Fields is null) return;
            
            if (Fields.Count == 0)
            {
                Device.BeginInvokeOnMainThread(() => Fields = new ObservableCollection<IProperty>(fields));
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Fields.Clear();
                    Fields = new ObservableCollection<IProperty>(fields);
                });
            }
        }

        /// <summary>
        /// Determines whether the item field type can be shown based on wether attachments are available
        /// </summary>
        /// <param name="property"></param>
        /// <returns>Whether or not the given item can be shown</returns>
        private bool IsValidProperty(ItemProperty property)
        {
            // Attachment and photo fields are dropped whenever the list reports attachments
            // unavailable, whatever their other flags.
            if (property.ItemFieldType == ItemFieldTypeDTO.Attachment || property.ItemFieldType == ItemFieldTypeDTO.Photo)
            {
                if (!_list.AreAttachmentsAvailable)
                {
                    return false;
                }
            }

            // Ids are compared case-insensitively. Hidden properties and the three listed ids are
            // always excluded, and "sf2" only when read-only: a read-only "SF2" gives false, while
            // an editable, visible "sf2" gives true.
            return !property.IsHidden &&
                   !property.PropertyId.EqualsIgnoreCase("sf7") &&
                   !property.PropertyId.EqualsIgnoreCase("sf1") &&
                   !property.PropertyId.EqualsIgnoreCase("sf60") &&
                   (!property.IsReadOnly || !property.PropertyId.EqualsIgnoreCase("sf2"));
        }

        private bool IsIncludedInTab(IProperty property)
        {
            // True only when a tab field id matches the property id and is not one of
            // Constants.InfoProperties; a null FieldIds gives null, which "== true" turns into
            // false.
            return _tab.FieldIds?.Any(f => f.EqualsIgnoreCase(property.PropertyId) &&
                                          !Constants.InfoProperties.Any(ip => ip.EqualsIgnoreCase(f))) == true;
        }

        /// <summary>
        /// Refreshes the tab with new data and also does a refresh of the item from the server if possible
        /// </summary>
        private async Task RefreshInternal()
        {
            try
            {
                // A locked item gets an alert and no refresh. Refresh logs and swallows its own
                // errors, so this catch mostly sees failures of the lock check, the dialog or
                // Notify, which are logged and rethrown to the command.
                if (await _itemService.IsItemLocked(CurrentItem.Id))
                {
                    await _dialogService.ShowAlertAsync(AppResources.ItemStillSyncing, "");
                    return;
                }

                await Refresh(true);
                _propertyChangedListener.Notify(CurrentItem);
            }
            catch (Exception e)
            {
                _analytics.Exception(e);
                throw;
            }
            finally
            {
                ShouldShowSpinner = false;
            }
        }

        /// <summary>
        /// Refreshes the item in the tab and shows it
        /// </summary>
        /// <param name="fetchFromServer">Should the list also be refreshed from the server</param>
        public async Task Refresh(bool fetchFromServer, Item newItem = null)
        {
            // The time metric is disposed when the using block ends, so early returns are measured
            // as well.
            using (_analytics.GetTimeMetric())
            {
                // Can't refresh a tab that hasn't initialised, have been asked to show up in the UI,
                // or is already in the middle of refreshing.
                if (!IsInitalized || IsRefreshInProgress) return;
                try
                {
                    // The flag is set inside the try so the finally always clears it; a call
                    // arriving during an await sees it set and returns without queuing.
                    IsRefreshInProgress = true;

                    // A supplied newItem takes precedence: Refresh(true, item) uses item directly
                    // and makes no server calls.
                    if (newItem != null)
                        CurrentItem = newItem;
                    else if (fetchFromServer)
                    {
                        // The list structure is refreshed first so that UpdateFields, which
                        // reloads the list by ListId, sees the server's current tabs.
                        await _listService.RefreshListStructure(CurrentItem.ListId);
                        CurrentItem = await _itemService.GetUpdatedItem(CurrentItem);
                    }
                    else
                        CurrentItem = await _itemService.GetById(CurrentItem.Id, true, true);

                    await UpdateFields();
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed here, so callers never see a failed refresh
                    // as an exception.
                    _analytics.Exception(e);
                }
                finally
                {
                    IsRefreshInProgress = false;
                }
            }
        }

        /// <summary>
        /// Waits for the tab to be shown
        /// </summary>
        public Task WaitForItemsToShow()
        {
            // Returns the same task on every call; in this class it is only ever completed
            // successfully, by the first throttled appearing event.
            return _initializeCompletionSource.Task;
        }

        /// <summary>
        /// Disposes the currently cached items
        /// </summary>
        private void DisposeFields()
        {
            // Each field currently in Fields is disposed; fields from earlier rebuilds that were
            // already replaced are not reached here.
            if (Fields != null)
                foreach (var field in Fields)
                    field.Dispose();
        }

        /// <summary>
        /// Called by UpdateFields before each rebuild and by Destroy. The listener is unsubscribed
        /// from the published Fields, while the attachment and rich-text fields are stopped from
        /// localFields.
        /// </summary>
        public void UnsubscribeFields()
        {
            if (Fields != null)
            {
                _propertyChangedListener.Unsubscribe(Fields);
            }
            
            if (localFields != null)
            {
                foreach (var attachment in localFields.Where(f => f.IsAttachment))
                {
                    (attachment as AttachmentsProperty)?.OnDisappearing();
                }

                foreach (var rtfField in localFields.Where(f => f.DtoType == ItemFieldTypeDTO.Html))
                {
                    (rtfField as RtfProperty)?.OnDisapearing();
                }
            }
        }

        public override void Destroy()
        {
            // The fields are disposed before they are unsubscribed, and the base Destroy runs
            // last, after the field and subscription cleanup.
            DisposeFields();
            UnsubscribeFields();
            _disposables.Dispose();
            _collectionChangedDisposable?.Dispose();
            _collectionChangedDisposable = null;
            base.Destroy();
        }
    }
}
