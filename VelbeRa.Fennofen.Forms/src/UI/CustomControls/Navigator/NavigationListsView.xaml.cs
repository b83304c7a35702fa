/*
 * Code-behind for a navigation view that reads its settings from a NavigationListsViewModel
 * binding context. It copies the model's caching strategy onto the list view, and on the first
 * layout pass it builds a breadcrumbs control from the model's workspace, list name, id and tap
 * commands.
 */
using System;

using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationListsView
    {
        /// <summary>
        /// Null when the binding context is unset or of another type.
        /// </summary>
        public NavigationListsViewModel NavigationListsViewModel => BindingContext as NavigationListsViewModel;

        public NavigationListsView()
        {
            InitializeComponent();

            Xamarin.Forms.DebugRainbows.DebugRainbow.SetIsDebug(this, Common.PersistentAppContext.EnableDebugRainbow);

            LayoutChanged += OnLayoutChanged;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is NavigationListsViewModel navigationListsViewModel)
            {
                // Runs on every context change, and only if ListViewNavigation exists.
                ListViewNavigation?.GetType().GetProperty("CachingStrategy").SetValue(ListViewNavigation, navigationListsViewModel.CachingStrategy);
            }
        }

        private void OnLayoutChanged(object sender, EventArgs e)
        {
            // Unsubscribing first means breadcrumbs are built at most once; if the model is null
            // at that moment, they are never built.
            LayoutChanged -= OnLayoutChanged;

            if (NavigationListsViewModel != null)
            {
                NavigatorBreadcrumbsContentView.Content = new NavigatorBreadcrumbs
                {
                    Workspace = NavigationListsViewModel.Workspace,
                    ListName = NavigationListsViewModel.ListName,
                    ListId = NavigationListsViewModel.NavigatorBreadcrumbsListId,
                    LogoTappedCommand = NavigationListsViewModel.LogoTappedCommand,
                    ListNameTappedCommand = NavigationListsViewModel.ListNameTappedCommand,
                    WorkspaceNameTappedCommand = NavigationListsViewModel.WorkspaceNameTappedCommand,
                };
            }
        }
    }
}
