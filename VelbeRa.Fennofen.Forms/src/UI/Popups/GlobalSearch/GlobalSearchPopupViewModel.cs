/*
 * Drives a global search popup. On first navigation it restores the profile's saved search text,
 * runs a search, and searches again one second after the text stops changing. Search saves the
 * text back to the profile, shows loading placeholders, gets a smart-list URL from the item
 * service, initializes the item stream with it and hands off to the base search. LoadMore pulls
 * the next page from that same stream. On UWP the existing Items collection is changed in place
 * and its CollectionChanged event refreshes the label and height. Other platforms replace Items,
 * and that property change triggers the same refreshes.
 */
using System.Collections.Specialized;
using System.Linq;
using Prism.Commands;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ApplicationSettingsService;
using VelbeRa.Fennofen.Core.Services.ControlsService;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ItemService.InfiniteLoading;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.UI.Popups.GlobalSearch
{
    using System;
    using System.Collections.ObjectModel;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using Extensions;
    using Prism.Events;
    using Xamarin.Forms;

    public class GlobalSearchPopupViewModel : BaseItemListPopupViewModel
    {
        private readonly IItemService _itemService;
        private readonly IItemStreaming _itemStreaming;
        private readonly IProfileService _profileService;

        public GlobalSearchPopupViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IAnalytics analytics,
            IApplicationSettingsService applicationSettingsService,
            IEventAggregator eventAggregator,
            INetworkStateService networkStateService,
            IControlsService controlsService,
            IFennofenScheduler fennofenScheduler,
            IItemService itemService,
            IItemStreaming itemStreaming,
            IProfileService profileService,
            ErrorCatcher errorCatcher)
            : base(
                navigationService,
                dialogService,
                analytics,
                applicationSettingsService,
                eventAggregator,
                networkStateService,
                controlsService,
                fennofenScheduler,
                errorCatcher)
        {
            _itemService = itemService;
            _itemStreaming = itemStreaming;
            _profileService = profileService;

            // Only the height property bound on the current platform gets change notifications:
            // CollectionHeightForUwp on UWP, CollectionHeight elsewhere.
            _collectionHeightPropertyName = Device.RuntimePlatform == Device.UWP ? nameof(CollectionHeightForUwp) : nameof(CollectionHeight);

            if (Device.RuntimePlatform == Device.UWP)
            {
                // UWP changes Items in place instead of replacing it, so collection events are the
                // only signal; Destroy detaches this handler.
                Items.CollectionChanged += Items_CollectionChanged;
            }
            else
            {
                // Here Items is reassigned on every search, so each reassignment re-raises the
                // label visibility and the height.
                OnChanged(nameof(Items)).SelectMany(_ => new[] { nameof(IsNoSearchResultLabelVisible) })
                    .Subscribe(RaisePropertyChanged)
                    .DisposeWith(Disposables);

                OnChanged(nameof(Items)).SelectMany(_ => new[] { _collectionHeightPropertyName })
                    .Subscribe(RaisePropertyChanged)
                    .DisposeWith(Disposables);
            }
        }

        /// <summary>
        /// Assigned once in the constructor and read by both refresh paths.
        /// </summary>
        private string _collectionHeightPropertyName;

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsNoSearchResultLabelVisible));
            RaisePropertyChanged(_collectionHeightPropertyName);
        }

        public override void Destroy()
        {
            base.Destroy();
            if (Device.RuntimePlatform == Device.UWP)
            {
                // Detached only on UWP, matching the platform check that attached it.
                Items.CollectionChanged -= Items_CollectionChanged;
            }
        }

        public double CollectionHeightForUwp
        {
            get
            {
                // Example: three placeholders give 180, plus 5 for the loader, 185 in total,
                // capped at the main page height minus 120.
                var collectionHeight = Items.Count * 60;
                // The extra 5 applies only when every item is a loading placeholder; an empty list
                // gets none.
                var loaderHeight = Items.Count > 0 && Items.All(p => p is LoadingItemViewModel) ? 5 : 0;

                return Math.Min(collectionHeight + loaderHeight, Prism.PrismApplicationBase.Current.MainPage.Height - 120);
            }
        }

        /// <summary>
        /// Example on Android with search text, four items and no label: 240 + 65 = 305; with empty
        /// text, 55 is added instead of the header spacing.
        /// </summary>
        public double CollectionHeight => Items.Count * 60 + (string.IsNullOrEmpty(SearchText) ? 55 : HeaderSpacing) + (IsNoSearchResultLabelVisible ? NoSearchResultsSpacing : 0);

        public double HeaderSpacing => Device.RuntimePlatform == Device.iOS ? 60 : 65;

        public double NoSearchResultsSpacing => Device.RuntimePlatform == Device.iOS ? 60 : 67;

        /// <summary>
        /// True only when there is search text and the list is empty, including while placeholders
        /// have been cleared.
        /// </summary>
        public bool IsNoSearchResultLabelVisible => !string.IsNullOrEmpty(SearchText) && Items.Count == 0;

        private bool _isSearchFocused;

        public bool IsSearchFocused
        {
            get => _isSearchFocused;
            set => SetProperty(ref _isSearchFocused, value);
        }

        protected override int NumberOfLoadingPlaceholders => 3;

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Restoring and subscribing only on New navigation keeps a return to the popup from
            // adding a second throttled subscription.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                SearchText = _profileService.CurrentProfile.UserData.GlobalSearchString ?? string.Empty;
                Search();
                // Throttle fires only after one second without a text change; ObserveOn returns to
                // the dispatcher because Search touches Items.
                OnChanged(nameof(SearchText))
                    .SubscribeOn(FennofenScheduler.TaskPool)
                    .Throttle(TimeSpan.FromSeconds(1))
                    .ObserveOn(FennofenScheduler.Dispatcher)
                    .SafeSubscribe(_ => Search(), ErrorCatcher)
                    .DisposeWith(Disposables);
            }

            // Focus is requested on every navigation, not only the first.
            IsSearchFocused = true;
        }

        protected override void ClearSearch()
        {
            base.ClearSearch();

            // Clearing the persisted text makes the next opening start empty.
            _profileService.CurrentProfile.UserData.GlobalSearchString = string.Empty;
        }

        protected override async void Search()
        {
            await ErrorCatcher.WrapAsync(async () =>
            {
                // Clears subscriptions from earlier loads so stale pages can't arrive; CanLoadMore
                // stays false while the stream is reinitialized.
                LoadDisposable.Clear();
                CanLoadMore = false;
                if (string.IsNullOrEmpty(SearchText))
                {
                    _profileService.CurrentProfile.UserData.GlobalSearchString = string.Empty;
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        Device.BeginInvokeOnMainThread(() => { Items.Clear(); });
                    }
                    else
                    {
                        Items = new ObservableCollection<ListItemViewModel>();
                    }

                    return;
                }

                _profileService.CurrentProfile.UserData.GlobalSearchString = SearchText;
                if (Device.RuntimePlatform == Device.UWP)
                {
                    Device.BeginInvokeOnMainThread(() => AppendLoadingItems(Items));
                }
                else
                {
                    var newItems = new ObservableCollection<ListItemViewModel>();
                    AppendLoadingItems(newItems);
                    Items = newItems;
                }

                // Order matters: the URL is needed to init the stream, and base.Search reads the
                // stream through GetCurrentStream.
                var url = await _itemService.GetGlobalSearchSmartList(SearchText);
                await _itemStreaming.Init(url, PageSize);
                base.Search();
            });
        }

        protected override void LoadMore(object listElement)
        {
            // Paging starts only when a loading placeholder is reached and paging is allowed.
            if (!(listElement is LoadingItemViewModel) || !CanLoadMore)
            {
                return;
            }

            // Cleared before the request so repeated placeholder triggers don't fetch the same
            // page twice.
            CanLoadMore = false;
            // The page goes to OnNewItemsReceivedSubject; tying it to LoadDisposable lets a new
            // Search cancel it.
            GetCurrentStream()
                .Next()
                .SafeSubscribe(val => OnNewItemsReceivedSubject?.OnNext(val), ErrorCatcher)
                .DisposeWith(LoadDisposable);
        }

        protected override IItemStreaming GetCurrentStream()
        {
            // The one stream that Search initializes and LoadMore advances.
            return _itemStreaming;
        }
    }
}
