/*
 * Hosts the list screen: construction sets up panels and hides the navigation bar, a
 * binding-context change captures the view model, and appearing and disappearing attach and detach
 * the view model's logo-animation event, which is forwarded to the header view. ReferenceCounter
 * tracks both the page and its binding context.
 */
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using VelbeRa.Fennofen.Forms.Services;
using VelbeRa.Fennofen.Forms.UI.Layouts.Templates;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListPage : PanelPage
    {
        /// <summary>
        /// The default binding mode is two-way, so values set on the page are pushed back to the
        /// bound source.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(ListPage), null, BindingMode.TwoWay);
        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }
        private ListPageViewModel _listPageViewModel;
        public ListPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            InitPanels(1, 0, 0, true, true, false, true);
            ReferenceCounter.Add(this);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                // The as cast leaves the field null when the context has another type, and
                // OnAppearing dereferences it, so a ListPageViewModel must be bound before the
                // page appears.
                _listPageViewModel = BindingContext as ListPageViewModel;
                ReferenceCounter.Add(BindingContext);
            }
        }

        protected override void OnAppearing()
        {
            DependencyService.Get<IStatusBarStyleManager>()?.SetTheme();
            base.OnAppearing();
            // The handler is removed again in OnDisappearing, so the view model keeps no handler
            // to the page while it is hidden.
            _listPageViewModel.InitLogoAnimation += InitLogoAnimation;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (_appHeaderView as Layouts.PartialView.AppHeaderView).OnDisappearing();
            _listPageViewModel.InitLogoAnimation -= InitLogoAnimation;
        }

        private void InitLogoAnimation()
        {
            (_appHeaderView as Layouts.PartialView.AppHeaderView)?.InitLogoAnimation();
        }
    }

}
