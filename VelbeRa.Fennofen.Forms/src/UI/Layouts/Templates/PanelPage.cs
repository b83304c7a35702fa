/*
 * Builds a page template that stacks optional safe-area strips, a slide-in navigation list, an app
 * header, a page header and up to three content panels shown one at a time in a swipeable
 * carousel. A subclass fills the panel properties and then calls InitPanels, which creates the
 * carousel, the navigator and every nested grid; the lifecycle, back-button and panel methods rely
 * on that having run first. Carousel position changes and Android swipes write ShouldShowOnly
 * flags onto the FennofenViewModel binding context, while the page's own ShouldShowOnly properties
 * move the carousel when set to true. IsShowListNavigation drives a 250 ms slide that opens or
 * closes the navigator, and the back button closes it, then popups, before normal navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.AppModel;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using VelbeRa.Controls;
using VelbeRa.Controls.CarouselView;
using VelbeRa.Controls.Extensions;
using VelbeRa.Controls.Layouts;
using VelbeRa.Controls.Utils.SizeUtils;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Services;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator;
using VelbeRa.Fennofen.Forms.UI.Layouts.PartialView;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using VelbeRa.Fennofen.Core.DI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;
using ScrolledEventArgs = VelbeRa.Controls.CarouselView.ScrolledEventArgs;


namespace VelbeRa.Fennofen.Forms.UI.Layouts.Templates
{
    public class PanelPage : ContentPage
    {
        /// <summary>
        /// Carousel whose items are the supplied panels; created in InitPanels and null until then.
        /// </summary>
        CarouselViewControl _panelGrid;
        /// <summary>
        /// Overlay layout holding the carousel, the optional placeholder and the transparent header
        /// box, each sized to fill it.
        /// </summary>
        AbsoluteLayout _mainContent;
        /// <summary>
        /// Last size passed to OnSizeAllocated, compared on each call to detect a width change.
        /// </summary>
        private double _width, _height;
        /// <summary>
        /// Records which panel a ShowOnly method last selected; InitPanels sets it to All.
        /// </summary>
        protected PanelState _panelState;
        public View _appHeaderView;
        private NavigationListsView _navigationListsView;
        private MenuView _menuView;
        /// <summary>
        /// Colored strips around the content for the device safe area; hidden until
        /// OnOrientationChanged shows them on iOS.
        /// </summary>
        private readonly BoxView _topSafeArea;
        private readonly BoxView _bottomSafeArea;
        private readonly BoxView _leftSafeArea;
        private readonly BoxView _rightSafeArea;
        private ForceGrid _contentGrid;
        /// <summary>
        /// Transparent box laid over the main content while the navigator is open; it carries the
        /// view model's tap recognizer, so taps on the covered content reach TappedCommand instead
        /// of the panels.
        /// </summary>
        private BoxView _boxViewHeaderTransparent;


        /// <summary>
        /// InitPanels replaces each column definition with a new default one.
        /// </summary>
        public static readonly BindableProperty FirstColumnProperty = BindableProperty.Create("FirstColumn",
            typeof(ColumnDefinition), typeof(PanelPage));
        public static readonly BindableProperty SecondColumnProperty = BindableProperty.Create("SecondColumn",
            typeof(ColumnDefinition), typeof(PanelPage));
        public static readonly BindableProperty ThirdColumnProperty = BindableProperty.Create("ThirdColumn",
            typeof(ColumnDefinition), typeof(PanelPage));
        public static readonly BindableProperty HeaderPanelProperty = BindableProperty.Create("HeaderPanel",
            typeof(View), typeof(PanelPage));
        public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create("PlaceHolder",
            typeof(View), typeof(PanelPage));
        public static readonly BindableProperty FirstPanelProperty = BindableProperty.Create("FirstPanel",
            typeof(View), typeof(PanelPage));
        public static readonly BindableProperty SecondPanelProperty = BindableProperty.Create("SecondPanel",
            typeof(View), typeof(PanelPage));
        public static readonly BindableProperty ThirdPanelProperty = BindableProperty.Create("ThirdPanel",
            typeof(View), typeof(PanelPage));
        /// <summary>
        /// The callback acts only when the value becomes true; setting it to false leaves the
        /// carousel where it is.
        /// </summary>
        public static readonly BindableProperty ShouldShowOnlyFirstPanelProperty = BindableProperty.Create("ShouldShowOnlyFirstPanel",
            typeof(bool), typeof(PanelPage), false, propertyChanged: (bindable, _, newValue) =>
            {
                if ((bool)newValue)
                {
                    (bindable as PanelPage)?.ShowOnlyFirstPanel();
                }
            });

        public static readonly BindableProperty ShouldShowOnlySecondPanelProperty = BindableProperty.Create("ShouldShowOnlySecondPanel",
            typeof(bool), typeof(PanelPage), false, propertyChanged: (bindable, _, newValue) =>
            {
                if ((bool)newValue)
                {
                    (bindable as PanelPage)?.ShowOnlySecondPanel();
                }
            });

        public static readonly BindableProperty ShouldShowOnlyThirdPanelProperty = BindableProperty.Create("ShouldShowOnlyThirdPanel",
            typeof(bool), typeof(PanelPage), false, propertyChanged: (bindable, _, newValue) =>
            {
                if ((bool)newValue)
                {
                    (bindable as PanelPage)?.ShowOnlyThirdPanel();
                }
            });
        /// <summary>
        /// Two-way, and every change, true or false, runs ShowListNavigationMenu, so writing the
        /// property from code or a binding opens or closes the navigator.
        /// </summary>
        public static readonly BindableProperty IsShowListNavigationProperty = BindableProperty.Create("IsShowListNavigation",
            typeof(bool), typeof(PanelPage), false, BindingMode.TwoWay, propertyChanged: (bindable, _, newValue) =>
            {
                (bindable as PanelPage)?.ShowListNavigationMenu((bool)newValue);
            });
        public static readonly BindableProperty SafeAreaProperty = BindableProperty.Create("SafeArea",
            typeof(Thickness), typeof(PanelPage));

        public static readonly BindableProperty BackgroundViewProperty = BindableProperty.Create("BackgroundView",
            typeof(View), typeof(PanelPage));
        /// <summary>
        /// These two rows are separate from TopSafeAreaRow and BottomSafeAreaRow, which are the
        /// rows actually placed in the outer grid.
        /// </summary>
        public static readonly BindableProperty SafeAreaTopRowProperty = BindableProperty.Create("SafeAreaTopRow",
            typeof(RowDefinition), typeof(PanelPage));
        public static readonly BindableProperty SafeAreaButtomRowProperty = BindableProperty.Create("SafeAreaButtomRow",
            typeof(RowDefinition), typeof(PanelPage));
        public static readonly BindableProperty AppHeaderRowProperty = BindableProperty.Create("AppHeaderRow",
            typeof(RowDefinition), typeof(PanelPage));
        public static readonly BindableProperty PageHeaderRowProperty = BindableProperty.Create("PageHeaderRow",
            typeof(RowDefinition), typeof(PanelPage));
        public static readonly BindableProperty SafeAreaTopColorProperty = BindableProperty.Create("SafeAreaTopColor",
            typeof(Color), typeof(PanelPage), Color.Default);
        public static readonly BindableProperty SafeAreaButtomColorProperty = BindableProperty.Create("SafeAreaButtomColor",
            typeof(Color), typeof(PanelPage), Color.Default);


        /// <summary>
        /// Default is true; the callback runs only on a change, so InitPanels passing true leaves
        /// the header visible as built.
        /// </summary>
        public static readonly BindableProperty ShowAppHeaderProperty =
            BindableProperty.Create("ShowAppHeader",
            typeof(bool),
            typeof(PanelPage),
            true,
            propertyChanged: (bindable, value, newValue) =>
            {
                // Assumes _appHeaderView exists, which the constructor guarantees.
                var page = (PanelPage)bindable;
                if ((bool)newValue)
                {
                    page._appHeaderView.IsVisible = true;
                }
                else
                {
                    page._appHeaderView.IsVisible = false;
                }
            });
        public static readonly BindableProperty ShowPageHeaderProperty =
            BindableProperty.Create("ShowPageHeader",
             typeof(bool),
             typeof(PanelPage),
             true,
             propertyChanged: (bindable, value, newValue) =>
             {
                 // HeaderPanel and PageHeaderRow are null until InitPanels runs, hence the checks.
                 var page = (PanelPage)bindable;
                 if ((bool)newValue)
                 {
                     if (page.PageHeaderRow != null)
                     {
                         // Auto lets the row size to the header panel; a height of 0 collapses it
                         // when hidden.
                         page.PageHeaderRow.Height = GridLength.Auto;
                     }

                     if (page.HeaderPanel != null)
                     {
                         page.HeaderPanel.IsVisible = true;
                     }
                 }
                 else
                 {
                     if (page.PageHeaderRow != null)
                     {
                         page.PageHeaderRow.Height = 0;
                     }

                     if (page.HeaderPanel != null)
                     {
                         page.HeaderPanel.IsVisible = false;
                     }
                 }
             });

        /// <summary>
        /// Creates the pieces that exist before InitPanels; each strip starts 44 units thick,
        /// though its grid row or column sets the space it gets.
        /// </summary>
        public PanelPage()
        {
            _appHeaderView = new AppHeaderView();
            _menuView = new MenuView { HorizontalOptions = LayoutOptions.End };
            _topSafeArea = new BoxView { HeightRequest = 44, HorizontalOptions = LayoutOptions.FillAndExpand };
            _bottomSafeArea = new BoxView { HeightRequest = 44, HorizontalOptions = LayoutOptions.FillAndExpand };
            _leftSafeArea = new BoxView { WidthRequest = 44, VerticalOptions = LayoutOptions.FillAndExpand };
            _rightSafeArea = new BoxView { WidthRequest = 44, VerticalOptions = LayoutOptions.FillAndExpand };
            _boxViewHeaderTransparent = new BoxView { BackgroundColor = Color.Transparent, IsVisible = false };
        }

        public Thickness SafeArea
        {
            get => (Thickness)GetValue(SafeAreaProperty);
            set => SetValue(SafeAreaProperty, value);
        }
        public ColumnDefinition FirstColumn
        {
            get { return (ColumnDefinition)GetValue(FirstColumnProperty); }
            set { SetValue(FirstColumnProperty, value); }
        }
        public ColumnDefinition SecondColumn
        {
            get { return (ColumnDefinition)GetValue(SecondColumnProperty); }
            set { SetValue(SecondColumnProperty, value); }
        }
        public ColumnDefinition ThirdColumn
        {
            get { return (ColumnDefinition)GetValue(ThirdColumnProperty); }
            set { SetValue(ThirdColumnProperty, value); }
        }
        public RowDefinition SafeAreaTopRow
        {
            get { return (RowDefinition)GetValue(SafeAreaTopRowProperty); }
            set { SetValue(SafeAreaTopRowProperty, value); }
        }
        /// <summary>
        /// Plain properties, not bindable: InitPanels creates them and places them in the outer
        /// grid, and OnOrientationChanged resizes them.
        /// </summary>
        public ColumnDefinition LeftSafeAreaColumn { get; set; }
        public RowDefinition TopSafeAreaRow { get; set; }
        public ColumnDefinition RightSafeAreaColumn { get; set; }
        public RowDefinition BottomSafeAreaRow { get; set; }
        public RowDefinition SafeAreaButtomRow
        {
            get { return (RowDefinition)GetValue(SafeAreaButtomRowProperty); }
            set { SetValue(SafeAreaButtomRowProperty, value); }
        }
        public RowDefinition AppHeaderRow
        {
            get { return (RowDefinition)GetValue(AppHeaderRowProperty); }
            set { SetValue(AppHeaderRowProperty, value); }
        }
        public RowDefinition PageHeaderRow
        {
            get { return (RowDefinition)GetValue(PageHeaderRowProperty); }
            set { SetValue(PageHeaderRowProperty, value); }
        }
        public Color SafeAreaTopColor
        {
            get => (Color)GetValue(SafeAreaTopColorProperty);
            set => SetValue(SafeAreaTopColorProperty, value);
        }
        public Color SafeAreaButtomColor
        {
            get => (Color)GetValue(SafeAreaButtomColorProperty);
            set => SetValue(SafeAreaButtomColorProperty, value);
        }

        public View HeaderPanel
        {
            get { return (View)GetValue(HeaderPanelProperty); }
            set { SetValue(HeaderPanelProperty, value); }
        }
        public View PlaceHolder
        {
            get { return (View)GetValue(PlaceHolderProperty); }
            set { SetValue(PlaceHolderProperty, value); }
        }
        public View FirstPanel
        {
            get { return (View)GetValue(FirstPanelProperty); }
            set { SetValue(FirstPanelProperty, value); }
        }
        public View SecondPanel
        {
            get { return (View)GetValue(SecondPanelProperty); }
            set { SetValue(SecondPanelProperty, value); }
        }
        public View ThirdPanel
        {
            get { return (View)GetValue(ThirdPanelProperty); }
            set { SetValue(ThirdPanelProperty, value); }
        }
        public bool ShouldShowOnlyFirstPanel
        {
            get { return (bool)GetValue(ShouldShowOnlyFirstPanelProperty); }
            set { SetValue(ShouldShowOnlyFirstPanelProperty, value); }
        }
        public bool ShouldShowOnlySecondPanel
        {
            get { return (bool)GetValue(ShouldShowOnlySecondPanelProperty); }
            set { SetValue(ShouldShowOnlySecondPanelProperty, value); }
        }
        public bool ShouldShowOnlyThirdPanel
        {
            get { return (bool)GetValue(ShouldShowOnlyThirdPanelProperty); }
            set { SetValue(ShouldShowOnlyThirdPanelProperty, value); }
        }
        public bool IsShowListNavigation
        {
            get { return (bool)GetValue(IsShowListNavigationProperty); }
            set { SetValue(IsShowListNavigationProperty, value); }
        }

        public View BackgroundView
        {
            get { return (View)GetValue(BackgroundViewProperty); }
            set { SetValue(BackgroundViewProperty, value); }
        }

        public bool ShowAppHeader
        {
            get { return (bool)GetValue(ShowAppHeaderProperty); }
            set { SetValue(ShowAppHeaderProperty, value); }
        }
        public bool ShowPageHeader
        {
            get { return (bool)GetValue(ShowPageHeaderProperty); }
            set { SetValue(ShowPageHeaderProperty, value); }
        }
        /// <summary>
        /// Resolved from the container on every access.
        /// </summary>
        private IUiManipulation PlatformSpecificUiManipulation => AppContainer.Container.Resolve<IUiManipulation>();


        protected override void OnAppearing()
        {
            // Enables the debug overlay for this page only when the persistent app flag is set.
            DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);
            DependencyService.Get<IStatusBarStyleManager>()?.SetTheme();

            // Forwards appearance to the header and to the navigator's view model when it
            // implements IPageLifecycleAware.
            base.OnAppearing();
            (_appHeaderView as AppHeaderView).OnAppearing();
            (_navigationListsView.BindingContext as IPageLifecycleAware)?.OnAppearing();

            // Handlers are detached in OnDisappearing, so they are attached again here. Removing
            // first keeps the first appearance after InitPanels from adding duplicates.
            _panelGrid.PositionSelected -= _panelGrid_PositionSelected;
            _panelGrid.PositionSelected += _panelGrid_PositionSelected;
            // Scrolled is only used for swipe switching on Android, matching how InitPanels
            // attached it.
            if (Device.RuntimePlatform == "Android" && _panelGrid.IsSwipeEnabled)
            {
                _panelGrid.Scrolled -= _panelGrid_Scrolled;
                _panelGrid.Scrolled += _panelGrid_Scrolled;
            }


            // Paired with the Unsubscribe in OnDisappearing so only a visible page reacts to the
            // long-press back message.
            MessagingCenter.Subscribe<string>(this, "LongPressBackEvent", OnLongPressBackEvent);
        }

        private void OnLongPressBackEvent(string message)
        {
            // Routes the message through the same logic as the hardware back button, so an open
            // navigator or popup is closed first.
            OnBackButtonPressed();
        }

        /// <summary>
        /// Sets NavigationService reference for the view model
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // Runs on every binding context change, including a change to null, which adds
            // nothing.
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                //Global tapped gesture recognizer
                var sender = new TapGestureRecognizer
                {
                    Command = (BindingContext as FennofenViewModel).TappedCommand
                };
                // The same recognizer is shared by the header and the transparent overlay, so a
                // tap on either runs the view model's TappedCommand.
                _appHeaderView.GestureRecognizers.Add(sender);
                _boxViewHeaderTransparent.GestureRecognizers.Add(sender);
            }

            //Set navigation view model

            if (BindingContext is ListPageViewModel viewModel)
            {
                // Only list pages link the navigator; its view model gets the page's navigation
                // service and the page view model keeps a reference back.
                var listViewModel = _navigationListsView.BindingContext as NavigationListsViewModel;

                if (listViewModel != null)
                {
                    listViewModel.NavigationService = viewModel.NavigationService;
                    viewModel.NavigationListsViewModel = listViewModel;
                }
            }
        }

        /// <summary>
        /// Runs on each layout pass; only a change in width counts as an orientation change.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (Device.RuntimePlatform == "Android")
            {
                // On Android the carousel orientation is switched away and back on every
                // allocation, so it is set to horizontal again after each resize.
                _panelGrid.Orientation = CarouselViewOrientation.Vertical;
                _panelGrid.Orientation = CarouselViewOrientation.Horizontal;
            }

            var oldWidth = _width;
            // An unchanged size returns before anything is stored or recomputed.
            if (Equals(_width, width) && Equals(_height, height))
                return;

            _width = width; _height = height;
            // With a previous width of -1 the new size is stored without treating it as a
            // rotation.
            if (Equals(oldWidth, -1d))
            {
                return;
            }

            // Only a width change triggers the handler: 400x800 to 800x400 calls
            // OnOrientationChanged, while 400x800 to 400x600 only stores the new height.
            if (!Equals(width, oldWidth))
                OnOrientationChanged();
        }

        /// <summary>
        /// async void because it is called as a fire-and-forget handler from OnSizeAllocated.
        /// </summary>
        protected async void OnOrientationChanged()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The strips are shown before the grid cells are resized so they fill their new
                // sizes.
                _leftSafeArea.IsVisible = true;
                _topSafeArea.IsVisible = true;
                _rightSafeArea.IsVisible = true;
                _bottomSafeArea.IsVisible = true;

                var result = await PlatformSpecificUiManipulation.GetSafeArea();

                // Top, left and right take the platform safe-area insets, while the bottom row is
                // always set to 0.
                TopSafeAreaRow.Height = result.Top;
                LeftSafeAreaColumn.Width = result.Left;
                RightSafeAreaColumn.Width = result.Right;
                BottomSafeAreaRow.Height = 0;
            }
            // The navigator width is recalculated for the new size, then the current open or
            // closed state is applied again so its offset matches the new width.
            _navigationListsView.WidthRequest = SizeUtils.CalculateNavigatorWidth();
            //show or hide navigation when orientation changed;
            ShowListNavigationMenu(IsShowListNavigation);
        }

        /// <summary>
        /// Returning true marks the press as handled; the order is navigator, then popups, then the
        /// navigation stack.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Setting the property to false runs ShowListNavigationMenu(false), which slides the
            // navigator away.
            if (IsShowListNavigation)
            {
                IsShowListNavigation = false;
                return true;
            }


            try
            {
                // Any open popup is handled before page navigation.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    // Only popups implementing IFennofenPopup can veto closing. Other popup types are
                    // always popped.
                    var top = PopupNavigation.Instance.PopupStack.LastOrDefault() as IFennofenPopup;
                    if (top != null)
                    {
                        // The top popup may refuse, in which case the press is consumed and the
                        // popup stays.
                        var shouldClose = top.OnClosePopup(true);
                        if (!shouldClose)
                            return true;
                    }
                    // Popping is started on the main thread, directly or by dispatch, and not
                    // awaited.
                    if (MainThread.IsMainThread)
                        PopupNavigation.Instance.PopAsync(true);
                    else
                        Device.InvokeOnMainThreadAsync(() => PopupNavigation.Instance.PopAsync(true));
                    return true;
                }
                // With one page or fewer on the main stack the press is consumed, so the root page
                // is not popped.
                var count = Application.Current.MainPage.Navigation.NavigationStack.Count;

                if (count <= 1)
                {
                    return true;
                }
                else
                {
                    return base.OnBackButtonPressed();
                }
            }
            catch
            {
                // Any exception in the checks above falls back to the default back handling.
                return base.OnBackButtonPressed();
            }
        }


        protected override void OnDisappearing()
        {
            // Mirrors OnAppearing: the header and the navigator's view model are told the page
            // left the screen.
            base.OnDisappearing();
            (_appHeaderView as AppHeaderView).OnDisappearing();
            MessagingCenter.Unsubscribe<string>(this, "LongPressBackEvent");
            _navigationListsView.NavigationListsViewModel.OnDisappearing();

            // Handlers are detached on disappearing and attached again in OnAppearing, so a page
            // that appears again still tracks swipes and position changes.
            _panelGrid.Scrolled -= _panelGrid_Scrolled;
            _panelGrid.PositionSelected -= _panelGrid_PositionSelected;
            // Closes the navigator, so the page comes back with it hidden.
            IsShowListNavigation = false;
        }

        /// <summary>
        /// Must be called once, before the page appears, after the panel, header, placeholder and
        /// background properties are set; canSwipeSwitch controls carousel swiping and the Android
        /// swipe handler.
        /// </summary>
        protected void InitPanels(int firstColumnSize = 1, int secondColumnSize = 1, int thirdColumnSize = 1, bool showAppHeader = true, bool showPageHeader = true, bool canSwipeSwitch = true, bool hasNavigation = true)
        {
            // The top and bottom safe-area row properties start at 0; PageHeaderRow is created
            // here so the ShowPageHeader callback can resize it.
            SafeAreaTopRow = new RowDefinition { Height = 0 };
            AppHeaderRow = new RowDefinition { Height = GridLength.Auto };
            PageHeaderRow = new RowDefinition { Height = GridLength.Auto };
            SafeAreaButtomRow = new RowDefinition { Height = 0 };
            // this is a workaround for a crash where the app crashes when the panel page is set from static to dynamic. importend that SetBingding is between init and after dynamic page is set.
            _topSafeArea.BindingContext = this;
            _bottomSafeArea.BindingContext = this;
            _topSafeArea.SetBinding(BackgroundColorProperty, "SafeAreaTopColor");
            _bottomSafeArea.SetBinding(BackgroundColorProperty, "SafeAreaButtomColor");
            _topSafeArea.BackgroundColor = SafeAreaTopColor;
            _leftSafeArea.BackgroundColor = SafeAreaTopColor;
            _rightSafeArea.BackgroundColor = SafeAreaTopColor;
            _bottomSafeArea.BackgroundColor = SafeAreaTopColor;

            FirstColumn = new ColumnDefinition();
            SecondColumn = new ColumnDefinition();
            ThirdColumn = new ColumnDefinition();


            // A hidden zero-width placeholder keeps HeaderPanel non-null for the grid and the
            // ShowPageHeader callback.
            if (HeaderPanel == null)
            {
                HeaderPanel = new BoxView { WidthRequest = 0, IsVisible = false };
            }

            // Carousel positions index this list, so they count only the panels that were
            // supplied: with FirstPanel null, position 0 shows SecondPanel.
            List<View> carouselViewSource = new List<View>(3);

            if (FirstPanel == null)
            {
                // Missing panels get a hidden zero-width grid so later code, such as the
                // InputTransparent changes in ShowListNavigationMenu, can use them without null
                // checks; these substitutes are not added to the carousel.
                FirstPanel = new ForceGrid { WidthRequest = 0, IsVisible = false };
            }
            else
            {
                carouselViewSource.Add(FirstPanel);
            }

            if (SecondPanel == null)
            {
                SecondPanel = new ForceGrid { WidthRequest = 0, IsVisible = false };
            }
            else
            {
                carouselViewSource.Add(SecondPanel);
            }

            if (ThirdPanel == null)
            {
                ThirdPanel = new ForceGrid { WidthRequest = 0, IsVisible = false };
            }
            else
            {
                carouselViewSource.Add(ThirdPanel);
            }
            if (BackgroundView == null)
            {
                // A transparent default keeps BackgroundView non-null, since it is placed behind
                // the whole content grid.
                BackgroundView = new BoxView { BackgroundColor = Color.Transparent };
            }
            // Set after HeaderPanel and the header rows exist because their callbacks use them.
            ShowAppHeader = showAppHeader;
            ShowPageHeader = showPageHeader;

            _panelGrid = new CarouselViewControl
            {
                ItemsSource = carouselViewSource
            };
            // Keeps the carousel container itself out of the accessibility tree.
            AutomationProperties.SetIsInAccessibleTree(_panelGrid, (false));
            // Attached here for the first appearance; OnAppearing removes and adds it again, so it
            // is attached once.
            _panelGrid.PositionSelected += _panelGrid_PositionSelected;

            if (Device.RuntimePlatform == "Android")
            {
                if (canSwipeSwitch)
                {
                    _panelGrid.Scrolled += _panelGrid_Scrolled;
                }
            }
            // Navigator and its view model come from the container, with the navigator starting
            // hidden at the left edge.
            _navigationListsView = AppContainer.Container.Resolve<NavigationListsView>();
            _navigationListsView.BindingContext = AppContainer.Container.Resolve<NavigationListsViewModel>();
            _navigationListsView.HorizontalOptions = LayoutOptions.Start;
            _menuView.HorizontalOptions = LayoutOptions.End;
            _navigationListsView.IsVisible = false;
            _menuView.IsVisible = false;

            _mainContent = new AbsoluteLayout();
            // Proportional bounds (0, 0, 1, 1) with all flags make each child fill the overlay;
            // later children lie on top, so the transparent box covers the placeholder and the
            // carousel.
            _mainContent.Children.Add(_panelGrid,
                   new Rectangle(0, 0, 1, 1),
                   AbsoluteLayoutFlags.All);
            if (PlaceHolder != null)
            {
                _mainContent.Children.Add(PlaceHolder,
                   new Rectangle(0, 0, 1, 1),
                   AbsoluteLayoutFlags.All);
            }


            _mainContent.Children.Add(_boxViewHeaderTransparent,
                  new Rectangle(0, 0, 1, 1),
                  AbsoluteLayoutFlags.All);

            // Three rows: app header (Auto), page header (Auto) and the main content (Star);
            // BackgroundView spans all three behind the rest.
            _contentGrid = new ForceGrid
            {
                RowDefinitions =
                {
                  AppHeaderRow,
                  PageHeaderRow,
                  new RowDefinition { Height = GridLength.Star }
                },
                Children = { BackgroundView, _appHeaderView, HeaderPanel, _mainContent },
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(BackgroundView, 0);
            Grid.SetRowSpan(BackgroundView, 3);
            Grid.SetRow(_appHeaderView, 0);
            Grid.SetRow(HeaderPanel, 1);
            Grid.SetRow(_mainContent, 2);
            Grid.SetColumn(FirstPanel, 0);
            Grid.SetColumn(SecondPanel, 1);
            Grid.SetColumn(ThirdPanel, 2);
            // Navigator and content grid share a single cell; ShowListNavigationMenu slides the
            // content grid right by the navigator's width to reveal it.
            var contentAndNavigationPanel = new ForceGrid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                },
                Children = { _navigationListsView, _contentGrid }
            }.Row(1, 1).Col(1, 1);

            // The outer grid is 3x3 with zero-size edge rows and columns for the safe-area strips;
            // on iOS OnOrientationChanged sets them to the real insets.
            TopSafeAreaRow = new RowDefinition { Height = 0 };
            BottomSafeAreaRow = new RowDefinition { Height = 0 };
            LeftSafeAreaColumn = new ColumnDefinition { Width = 0 };
            RightSafeAreaColumn = new ColumnDefinition { Width = 0 };
            var col = new ForceGrid()
            {
                RowDefinitions =
                {
                    TopSafeAreaRow,
                   new RowDefinition { Height = GridLength.Star },
                   BottomSafeAreaRow
                },
                ColumnDefinitions =
                {
                    LeftSafeAreaColumn,
                    new ColumnDefinition { Width = GridLength.Star },
                    RightSafeAreaColumn
                },
                Children =
                {
                  _topSafeArea,
                  contentAndNavigationPanel, _bottomSafeArea, _leftSafeArea, _rightSafeArea
                }

            };
            // Top and bottom strips span all three columns; the side strips span all three rows.
            Grid.SetRow(_topSafeArea, 0);
            Grid.SetColumn(_topSafeArea, 0);
            Grid.SetColumnSpan(_topSafeArea, 3);

            Grid.SetRow(_leftSafeArea, 0);
            Grid.SetColumn(_leftSafeArea, 0);
            Grid.SetRowSpan(_leftSafeArea, 3);

            Grid.SetRow(_rightSafeArea, 0);
            Grid.SetColumn(_rightSafeArea, 2);
            Grid.SetRowSpan(_rightSafeArea, 3);

            Grid.SetRow(_bottomSafeArea, 2);
            Grid.SetColumn(_bottomSafeArea, 0);
            Grid.SetColumnSpan(_bottomSafeArea, 3);

            Grid.SetRow(_bottomSafeArea, 2);
            Grid.SetRow(_menuView, 0);
            Grid.SetRowSpan(_menuView, 3);

            // Strips stay hidden until OnOrientationChanged shows them on iOS.
            _leftSafeArea.IsVisible = false;
            _topSafeArea.IsVisible = false;
            _rightSafeArea.IsVisible = false;
            _bottomSafeArea.IsVisible = false;

            _panelState = PanelState.All;
            Content = col;

            // Unset colors fall back to the header background on top and the page background at
            // the bottom; the bindings above pass them on to the strips.
            if (SafeAreaTopColor == Color.Default && _appHeaderView != null)
            {
                SafeAreaTopColor = _appHeaderView.BackgroundColor;
            }

            if (SafeAreaButtomColor == Color.Default)
            {
                SafeAreaButtomColor = BackgroundColor;
            }

            // OnAppearing reads this to decide whether to attach the Android Scrolled handler
            // again.
            _panelGrid.IsSwipeEnabled = canSwipeSwitch;
        }


        /// <summary>
        /// Treats a drag between 30 and 99, both limits excluded, as switching panels and updates
        /// the view-model flags without moving the carousel. Example: NewValue 50, direction Right
        /// at position 1 selects the first panel; direction Left at position 1 selects the third;
        /// values of 30 or 99 do nothing.
        /// </summary>
        private void _panelGrid_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (e.NewValue > 30 && e.NewValue < 99)
            {

                if (e.Direction == ScrollDirection.Right)
                {
                    switch (_panelGrid.Position)
                    {
                        case 1:
                            ShowOnlyFirstPanelCommand(false);
                            break;
                        case 2:
                            ShowOnlySecondPanelCommand(false);
                            break;
                    }
                }
                else if (e.Direction == ScrollDirection.Left)
                {
                    switch (_panelGrid.Position)
                    {
                        case 0:
                            ShowOnlySecondPanelCommand(false);
                            break;
                        case 1:
                            ShowOnlyThirdPanelCommand(false);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A settled carousel position updates the view-model flags and sets the carousel position
        /// through the matching ShowOnly method; positions other than 0, 1 or 2 are ignored.
        /// </summary>
        private void _panelGrid_PositionSelected(object sender, PositionSelectedEventArgs e)
        {
            if (e.NewValue == 0)
            {
                ShowOnlyFirstPanelCommand(true);
            }
            else if (e.NewValue == 1)
            {
                ShowOnlySecondPanelCommand(true);
            }
            else if (e.NewValue == 2)
            {
                ShowOnlyThirdPanelCommand(true);
            }

        }

        /// <summary>
        /// The null check covers property callbacks that fire before InitPanels has created the
        /// carousel.
        /// </summary>
        public void ShowOnlyFirstPanel()
        {
            if (_panelGrid == null)
            {
                return;
            }

            _panelState = PanelState.FirstPanel;
            _panelGrid.Position = 0;
        }

        public void ShowOnlySecondPanel()
        {
            if (_panelGrid == null)
            {
                return;
            }

            _panelState = PanelState.SecondPanel;
            _panelGrid.Position = 1;
        }

        public void ShowOnlyThirdPanel()
        {
            if (_panelGrid == null)
            {
                return;
            }
            _panelState = PanelState.ThirdPanel;
            _panelGrid.Position = 2;
        }

        /// <summary>
        /// Opening makes the navigator and overlay visible and blocks input to the panels before
        /// the slide; closing slides first and hides them only after both animations finish.
        /// Example: with a navigator WidthRequest of 300, opening moves the content grid to x 300
        /// and the navigator to 0; closing moves the navigator to -300 and the content back to 0.
        /// </summary>
        public async Task ShowListNavigationMenu(bool shouldShowNavigationMenu)
        {

            if (shouldShowNavigationMenu)
            {
                _navigationListsView.IsVisible = true;
                _boxViewHeaderTransparent.IsVisible = true;
                FirstPanel.InputTransparent = true;
                SecondPanel.InputTransparent = true;
                ThirdPanel.InputTransparent = true;
                await Task.WhenAll(
                    _navigationListsView.TranslateTo(0, 0, 250, Easing.SinInOut),
                    _contentGrid.TranslateTo(_navigationListsView.WidthRequest, 0, 250, Easing.SinInOut)
                  );


            }
            else
            {
                await Task.WhenAll(
                    _navigationListsView.TranslateTo(_navigationListsView.WidthRequest * -1, 0, 250, Easing.SinInOut),

                    _contentGrid.TranslateTo(0, 0, 250, Easing.SinInOut)

                  );

                _boxViewHeaderTransparent.IsVisible = false;
                FirstPanel.InputTransparent = false;
                SecondPanel.InputTransparent = false;
                ThirdPanel.InputTransparent = false;
                _navigationListsView.IsVisible = false;

            }

        }
        /// <summary>
        /// BindingContext must be a FennofenViewModel here; any other non-null type throws on the cast.
        /// Exactly one of the three flags ends up true.
        /// </summary>
        private void ShowOnlyFirstPanelCommand(bool switchedWithButton)
        {
            // Without a binding context the call does nothing, not even hiding the keyboard.
            if (BindingContext == null)
                return;

            // The keyboard is hidden before switching so it does not stay over the new panel.
            DependencyService.Get<IKeyboardHelper>()?.HideKeyboard();

            var bindingContext = (FennofenViewModel)BindingContext;
            bindingContext.ShouldShowOnlyFirstPanel = true;
            bindingContext.ShouldShowOnlySecondPanel = false;
            bindingContext.ShouldShowOnlyThirdPanel = false;

            // True when called from a settled carousel position, so the carousel is also moved;
            // swipe calls pass false and only update the flags.
            if (switchedWithButton)
            {
                ShowOnlyFirstPanel();
            }
        }

        private void ShowOnlySecondPanelCommand(bool switchedWithButton)
        {
            if (BindingContext == null)
                return;

            DependencyService.Get<IKeyboardHelper>()?.HideKeyboard();
            // Same steps as the first-panel command, with the second flag set.
            var bindingContext = (FennofenViewModel)BindingContext;
            bindingContext.ShouldShowOnlyFirstPanel = false;
            bindingContext.ShouldShowOnlySecondPanel = true;
            bindingContext.ShouldShowOnlyThirdPanel = false;

            if (switchedWithButton)
            {
                ShowOnlySecondPanel();
            }
        }

        private void ShowOnlyThirdPanelCommand(bool switchedWithButton)
        {
            if (BindingContext == null)
                return;
            DependencyService.Get<IKeyboardHelper>()?.HideKeyboard();

            // Same steps as the first-panel command, with the third flag set.
            var bindingContext = (FennofenViewModel)BindingContext;
            bindingContext.ShouldShowOnlyFirstPanel = false;
            bindingContext.ShouldShowOnlySecondPanel = false;
            bindingContext.ShouldShowOnlyThirdPanel = true;

            if (switchedWithButton)
            {
                ShowOnlyThirdPanel();
            }
        }

        /// <summary>
        /// Values stored in _panelState: All after InitPanels, or the panel a ShowOnly method last
        /// selected.
        /// </summary>
        public enum PanelState
        {
            None,
            All,
            FirstPanel,
            SecondPanel,
            ThirdPanel
        }
    }
}
