/*
 * Base for popups that search over a paged item list. A derived class supplies the stream through
 * GetCurrentStream and the paging through LoadMore. Search asks the stream for a page and pushes
 * each page into OnNewItemsReceivedSubject, whose one subscription, observed on the dispatcher,
 * rebuilds Items. Each rebuild drops the loading placeholders, appends the new rows, and adds
 * fresh placeholders only when the page was full, which is also what sets CanLoadMore.
 * Subscriptions of a running search live in LoadDisposable, which ClearSearch clears and Destroy
 * disposes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Prism.Events;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ApplicationSettingsService;
using VelbeRa.Fennofen.Core.Services.ControlsService;
using VelbeRa.Fennofen.Core.Services.ItemService.InfiniteLoading;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    /// <summary>
    /// A popup with a search field over a paged item list: a search starts a stream, the list shows
    /// loading placeholders at its end and asks for the next page when one comes into view.
    /// </summary>
    public abstract class BaseItemListPopupViewModel : BasePopupViewModel
    {
        private readonly IControlsService _controlsService;
        private ObservableCollection<ListItemViewModel> _items = new ObservableCollection<ListItemViewModel>();
        private string _searchText;

        protected BaseItemListPopupViewModel(INavigationService navigationService, IDialogService dialogService, IAnalytics analytics,
            IApplicationSettingsService applicationSettingsService, IEventAggregator eventAggregator,
            INetworkStateService networkStateService, IControlsService controlsService, IFennofenScheduler fennofenScheduler,
            ErrorCatcher errorCatcher)
            : base(navigationService, dialogService, analytics, errorCatcher, networkStateService: networkStateService,
                eventAggregator: eventAggregator)
        {
            _controlsService = controlsService;
            FennofenScheduler = fennofenScheduler;

            ClearSearchCommand = new Command(ClearSearch);
            LoadMoreCommand = new Command(LoadMore);
            OpenItemCommand = new SingleClickCommandAsync<ListItemViewModel>(OpenItem);

            // Subscribed once for the popup's lifetime and observed on the dispatcher, because
            // Items is bound to the view.
            OnNewItemsReceivedSubject
                .ObserveOn(FennofenScheduler.Dispatcher)
                .SafeSubscribe(OnNewItemsReceived, ErrorCatcher)
                .DisposeWith(Disposables);
        }

        protected IFennofenScheduler FennofenScheduler { get; }

        /// <summary>Subscriptions of the running search; cleared when a new search starts.</summary>
        protected CompositeDisposable LoadDisposable { get; } = new CompositeDisposable();

        /// <summary>Pages of items as they arrive from the stream.</summary>
        protected Subject<StreamingResponse> OnNewItemsReceivedSubject { get; } = new Subject<StreamingResponse>();

        /// <summary>
        /// A page with at least this many items counts as full; exactly 20 does.
        /// </summary>
        protected int PageSize => 20;

        /// <summary>
        /// Derived popups may change how many placeholder rows are shown.
        /// </summary>
        protected virtual int NumberOfLoadingPlaceholders => 4;

        public ObservableCollection<ListItemViewModel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public bool CanLoadMore { get; set; }

        public bool IsSearching { get; set; }

        public ICommand ClearSearchCommand { get; }
        public ICommand LoadMoreCommand { get; }
        public ICommand OpenItemCommand { get; }

        protected abstract IItemStreaming GetCurrentStream();

        protected abstract void LoadMore(object listElement);

        /// <summary>Asks the current stream for its first page.</summary>
        protected virtual void Search()
        {
            IsSearching = true;
            // Each call adds one subscription to LoadDisposable without removing earlier ones;
            // ClearSearch removes them. Completion of the page sequence resets IsSearching.
            GetCurrentStream()
                .Next()
                .SafeSubscribe(page => OnNewItemsReceivedSubject.OnNext(page), ErrorCatcher, () => IsSearching = false)
                .DisposeWith(LoadDisposable);
        }

        protected virtual void ClearSearch()
        {
            // Disposing the running search's subscriptions stops late pages of the old stream from
            // reaching the subject. Items is left as it is.
            LoadDisposable.Clear();
            CanLoadMore = false;
            SearchText = string.Empty;
        }

        /// <summary>Adds the loading placeholder rows at the end of the list.</summary>
        protected void AppendLoadingItems(ObservableCollection<ListItemViewModel> items)
        {
            // Creates NumberOfLoadingPlaceholders rows through LoadingItemViewModel.Create.
            foreach (var placeholder in LoadingItemViewModel.Create(EventAggregator, NavigationService, NumberOfLoadingPlaceholders))
            {
                items.Add(placeholder);
            }
        }

        /// <summary>Replaces the placeholders with the page received; more can be loaded while pages are full.</summary>
        private void OnNewItemsReceived(StreamingResponse page)
        {
            // A null page or null data counts as an empty page: placeholders are removed and
            // CanLoadMore becomes false.
            var received = page?.Data?.ToList() ?? new System.Collections.Generic.List<Core.Models.Item>();
            // A new collection is built and assigned instead of editing Items in place, so the
            // bound view gets one replacement through SetProperty.
            var items = new ObservableCollection<ListItemViewModel>(Items.Where(i => !(i is LoadingItemViewModel)));
            foreach (var item in received)
            {
                // Rows are created with no column list.
                items.Add(new ListItemViewModel(item, (System.Collections.Generic.List<Dto.ColumnDTO>)null, EventAggregator, NavigationService));
            }

            // Example: 20 received sets CanLoadMore and adds 4 placeholders; 7 received clears it
            // and adds none.
            CanLoadMore = received.Count >= PageSize;
            if (CanLoadMore)
            {
                AppendLoadingItems(items);
            }

            Items = items;
            IsSearching = false;
        }

        private async System.Threading.Tasks.Task OpenItem(ListItemViewModel listItem)
        {
            // Ignores null, placeholder rows, and taps while controls are disabled.
            if (listItem == null || listItem is LoadingItemViewModel || !_controlsService.AreControlsEnabled())
                return;

            await NavigateTo<ItemDetailsPageViewModel>(new NavigateToItemRequest
            {
                ServerId = listItem.Item.ServerId,
                LocalId = listItem.Item.Id
            });
        }

        public override void Destroy()
        {
            // LoadDisposable is disposed, not cleared, before the base teardown, since no further
            // searches are added.
            LoadDisposable.Dispose();
            base.Destroy();
        }
    }
}
