/*
 * Backs a popup that lists tab items with alternating row colours. When a tab is tapped, it stores
 * that item in SelectedTab and closes the topmost popup. Initialize must run first, because it
 * supplies the collection that the row colouring walks.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using VelbeRa.Controls.TabView;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using MoreLinq;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Popups.TabsPopup
{
    public class TabsPopupViewModel : BasePopupViewModel
    {
        private ObservableCollection<TabItem> _itemSource;

        public ObservableCollection<TabItem> ItemSource
        {
            get => _itemSource;
            set => SetProperty(ref _itemSource,value);
        }

        public TabItem SelectedTab;

        public ICommand OnTabSelected { get; }

        public TabsPopupViewModel(INavigationService navigationService, IDialogService dialogService, IAnalytics analytics, ErrorCatcher errorCatcher) : base(navigationService, dialogService, analytics, errorCatcher)
        {
            OnTabSelected = new ErrorCommandAsync(OnTabClicked);
        }

        public void Initialize(ObservableCollection<TabItem> tabs)
        {
            ItemSource = tabs;
            SetCellBackground();
        }

        private async Task OnTabClicked(object obj)
        {
            // If the command parameter is not a TabItem, SelectedTab becomes null, but the popup
            // still closes.
            SelectedTab = obj as TabItem;
            await PopupNavigation.Instance.PopAsync();
        }

        private void SetCellBackground()
        {
            // Even indexes take the "ShadesOfGray7" resource colour and odd ones white, so indexes
            // 0, 1, 2 come out gray, white, gray.
            ItemSource.ForEach((item, index) => item.CellBackgroundColor = index % 2 == 0 ? (Color) Application.Current.Resources["ShadesOfGray7"] : Color.White);
        }
    }
}
