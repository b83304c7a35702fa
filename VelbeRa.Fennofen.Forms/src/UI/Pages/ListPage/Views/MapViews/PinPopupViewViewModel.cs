/*
 * Backs a popup that shows several map pins sharing one location. Initialize takes a collection of
 * ListItemViewModel from the navigation parameters and stores it in ListPinsWithSameLocation. It
 * then derives ListHeight from how many items there are, each item's PropertyListHeight and the
 * device idiom. If no collection arrives, the popup is closed and height calculation and base
 * initialization are skipped. NavigateToItemCommand hands a chosen item to NavigateToItemDetails,
 * which navigates to ItemDetailsPageViewModel with that item as its data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MoreLinq;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Views.MapViews
{
    public class PinPopupViewViewModel : BasePopupViewModel
    {
        private List<ItemPropertyViewModel> _properties = new List<ItemPropertyViewModel>();
        private string _listName;
        private Color _headerTextColor;
        private string _title;
        
        public int _propertyListHeight;

        private ObservableCollection<ListItemViewModel> _listPinsWithSameLocation = new ObservableCollection<ListItemViewModel>();
        private ListItemViewModel _item;

        public List<ItemPropertyViewModel> Properties
        {
            get => _properties;
            set => SetProperty(ref _properties, value);
        }

        public string ListName
        {
            get => _listName;
            set => SetProperty(ref _listName, value);
        }

        public Color HeaderTextColor
        {
            get => _headerTextColor;
            set => SetProperty(ref _headerTextColor, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public int PropertyListHeight
        {
            get => _propertyListHeight;
            set => SetProperty(ref _propertyListHeight, value);
        }

        private ListItemViewModel Item
        {
            get => _item;
            set
            {
                _item = value;
                
                Title = _item.Title;
                Properties = _item.Properties;
                ListName = _item.ListName;
                HeaderTextColor = _item.HeaderTextColor;
                PropertyListHeight = _item.PropertyListHeight;
            }
        }

        public ObservableCollection<ListItemViewModel> ListPinsWithSameLocation
        {
            get => _listPinsWithSameLocation;
            set => SetProperty(ref _listPinsWithSameLocation, value);
        }

        public ICommand NavigateToItemCommand { get; set; }

        private List<VelbeRa.Fennofen.Dto.MarkerDTO> _pinsWithSameLocation = new List<VelbeRa.Fennofen.Dto.MarkerDTO>();

        public List<VelbeRa.Fennofen.Dto.MarkerDTO> PinsWithSameLocation
        {
            get => _pinsWithSameLocation;
            set => SetProperty(ref _pinsWithSameLocation, value);
        }

        private int _listHeight;

        public int ListHeight
        {
            get => _listHeight;
            set => SetProperty(ref _listHeight, value);
        }

        public PinPopupViewViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IAnalytics analytics,
            ErrorCatcher errorCatcher
        ) : base(
            navigationService,
            dialogService,
            analytics,
            errorCatcher
        )
        {
            // The command's parameter is the ListItemViewModel it is invoked with, which is
            // forwarded unchanged to NavigateToItemDetails.
            NavigateToItemCommand = new SingleClickCommandAsync<ListItemViewModel>(NavigateToItemDetails);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            // GetData reads the payload as an ObservableCollection of ListItemViewModel; when it
            // yields null, the branch below handles it.
            ListPinsWithSameLocation = parameters.GetData<ObservableCollection<ListItemViewModel>>();
            if (ListPinsWithSameLocation == null)
            {
                // Without a collection there is nothing to size or show, so setup stops here: the
                // popup is closed and neither SetListHeight nor base.Initialize runs.
                PopupOnClosed(true);
                return;
            }
            
            // The height must be computed after ListPinsWithSameLocation is assigned, because
            // SetListHeight iterates it. base.Initialize runs last.
            SetListHeight();
            base.Initialize(parameters);
        }

        public async Task NavigateToItemDetails(ListItemViewModel item)
        {
            // The selected item is passed as the navigation payload for the details page.
            await NavigateTo<ItemDetailsPageViewModel>(item, false);
        }

        /// <summary>
        /// Adds to ListHeight without resetting it first, so the result builds on whatever value
        /// the property already held. An empty collection leaves it unchanged.
        /// </summary>
        private void SetListHeight()
        {
            foreach (ListItemViewModel item in ListPinsWithSameLocation)
            {
                bool isTabletIdiom = Device.Idiom == TargetIdiom.Tablet;
                // On a tablet with exactly two pins, the method returns while handling the first
                // item. For example, heights 30 and 50 give 150 + 30 = 180, and the second item
                // adds nothing.
                if (ListPinsWithSameLocation.Count == 2 && isTabletIdiom)
                {
                    ListHeight += 150 + item.PropertyListHeight;
                    return;
                }

                // In every other case, each item adds a fixed 80 plus its own PropertyListHeight.
                // For example, three items with heights 40, 0 and 20 give 120 + 80 + 100 = 300.
                ListHeight += 80 + item.PropertyListHeight;
            }
        }
    }
}
