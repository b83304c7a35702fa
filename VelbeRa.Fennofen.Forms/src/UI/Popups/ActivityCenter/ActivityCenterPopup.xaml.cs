/*
 * Builds the tab set for an activity popup each time its binding context changes, and on UWP shows
 * a focus button and refocuses it on resize. The four tabs all share one list view instance and
 * differ only by tab type. The same tab collection is handed to both the view model and the tab
 * view. The popup and each non-null binding context are registered with a memory reference
 * counter.
 */
using System;
using System.Collections.ObjectModel;
using LocalizationResources;
using Rg.Plugins.Popup.Pages;
using VelbeRa.Controls.TabView;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using VelbeRa.Fennofen.Forms.UI.Layouts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.ActivityCenter
{
    public partial class ActivityCenterPopup : BasePopup
    {
        private ActivityCenterPopupViewModel _activityCenterPopupViewModel;
        /// <summary>
        /// One list instance is shared by every tab, so switching tabs does not swap in a separate
        /// view.
        /// </summary>
        private readonly ActivityCenterList _activityView = new ActivityCenterList();

        public ActivityCenterPopup()
        {
            InitializeComponent();

            MemoryDiagnostics.ReferenceCounter.Add(this);
        }

        protected override void OnAppearing()
        {
            if (Device.RuntimePlatform == "UWP")
            {
                FocusButton.IsVisible = true;

                // The size handler is removed again in OnDisappearing, so it runs only while the
                // popup is shown.
                SizeChanged += ActivityCenterPopup_SizeChanged;
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (Device.RuntimePlatform == "UWP")
            {
                SizeChanged -= ActivityCenterPopup_SizeChanged;
            }

            base.OnDisappearing();
        }

        private void ActivityCenterPopup_SizeChanged(object sender, EventArgs e)
        {
            // Each size change pulls focus back to this button.
            FocusButton.Focus();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A cleared context is not registered.
            if (BindingContext != null)
            {
                MemoryDiagnostics.ReferenceCounter.Add(BindingContext);
            }

            // A context of any other type gives null here, so the tabs then reach only the tab
            // view.
            _activityCenterPopupViewModel = BindingContext as ActivityCenterPopupViewModel;

            var ongoingTab = new TabItem
                             {
                                 HeaderText = AppResources.Ongoing,
                                 Content = _activityView,
                                 TabType = TabTypes.Ongoing
                             };

            var completedTab = new TabItem
                               {
                                   HeaderText = AppResources.Completed,
                                   Content = _activityView,
                                   TabType = TabTypes.Completed
                               };

            var alertsTab = new TabItem
                            {
                                HeaderText = AppResources.Alerts,
                                Content = _activityView,
                                TabType = TabTypes.Alert
                            };

            var allTab = new TabItem
                         {
                             HeaderText = AppResources.All,
                             Content = _activityView,
                             TabType = TabTypes.All
                         };

            // The order here sets the display order, with All first.
            var tabs = new ObservableCollection<TabItem>
                       {
                           allTab,
                           ongoingTab,
                           completedTab,
                           alertsTab
                       };

            // The view model and the tab view hold the same collection instance, not copies.
            if (_activityCenterPopupViewModel != null) _activityCenterPopupViewModel.TabItems = tabs;
            tabView.ItemSource = tabs;
        }
    }
}
