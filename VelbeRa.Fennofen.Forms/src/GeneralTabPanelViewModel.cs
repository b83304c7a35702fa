/*
 * Keeps the tabs of an item details step in step with one another. The tab collection arrives
 * through InitializeAsync. After that, calls refresh each tab's own view model, pass page
 * lifecycle events and destruction on to the tabs, and copy the child item count of the current
 * child-list tab into ChildItemsCounter. Refresh starts every tab's refresh from a lazily built
 * task sequence and awaits them together inside the error catcher. Switching to a child-list tab
 * recounts its items without refreshing its model. The lifecycle methods and Destroy return early
 * when Tabs is null, while the other methods read Tabs without a null check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MoreLinq;
using Prism.AppModel;
using Prism.Navigation;
using VelbeRa.Controls.Mvvm;
using VelbeRa.Controls.TabView;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList;
using Xamarin.Forms;

namespace
    VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Overview
{
    public class GeneralTabPanelViewModel : BaseViewModel, IStepAccessor,
        IInitializeModel, IRefreshable
    {
        #region Fields
        private readonly IAnalytics _analytics;
        private readonly IFeatureChecker _featureChecker;
        private readonly ErrorCatcher _errorCatcher;

        private ObservableCollection<TabItem> _tabs;
        private StepItemViewModel _step;
        #endregion

        #region Properties
        /// <summary>
        /// Starts empty, so bound text shows blank until a count has been read.
        /// </summary>
        private string _childItemsCounter = string.Empty;
        public ICommand SwitchTabCommand { get; }
        public GeneralTabPanelViewModel(IAnalytics analytics, 
            IFeatureChecker featureChecker, ErrorCatcher errorCatcher)
        {
            _analytics = analytics;
            _featureChecker = featureChecker;
            _errorCatcher = errorCatcher;
            // The command is typed by TabItem, so its parameter is the tab being switched to.
            SwitchTabCommand = new ErrorCommandAsync<TabItem>(SwitchTab);
        }
        public ObservableCollection<TabItem> Tabs
        {
            get => _tabs;
            set => SetProperty(ref _tabs, value);
        }
        public StepItemViewModel Step
        {
            get => _step;
            set => SetProperty(ref _step, value);
        }

        public string ChildItemsCounter
        {
            get => _childItemsCounter;
            set => SetProperty(ref _childItemsCounter, value);
        }

        /// <summary>
        /// The first tab that is not hidden, which is not the same test as IsCurrent used
        /// elsewhere; null when every tab is hidden or the list is empty.
        /// </summary>
        public TabItem CurrentTab => Tabs.FirstOrDefault(t => !t.IsHidden);
        #endregion

        #region Commands and methods

        public Task InitializeAsync(object parameter)
        {
            // The as cast leaves Tabs null when the parameter is anything other than an
            // ObservableCollection<TabItem>.
            Tabs = parameter as ObservableCollection<TabItem>;
            return Task.CompletedTask;
        }
        public Task Refresh(bool fetchFromServer, Item newItem = null)
        {
            return _errorCatcher.WrapAsync(async () =>
            {
                // Every tab's refresh is started and all of them are awaited together. On an empty
                // tab list nothing runs and the call completes.
                await Task.WhenAll(RefreshTabTasks(fetchFromServer, newItem));
            });
        }

        public async Task RefreshChildTabByChildListId(int childListId)
        {

            // Only tabs whose content's binding context is a ChildListViewModel are kept; tabs
            // without content drop out through the null-conditional.
            var childTabs = Tabs.Where(t => t.Content?.BindingContext is ChildListViewModel)
                .Select(t => t.Content.BindingContext).Cast<ChildListViewModel>();
            // The first child list whose navigation request has the matching list id is used; when
            // none matches, the method does nothing.
            var childTab = childTabs.FirstOrDefault(t => t.NavigationRequest.TabModel.ListId == childListId);
            if (childTab != null)
            {
                // The refresh is awaited before the count is read.
                await childTab.Refresh(false);
                // The tab item is found again by comparing its header text to the view model's tab
                // name without regard to case, so "Tasks" matches "tasks".
                var childTabItem = Tabs.FirstOrDefault(t => t.HeaderText.Equals(childTab.TabName, StringComparison.OrdinalIgnoreCase));

                if (childTabItem != null)
                {
                    // The count is stored as text in the subheader, so 3 becomes "3".
                    childTabItem.SubHeaderText = (await childTab.GetChildItemsCount()).ToString();
                }

                // Only the current tab's count is copied into ChildItemsCounter, so refreshing a
                // child tab in the background leaves the counter unchanged.
                if (childTabItem != null && childTabItem.IsCurrent)
                {
                    ChildItemsCounter = childTabItem.SubHeaderText;
                }
            }
        }
        public void UpdateChildTabsParentItem(Item item)
        {
            // OfType drops null contexts and every view model that is not a child list.
            var tabs = Tabs.Select(tab => tab.Content?.BindingContext).OfType<ChildListViewModel>();
            var currentContextItem = CurrentTab.Content.BindingContext;
            tabs.ForEach(tab =>
            {
                tab.UpdateParentItem(item);
            });
        }

        public async Task RefreshChildItemCount()
        {
            // Selects the tab by IsCurrent; when that tab is not a child list, the counter keeps
            // its old value.
            var childTab = (Tabs.FirstOrDefault(p => p.IsCurrent)?.Content?.BindingContext as ChildListViewModel);
            if (childTab != null)
            {
                var count = await childTab.GetChildItemsCount();
                ChildItemsCounter = count.ToString();
            }
        }
        
        /// <summary>
        /// The iterator is lazy: each RefreshTab call starts when Task.WhenAll enumerates the
        /// sequence, so every tab has started refreshing before any of them is awaited.
        /// </summary>
        private IEnumerable<Task> RefreshTabTasks(bool fetchFromServer, Item newItem = null)
        {
            foreach (var tab in Tabs)
            {
                yield return RefreshTab(tab, fetchFromServer, true, newItem);
            }
        }
        private async Task RefreshTab(TabItem tab, bool fetchFromServer, 
            bool shouldRefreshTab = true, Item newItem = null)
        {
            // A tab's model is refreshed only when its context implements IRefreshable and
            // shouldRefreshTab is true.
            if (tab.Content?.BindingContext is IRefreshable tabModel && shouldRefreshTab)
            {
                await tabModel.Refresh(fetchFromServer, newItem);
            }

            // Tabs that are not current stop here, so only the current tab writes the shared
            // counter and the list page URL.
            if (!tab.IsCurrent)
            {
                return;
            }

            var content = tab.Content?.BindingContext;
            if (content is ChildListViewModel childTab)
            {
                var count = await childTab.GetChildItemsCount();
                ChildItemsCounter = count.ToString();
                // Called after the count has been stored.
                childTab.SetListPageUrl();
            }
        }

        private Task SwitchTab(TabItem tabItem)
        {
            if (tabItem.Content?.BindingContext is ChildListViewModel)
            {
                // shouldRefreshTab is false, so the tab's model is not refreshed; only the count
                // and list page URL are updated, and only when this tab is current.
                return RefreshTab(tabItem, true, false);
            }
            return Task.CompletedTask;
        }
        
        public override void OnDisappearing()
        {
            var tabs = Tabs;
            if (tabs == null)
            {
                return;
            }

            // The binding context and the content view each receive the event when they implement
            // IPageLifecycleAware.
            tabs.ForEach(x =>
            {
                (x.Content.BindingContext as IPageLifecycleAware)?.OnDisappearing();
                (x.Content as IPageLifecycleAware)?.OnDisappearing();
            });
        }

        public override void OnAppearing()
        {
            var tabs = Tabs;
            if (tabs == null)
            {
                return;
            }

            tabs.ForEach(x =>
            {
                (x.Content.BindingContext as IPageLifecycleAware)?.OnAppearing();
                (x.Content as IPageLifecycleAware)?.OnAppearing();
            });
        }

        public override void Destroy()
        {
            // The base class is destroyed before the tabs.
            base.Destroy();

            var tabs = Tabs;
            if (tabs == null)
            {
                return;
            }

            tabs.ForEach(x =>
            {
                // The content view is destroyed only when its binding context is destructible as
                // well; a destructible view whose context is not destructible is skipped.
                if (x.Content.BindingContext is IDestructible destroyable)
                {
                    destroyable.Destroy();
                    if (x.Content is IDestructible contentDestroyable)
                    {
                        contentDestroyable.Destroy();
                    }
                }
            });
        }
        #endregion
    }
}
