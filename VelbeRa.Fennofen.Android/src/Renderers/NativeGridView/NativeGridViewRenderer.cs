/*
 * Shows the shared NativeGridView control on Android as a RecyclerView grid. The grid is inflated
 * inside a pull-to-refresh layout, with an optional header row that holds a search box,
 * scan/reset/filter/add buttons, a tab name and a no-data label. OnElementChanged builds the
 * adapter, the header, a GridLayoutManager with a span lookup and the spacing decoration, then
 * binds the element's items. Later property changes on the element are turned into a rebind, a
 * column-count change, refresh state, the filter badge or a single-cell refresh. Typing in the
 * search box writes back to the element's SearchText and runs FilteringCommand through a
 * debouncer. Taps, appearances and pull-to-refresh are forwarded to the element's commands.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Content;
using VelbeRa.Controls;
using VelbeRa.Controls.Droid;
using VelbeRa.Controls.Droid.Utils;
using VelbeRa.Controls.Localization;
using VelbeRa.Fennofen.Android.Renderers.NativeGridView;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidX.SwipeRefreshLayout.Widget;
using Android.Text;
using Android.Util;
using IAttributeSet = Android.Util.IAttributeSet;
using Android.App;

[assembly: ExportRenderer(typeof(NativeGridView), typeof(NativeGridViewRenderer))]
namespace VelbeRa.Fennofen.Android.Renderers.NativeGridView
{
    public class NativeGridViewRenderer : ViewRenderer<VelbeRa.Controls.NativeGridView, global::Android.Views.View>
    {
        private RecyclerView _gridView;
        private ItemAdapter _adapter;
        /// <summary>
        /// Found inside the header view, not the grid, so it is only on screen when the header is
        /// attached.
        /// </summary>
        private global::Android.Widget.TextView _tvNoData;
        private readonly LayoutInflater _inflater;
        private SwipeRefreshLayout _srlRefresh;
        private EditText _etSearch;
        private global::Android.Widget.Button _btnScan;
        private global::Android.Widget.Button _btnReset;
        private global::Android.Widget.Button _btnFilter;
        private TextView _tvFilterBadge;
        private TextView _tvTabName;
        private global::Android.Widget.Button _btnAddChildItem;
        private global::Android.Widget.RelativeLayout _llAddChild;

        private readonly Debouncer _searchDebouncer;
        private readonly FontManager _fontManager;
        private global::Android.Views.View _lastFocusedElement;
        private global::Android.Views.View _headerView;
        private GridLayoutManager _layoutManager;
        private GridSpanSizeLookup _spanSizeLookup;
        private LinearLayout _searchFieldLayout;
        private VelbeRa.Controls.NativeGridView GridViewBase => Element;
        private global::Android.Views.View FocusedElement => Helpers.TryGetContextAsActivity(Context).CurrentFocus;

        /// <summary>
        /// Passed to the adapter as the index of the first data item. With a search field, adapter
        /// position 0 is the header and items start at 1; without one they start at 0.
        /// </summary>
        private int _firstItemIndex => Element?.HasSearchField ?? false ? 1 : 0;

        public NativeGridViewRenderer(Context context) : base(context)
        {
            _inflater = LayoutInflater.FromContext(context);
            _fontManager = FontManager.GetInstance(context);
            // Fires only after 0.75 s without a new call. It reads the search text at that moment,
            // so a burst of keystrokes sends one filter request with the final text.
            _searchDebouncer = new Debouncer(TimeSpan.FromSeconds(0.75), () =>
            {
                GridViewBase?.FilteringCommand?.Execute(_etSearch.Text);
            });
        }

        /// <summary>
        /// Lets the renderer be built from XML inflation; the attributes are ignored.
        /// </summary>
        public NativeGridViewRenderer(Context context, IAttributeSet attributeSet) : this(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<VelbeRa.Controls.NativeGridView> e)
        {
            base.OnElementChanged(e);
            VelbeRa.Controls.NativeGridView element = e.NewElement;
            // A null new element means the renderer is being detached, so no views are built.
            if (element == null)
            {
                return;
            }
            var view = _inflater.Inflate(Resource.Layout.native_gridview, null);

            // The column count must be set before the layout manager is created, because the
            // manager takes its span count from the adapter.
            _adapter = new ItemAdapter(Context)
            {
                ColumnCount = GetDetDefaultColumnCount()
            };

            // Must run before SetAdapter below, which sets the no-data label's visibility and so
            // needs that label to exist.
            InitHeaderView();

            _srlRefresh = view.FindViewById<SwipeRefreshLayout>(Resource.Id.native_gv_srl_refresh)!;
            _srlRefresh.Refresh += OnRefresh;
            _srlRefresh.Refreshing = element.IsSpinnerVisible;

            if (!GridViewBase.IsPullToRefreshEnabled)
            {
                // Raising the trigger distance beyond any real swipe keeps the pull gesture from
                // ever starting a refresh.
                _srlRefresh.SetDistanceToTriggerSync(999999); // disable pull to refresh
            }

            _gridView = view.FindViewById<RecyclerView>(Resource.Id.native_gv_rv);
            // With no item animator, full rebinds and single-cell changes redraw at once instead
            // of fading or moving.
            _gridView.SetItemAnimator(null);

            _spanSizeLookup = new GridSpanSizeLookup(_adapter);

            // The header views are always inflated and wired, but they are only handed to the
            // adapter, and so shown, when the element asks for a search field.
            if (GridViewBase.HasSearchField)
            {
                _adapter.HeaderView = _headerView;
            }

            _layoutManager = new GridLayoutManager(Context, _adapter.ColumnCount);
            _layoutManager.SetSpanSizeLookup(_spanSizeLookup);
            _gridView.SetLayoutManager(_layoutManager);
            _gridView.SetAdapter(_adapter);
            _gridView.AddItemDecoration(new ItemDecoration());

            SetNativeControl(view);
            SetAdapter(GridViewBase);
            _gridView.ScrollChange += OnScrollChange;
            _adapter.ItemTap += OnItemTap;
            _adapter.ItemAppearing += OnItemAppearing;
            _adapter.HeaderAppearing += OnHeaderAppearing;
        }

        private void OnScrollChange(object sender, global::Android.Views.View.ScrollChangeEventArgs e)
        {
            // Position 0 still visible (the header when a search field is shown), or -1 when
            // nothing is laid out, leaves the keyboard alone. Once position 0 scrolls away, the
            // keyboard is hidden and the search box loses focus.
            if (_layoutManager.FindFirstVisibleItemPosition() <= 0)
            {
                return;
            }

            // Close the keyboard if search field is not visible
            InputMethodManager inputManager = Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            inputManager.HideSoftInputFromWindow(_gridView.WindowToken, HideSoftInputFlags.None);
            _etSearch.ClearFocus();
            _lastFocusedElement = null;
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // While infinite loading is on, the parent is told not to intercept from touch-down
            // until touch-up. This keeps the whole gesture inside the grid.
            if (((VelbeRa.Controls.FlowListView.FlowListView)GridViewBase).FlowIsLoadingInfiniteEnabled)
            {
                switch (ev.Action)
                {
                    case MotionEventActions.Down:
                        Parent.RequestDisallowInterceptTouchEvent(true);
                        break;
                    case MotionEventActions.Up:
                        Parent.RequestDisallowInterceptTouchEvent(false);
                        break;
                }
            }

            return base.OnInterceptTouchEvent(ev);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (!(sender is VelbeRa.Controls.NativeGridView element))
            {
                return;
            }
            
            _lastFocusedElement = FocusedElement;

            switch (e.PropertyName)
            {
                case nameof(element.SearchText):
                    // The comparison stops a feedback loop. Setting the same text would raise
                    // TextChanged, which writes SearchText again and restarts the debouncer.
                    if (_etSearch.Text != element.SearchText)
                    {
                        _etSearch.Text = element.SearchText;
                    }
                    UpdateResetButtonVisibility();
                    return;

                case nameof(element.FlowItemsSource):
                    // A new source is bound with the same steps as at creation.
                    SetAdapter(element);
                    UpdateIsRefreshing();
                    return;

                case nameof(element.FlowDesiredColumnCount):
                    SetColumnCount(element);
                    return;

                case nameof(element.IsRefreshing):
                    UpdateIsRefreshing();
                    return;

                case nameof(element.IsSpinnerVisible):
                    UpdateIsRefreshing();
                    return;

                case nameof(element.SearchPlaceHolder):
                    _etSearch.Hint = element.SearchPlaceHolder;
                    return;

                case nameof(element.IsFilterSet):
                    ToggleFilterBadgeVisibility(element.IsFilterSet);
                    break;

                case nameof(element.ChangedItemIndex):
                    NotifyItemChanged();
                    break;
            }
        }

        private void ToggleFilterBadgeVisibility(bool isVisible)
        {
            _tvFilterBadge.Visibility = isVisible.ToViewState();
        }

        /// <summary>
        /// Reads the window size in pixels, converts it to dp, and lets the element choose the
        /// column count for that size.
        /// </summary>
        private int GetDetDefaultColumnCount()
        {
            DisplayMetrics displaymetrics = new DisplayMetrics();
            global::Android.App.Activity activity = Helpers.TryGetContextAsActivity(Context);
            activity.WindowManager.DefaultDisplay.GetMetrics(displaymetrics);

            int width = displaymetrics.WidthPixels.ToDpi(Context);
            int height = displaymetrics.HeightPixels.ToDpi(Context);

            return ((ExtendedFlowListView)Element).CalculateColumnCount(width, height);
        }

        private void InitHeaderView()
        {
            _headerView = _inflater.Inflate(Resource.Layout.native_gridview_search, null);
            _etSearch = _headerView!.FindViewById<EditText>(Resource.Id.native_gv_et_search);
            _btnScan = _headerView.FindViewById<global::Android.Widget.Button>(Resource.Id.apigw_adapter_btn_scan);
            _btnReset = _headerView.FindViewById<global::Android.Widget.Button>(Resource.Id.apigw_adapter_btn_reset);
            _btnFilter = _headerView.FindViewById<global::Android.Widget.Button>(Resource.Id.apigw_adapter_btn_filter);
            _searchFieldLayout = _headerView.FindViewById<LinearLayout>(Resource.Id.native_gv_ll_search_field);
            // With no element the filter button is hidden.
            _btnFilter.Visibility = GridViewBase?.IsAdvancedListFilteringEnabled.ToViewState() ?? ViewStates.Gone;
            _tvFilterBadge = _headerView.FindViewById<TextView>(Resource.Id.native_gv_tv_filter_badge);
            _tvTabName = _headerView.FindViewById<TextView>(Resource.Id.native_gv_tv_tab_name);
            _btnAddChildItem = _headerView.FindViewById<global::Android.Widget.Button>(Resource.Id.apigw_adapter_btn_add);
            _llAddChild = _headerView.FindViewById<global::Android.Widget.RelativeLayout>(Resource.Id.native_gv_tv_add_item);
            _llAddChild.Visibility = GridViewBase?.IsCreateNewChildItemLayoutVisible.ToViewState() ?? ViewStates.Gone;
            _btnAddChildItem.Visibility = GridViewBase?.IsCreateNewChildItemButtonVisible.ToViewState() ?? ViewStates.Gone;
            _tvTabName.Text = Element?.TabName ?? string.Empty;
            // -1 is MATCH_PARENT for both width and height. The search row gets a 10 dp top margin
            // when the add-child row is shown above it, otherwise 5 dp, and always 10 dp below.
            var layoutParams = new LinearLayout.LayoutParams(-1, -1);
            if(GridViewBase.IsCreateNewChildItemLayoutVisible)
                layoutParams.SetMargins(0, 10.ToPx(Context), 0, 10.ToPx(Context));
            else
                layoutParams.SetMargins(0, 5.ToPx(Context), 0, 10.ToPx(Context));
            _searchFieldLayout.LayoutParameters = layoutParams;
            _tvNoData = _headerView.FindViewById<TextView>(Resource.Id.native_gv_tv_no_data);

            // The translated hint is used only when there is no search text. A later
            // SearchPlaceHolder change replaces it.
            if (string.IsNullOrEmpty(Element.SearchText))
            {
                _etSearch.Hint = TranslateManager.Translate("SearchItemsRemote");
            }
            else
            {
                _etSearch.Text = Element.SearchText;
            }

            _fontManager.SetFontToControl(_etSearch, "SourceSansProRegular.otf");
            _etSearch.TextChanged += OnSearchTextChanged;
            // The scan button shows only while the search box has focus, and the box's background
            // is made transparent during that time.
            _etSearch.FocusChange += (sender, args) =>
            {
                _btnScan.Visibility = args.HasFocus.ToViewState();
                if (args.HasFocus)
                {
                    _etSearch.Background.Alpha = 0;
                }
                else
                {
                    _etSearch.Background.Alpha = 255;
                }
            };

            _btnScan.Click += (sender, e) => {
               
                GridViewBase.OnScanClickInvoke(_etSearch, e);
            };
            _btnReset.Click += (sender, e) => {
             
                GridViewBase.OnResetClickInvoke(_etSearch, e);
            };
            _btnFilter.Click += (sender, e) => {
              
                GridViewBase.OnFilterButtonClicked(_etSearch, e);
            };
            _btnAddChildItem.Click += _btnAddChildItem_Click;

            _fontManager.SetFontToControl(_tvNoData, "SourceSansProItalic.otf");
            _fontManager.SetFontToControl(_tvTabName, "TF-Bold.ttf");
            _fontManager.SetFontToControl(_btnScan, "TF-Regular.ttf");
            _fontManager.SetFontToControl(_btnReset, "TF-Regular.ttf");
            _fontManager.SetFontToControl(_btnFilter, "TF-Regular.ttf");
            _fontManager.SetFontToControl(_tvFilterBadge, "TF-Regular.ttf");
            _fontManager.SetFontToControl(_btnAddChildItem, "TF-Regular.ttf");
            _fontManager.SetFontToControl(_etSearch, "TF-Regular.ttf");
            _tvNoData.Text = TranslateManager.Translate("NoSearchResult");
            _tvNoData.Visibility = ViewStates.Gone;

            // After a scan, the search box is made unfocusable and focus moves to the reset
            // button, so the keyboard is not brought back. Touch focus is then allowed again for
            // the user's next tap. The keyboard is hidden both before and after the focus moves.
            GridViewBase.ScanIsDone += (sender, args) =>
            {
                _etSearch.ClearFocus();
                _etSearch.Focusable = false;
                DependencyService.Get<IKeyboardHelper>()?.HideKeyboard();
                _btnReset.RequestFocus();
                _etSearch.FocusableInTouchMode = true;
                DependencyService.Get<IKeyboardHelper>()?.HideKeyboard();
            };
        }

        private void _btnAddChildItem_Click(object sender, EventArgs e)
        {
            Element.NavigateToCreateChildItemCommand?.Execute(null);
        }

        private void UpdateIsRefreshing()
        {
            // Removing the handler before adding it leaves exactly one subscription, however many
            // times this runs while refreshing or showing the spinner.
            _srlRefresh.Refreshing = GridViewBase.IsRefreshing;
            if (GridViewBase.IsRefreshing || GridViewBase.IsSpinnerVisible)
            {
                _etSearch.TextChanged -= OnSearchTextChanged;
                _etSearch.TextChanged += OnSearchTextChanged;
            }
        }

        /// <summary>
        /// The text is copied to the element, and a focus request is set for OnHeaderAppearing to
        /// act on when the header is bound again. The debouncer is then restarted, so filtering
        /// waits for a pause in typing.
        /// </summary>
        private void OnSearchTextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            UpdateResetButtonVisibility();
            _lastFocusedElement = FocusedElement;
            Element.SearchText = e.Text.ToString();
            Element.SearchFieldFocusRequested = true;
            _searchDebouncer.Invoke();
        }

        private void SetColumnCount(VelbeRa.Controls.NativeGridView gv)
        {
            // Nothing is done when the span count already matches. Otherwise the adapter and the
            // layout manager get the same count, and every cell is rebound to the new width.
            if (_layoutManager.SpanCount != gv.FlowDesiredColumnCount)
            {
                _adapter.ColumnCount = gv.FlowDesiredColumnCount;
                _layoutManager.SpanCount = gv.FlowDesiredColumnCount;
                _adapter.NotifyDataSetChanged();
            }
        }

        private void SetAdapter(VelbeRa.Controls.NativeGridView gv)
        {
            // Only an ObservableCollection of ListItemViewModel is bound. Any other source leaves
            // the adapter's current data and the no-data label unchanged.
            ObservableCollection<ListItemViewModel> collection = gv.FlowItemsSource as ObservableCollection<ListItemViewModel>;

            if (collection != null)
            {
                collection.CollectionChanged += OnCollectionChanged;
                _adapter.SetData(collection, _firstItemIndex);
                _tvNoData.Visibility = (collection.Count == 0).ToViewState();
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var originalSource = sender as ObservableCollection<ListItemViewModel>;

            // The no-data label follows the collection's emptiness on every change, and is only
            // written when its state actually changes.
            if (sender is ObservableCollection<ListItemViewModel> collection)
            {
                var isEmpty = collection.Count == 0;
                var viewState = isEmpty.ToViewState();

                if (_tvNoData.Visibility != viewState)
                {
                    _tvNoData.Visibility = viewState;
                }
            }

            // Adds, removes and moves change the item count and shift positions past the header,
            // so the whole adapter is rebound.
            _adapter.NotifyDataSetChanged();
        }

        private void OnRefresh(object sender, EventArgs e)
        {
            // The spinner flag takes the layout's refreshing state, which is true after a pull
            // gesture, before RefreshCommand runs.
            GridViewBase.IsSpinnerVisible = _srlRefresh.Refreshing;
            ((Xamarin.Forms.ListView)GridViewBase)?.RefreshCommand?.Execute(null);
        }


        private void OnItemTap(object sender, ItemTapEventArgs e)
        {
            ((VelbeRa.Controls.FlowListView.FlowListView)GridViewBase)?.FlowItemTappedCommand?.Execute(e.Item);
        }

        private void OnItemAppearing(object sender, ItemAppearingEventArgs e)
        {
            ((VelbeRa.Controls.FlowListView.FlowListView)GridViewBase).FlowItemAppearingCommand?.Execute(e.Item);
        }

        private void OnHeaderAppearing(object sender, EventArgs e)
        {
            // Focus is requested only when typing has asked for it and the box is not already
            // focused. The caret goes to the end of the text and the keyboard opens implicitly.
            if (Element.SearchFieldFocusRequested && !_etSearch.HasFocus)
            {
                _etSearch.RequestFocus();
                _etSearch.SetSelection(_etSearch.Text.Length);

                InputMethodManager imm = Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
                imm.ShowSoftInput(_etSearch, ShowFlags.Implicit);
                UpdateResetButtonVisibility();
            }
        }

        private void UpdateResetButtonVisibility()
        {
            // Reset shows only while the search box holds some text.
            _btnReset.Visibility = (!string.IsNullOrEmpty(_etSearch.Text)).ToViewState();
        }

        private void NotifyItemChanged()
        {
            // -1 means no pending change. With the header attached, adapter positions are one
            // higher, so item 3 becomes position 4. Setting the index back to -1 afterwards lets
            // the same index be reported again, and the property change it raises ends at this
            // check.
            if (Element.ChangedItemIndex == -1)
            {
                return;
            }
            var itemIndex = _adapter.HeaderView != null ? Element.ChangedItemIndex + 1 : Element.ChangedItemIndex;
            _adapter.NotifyItemChanged(itemIndex);
            Element.ChangedItemIndex = -1;
        }
    }
}
