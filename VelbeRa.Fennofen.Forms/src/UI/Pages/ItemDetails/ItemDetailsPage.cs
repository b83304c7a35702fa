/*
 * Code-behind for an item details page. It keeps the view model taken from the binding context.
 * While IsBusy is true it runs a fade animation and disables the header and main content. It
 * slides a navigation drawer in and out alongside the content grid when the model's
 * IsShowListNavigation changes. Width changes after the first layout pass recalculate the carousel
 * and drawer width, OnAppearing subscribes to model events that OnDisappearing removes again, and
 * the back button closes the topmost popup before asking the model to navigate back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DryIoc;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using VelbeRa.Controls.CarouselView;
using VelbeRa.Controls.Utils;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using VelbeRa.Fennofen.Forms.Services;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;
using Xamarin.Forms.Xaml;

// ReSharper disable PossibleNullReferenceException

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailsPage
    {
        /// <summary>
        /// -1 means no size has been allocated yet, and OnSizeAllocated uses it to skip the first
        /// layout pass.
        /// </summary>
        private double _width = -1, _height = -1;
        private ItemDetailsPageViewModel _model;
        /// <summary>
        /// Resolved from the container on every access, not cached.
        /// </summary>
        private IUiManipulation PlatformSpecificUiManipulation => AppContainer.Container.Resolve<IUiManipulation>();
        /// <summary>
        /// Created on the first change of IsBusy to true and reused by later busy periods.
        /// </summary>
        private VelbeRa.Controls.Utils.FadeInAnimator? _fadeInAnimator;

        /// <summary>
        /// Bindable property for IsBusy
        /// </summary>
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(ItemDetailsPage), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnIsBusyChanged);

        /// <summary>
        /// The current IsBusy state
        /// </summary>
        public bool IsBusy
        {
            get => (bool) GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public ItemDetailsPage()
        {
            try
            {
                // Any exception from XAML inflation or the width calculation is written to the
                // console and rethrown, so construction still fails.
                InitializeComponent();

                navDrawer.WidthRequest = global::VelbeRa.Controls.Utils.SizeUtils.SizeUtils.CalculateNavigatorWidth();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            // UpdateSafeArea is async void, so the constructor does not wait for the insets to be
            // applied.
            UpdateSafeArea();

            // Registers the page for memory diagnostics.
            ReferenceCounter.Add(this);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context keeps the previous _model, and a context of another type makes the
            // cast throw.
            if (BindingContext != null)
            {
                // Add new biondingcontext to memory analization
                ReferenceCounter.Add(BindingContext);

                // Store the model...
                _model = (ItemDetailsPageViewModel) BindingContext;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Holds the previous width for the comparisons below. Example: the first call with 400
            // stores 400 and returns; a rotation to 800 then differs from 400 and refreshes the
            // layout; a height-only change is stored but does nothing.
            var currWidth = _width;

            base.OnSizeAllocated(width, height);

            if (_width.Equals(width) && _height.Equals(height))
            {
                return;
            }

            _width = width;
            _height = height;

            if (currWidth.Equals(-1))
            {
                return;
            }

            if (!width.Equals(currWidth))
            {
                // First let the carousel recalculate...
                UpdateCarouselView();
                // Restores the stored carousel position after the recalculation.
                carouselView.Position = _model.CarouselPosition;

                navDrawer.WidthRequest = global::VelbeRa.Controls.Utils.SizeUtils.SizeUtils.CalculateNavigatorWidth();

                // Re-runs the drawer layout with the new WidthRequest; the returned task is not
                // awaited.
                ShowListNavigationMenu();
            }
        }

        private static void OnIsBusyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var page = bindable as ItemDetailsPage;

            // Ignores other bindable types and non-bool values.
            if (page is null || !(newValue is bool))
            {
                return;
            }

            var isBusy = (bool)newValue;

            // If busy, start the animation
            if (isBusy)
            {
                if (page._fadeInAnimator is null)
                {
                    // The animator fades the header and main content in turn.
                    page._fadeInAnimator = new FadeInAnimator(new View[] { page.HeaderView, page.MainContent })
                    {
                        AnimationInterval = 500,
                        HighestOpacity = 1d
                    };
                }

                page._fadeInAnimator.Start();
            }
            // If not busy, stop the animation
            else
            {
                page._fadeInAnimator?.Stop();
            }

            // Both views stay disabled for the whole busy period, so no input reaches them while
            // it lasts.
            page.HeaderView.IsEnabled = page.MainContent.IsEnabled = !isBusy;
        }

        /// <summary>
        /// When the page has a safe area, set the padding of the page to that value
        /// </summary>
        private async void UpdateSafeArea()
        {
            // Safe area insets are applied only on iOS, with each view awaited in turn. The value
            // returned for MainContent supplies its bottom padding and the height of the top row.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await PlatformSpecificUiManipulation.SetPageHeaderThickness(toolBarView);
                await PlatformSpecificUiManipulation.SetPageHeaderThickness(navDrawer);
                await PlatformSpecificUiManipulation.SetPageHeaderThickness(HeaderView);

                var safeArea = await PlatformSpecificUiManipulation.SetPageHeaderThickness(MainContent);
            
                MainContent.Padding = new Thickness(0, 0, 0, safeArea.Bottom);

                topSafeArea.HeightRequest = safeArea.Top;

                topRow.Height = safeArea.Top;

                navDrawer.Padding = new Thickness(0, -6, 0, 0);
            }

            // These margins are applied on every platform, after the iOS block.
            toolBarView.Margin = new Thickness(0, -7, 0, 0);
            navDrawer.Margin = new Thickness(0, -6, 0, 0);
        }

        /// <summary>
        /// When the orientation changes...
        /// </summary>
        private void UpdateCarouselView()
        {
            UpdateSafeArea();

            if (Device.RuntimePlatform == Device.Android)
            {
                // Switching to Vertical and back to Horizontal on Android makes the carousel lay
                // out again for the new width, ending horizontal.
                carouselView.Orientation = CarouselViewOrientation.Vertical;
                carouselView.Orientation = CarouselViewOrientation.Horizontal;
            }
        }
        
        /// <summary>
        /// When the page appears...
        /// </summary>
        protected override async void OnAppearing()
        {
            // Start the busy animation when busy...
            if (IsBusy)
            {
                // Restarts the animation that OnDisappearing stopped.
                _fadeInAnimator?.Start();
            }

            DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);

            base.OnAppearing();

            // _model must already come from the binding context, or this line throws.
            carouselView.Position = _model.CarouselPosition;

            toolBarView.OnAppearing();

            // These handlers are removed in OnDisappearing, so each appear/disappear pair adds and
            // removes exactly one of each.
            _model.PropertyChanged += Model_PropertyChanged;
            _model.InitLogoAnimation += InitLogoAnimation;

            // Hides the drawer and moves it off-screen to the left by its own width.
            await InitNav();
        }

        private void InitLogoAnimation()
        {
            // The as-cast gives null for any other context type, and the null-conditional call
            // then skips the animation.
            var vm = toolBarView.LogoIndicatorView.BindingContext as LogoViewModel;

            vm?.InitAnimation();

        }

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsShowListNavigation changes move the drawer, and the task is not awaited.
            if (e.PropertyName.Equals(nameof(_model.IsShowListNavigation)))
            {
                ShowListNavigationMenu();
            }
        }

        /// <summary>
        /// When the page is no longer shown...
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            toolBarView.OnDisappearing();
            var vm = toolBarView.LogoIndicatorView.BindingContext as LogoViewModel;
            vm.OnDisappearing();


            // Passing true collapses the drawer whatever the model flag says, so the page leaves
            // with its content accepting input again.
            ShowListNavigationMenu(true);

            _model.PropertyChanged -= Model_PropertyChanged;
            _model.InitLogoAnimation -= InitLogoAnimation;

            // Stop the busy animation...
            _fadeInAnimator?.Stop();
        }

        private void Stepwise_OnComplite(object sender, EventArgs e)
        {
            // Passes false, where the back button handler passes true.
            _model.NavigateBack(false);
        }

        private void PositionSelected(object sender, PositionSelectedEventArgs e)
        {
            // The pattern check ignores a missing or different context. The stored position is
            // what OnAppearing and size changes restore.
            if (BindingContext is ItemDetailsPageViewModel model)
            {
                model.CarouselPosition = e.NewValue;
            }
        }

        private async Task ShowListNavigationMenu(bool overrideCollapse = false)
        {
            // Open branch: the drawer is shown before it moves so the slide is visible.
            // MainContent ignores input and the header box is shown. Both views translate over 250
            // in parallel. Example: with a width of 300 the drawer goes from -300 to 0 and the
            // content grid from 0 to 300.
            if (_model is not null && _model.IsShowListNavigation && !overrideCollapse)
            {
                navDrawer.IsVisible = true;

                MainContent.InputTransparent = true;
                BoxViewHeader.IsVisible = true;
                
                await Task.WhenAll(
                    navDrawer.TranslateTo(0, 0, 250, Easing.SinInOut),
                    contentGrid.TranslateTo(navDrawer.WidthRequest, 0, 250, Easing.SinInOut));
            }
            else
            {
                // Close branch: input is restored and the drawer hidden only after both
                // translations finish.
                BoxViewHeader.IsVisible = false;

                await Task.WhenAll(
                    navDrawer.TranslateTo(navDrawer.WidthRequest * -1, 0, 250, Easing.SinInOut),
                    contentGrid.TranslateTo(0, 0, 250, Easing.SinInOut));

                MainContent.InputTransparent = false;

                navDrawer.IsVisible = false;
            }
        }
        
        private async Task InitNav()
        {
            navDrawer.IsVisible = false;
            
            // The drawer is already invisible while it moves to its off-screen start position.
            await navDrawer.TranslateTo(navDrawer.WidthRequest * -1, 0, 1000, Easing.SinInOut);
            
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // While a popup is open, back closes the popup instead of the page.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    var last = PopupNavigation.Instance.PopupStack.LastOrDefault();

                    if (last is IFennofenPopup obj)
                    {
                        // An IFennofenPopup can refuse to close by returning false, and the back
                        // press is still reported as handled.
                        if (!obj.OnClosePopup(true))
                        {
                            return true;
                        }
                    }

                    // PopAsync is started without awaiting and is marshalled to the main thread
                    // when called from another thread.
                    if (MainThread.IsMainThread)
                    {
                        // ReSharper disable once AssignmentIsFullyDiscarded
                        _ = PopupNavigation.Instance.PopAsync(true);
                    }
                    else
                    {
                        _ = Device.InvokeOnMainThreadAsync(() => PopupNavigation.Instance.PopAsync(true));
                    }

                    // Returning true tells the platform the back press was handled.
                    return true;
                }
                else
                {
                    // Page navigation is left to the model, so the default back behaviour never
                    // runs here.
                    _model.NavigateBack(true);
                    return true;
                }
            }
            catch
            {
                // Any exception falls back to the default back behaviour.
                return base.OnBackButtonPressed();
            }
        }
    }
}
