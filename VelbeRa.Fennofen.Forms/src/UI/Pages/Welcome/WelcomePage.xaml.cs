/*
 * Welcome page that takes its grid's children off while hidden and puts them back when shown
 * again. OnDisappearing copies MainGrid's children into a cached list and clears the grid.
 * OnAppearing, if that list has entries, clears the grid and re-adds them in the same order.
 * Destroy empties the cache and drops it. The page and each non-null binding context are
 * registered with the memory reference counter.
 */
#pragma warning disable xamls

using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.Services;
using VelbeRa.Fennofen.Forms.UI.Layouts.PartialView;
using VelbeRa.Fennofen.Forms.UI.Layouts.Templates;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.DebugRainbows;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.Welcome
{
    /// <summary>
    /// Represents a platform independent welcome page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : PanelPage, IDestructible
    {
        #region Private fields

        /// <summary>
        /// The cached MainGrid children when user navigates away
        /// </summary>
        private List<View> _mainGridChildren = new List<View>();

        #endregion

        #region Constructors

        public WelcomePage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Panels are set up without a page header.
            InitPanels(showPageHeader: false);
            ShouldShowOnlyFirstPanel = true;

            MemoryDiagnostics.ReferenceCounter.Add(this);
        }

        #endregion

        #region Overriden methods

        protected override void OnAppearing()
        {
            // On first appearance the cache is empty, so the grid keeps what the XAML built;
            // clearing first stops children from being added twice.
            if(_mainGridChildren.Count > 0)
            {
                MainGrid.Children.Clear();

                foreach (var child in _mainGridChildren)
                    MainGrid.Children.Add(child);
            }

            // Reapplied on each appearance, so a change to the setting made while the page was
            // hidden takes effect here.
            DebugRainbow.SetIsDebug(this, PersistentAppContext.EnableDebugRainbow);

            DependencyService.Get<IStatusBarStyleManager>()?.SetTheme();

            base.OnAppearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context is not counted.
            if (BindingContext != null)
                MemoryDiagnostics.ReferenceCounter.Add(BindingContext);
        }

        #endregion

        #region Event Listener

        private void OnTapped(object sender, EventArgs e)
        {
            // Assumes the binding context is a FennofenViewModel; any other context makes viewModel
            // null and the property access throws.
            var viewModel = (BindingContext as FennofenViewModel);
            // A tap only closes the list navigation when it is open; otherwise it does nothing.
            if (viewModel.IsShowListNavigation)
            {
                viewModel.IsShowListNavigation = false;
            }
        }

        #endregion

        #region Overriden methods

        protected override void OnDisappearing()
        {
            // ToList makes a separate list, so clearing the grid afterwards leaves the cache
            // intact.
            base.OnDisappearing();

            (_appHeaderView as AppHeaderView).OnDisappearing();

            //store the children on the MainGrid
            _mainGridChildren = MainGrid.Children.ToList();

            //and remove them for now
            MainGrid.Children.Clear();
        }

        public void Destroy()
        {
            // A second call to Destroy returns here.
            if (_mainGridChildren == null)
                return;

            _mainGridChildren.Clear();
            _mainGridChildren = null;
        }

        #endregion
    }
}
