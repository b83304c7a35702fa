/*
 * Backs one child-list card: it wraps a QuestionChildList, builds a QuestionChildItemViewModel per
 * item, and works out once, at construction, how tall the card and its item grid are. The column
 * count comes from GetDivideFactor, using the scaled screen width and whether the device is a
 * phone, and rows times the tallest item cell sets the heights. EditCommand and
 * CreateChildItemCommand only store the chosen item or list in SelectedItem and SelectedList,
 * which raise change notifications.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details
{
    public class QuestionChildListViewModel : FennofenViewModel
    {
        #region Fields
        private QuestionChildItemViewModel _isEditing;
        private QuestionChildListViewModel _selectedList;
        private bool _canCreate;

        #endregion

        #region Properties
        public Item ParentItem { get; set; }
        public QuestionChildList List { get; set; }
        public ObservableCollection<QuestionChildItemViewModel> Items { get; private set; }
        public string Title => List.Title;
        /// <summary>
        /// ListHeight and ContainerHeight raise no change notification; CalculateCellHeight sets
        /// them once and they do not follow later changes to Items.
        /// </summary>
        public int ListHeight { get; set; }
        public int ContainerHeight { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand CreateChildItemCommand { get; }
        public int ListId => List.ListId;
        public string AutomationId => "AutomationId_QuestionDetail_CreateChildItemButton_" + Title;
        public bool CanCreateChildItem
        {
            get { return _canCreate; }
            set { SetProperty(ref _canCreate, value); }
        }

        public QuestionChildItemViewModel SelectedItem
        {
            get { return _isEditing; }
            // Raises PropertyChanged even when the same item is set again.
            private set
            {
                _isEditing = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        public QuestionChildListViewModel SelectedList
        {
            get { return _selectedList; }
            private set
            {
                _selectedList = value;
                RaisePropertyChanged(nameof(SelectedList));
            }
        }
        #endregion

        #region Constructor
        public QuestionChildListViewModel(QuestionChildList list, bool canCreate, ErrorCatcher errorCatcher, IDialogService dialogService = null) : base(errorCatcher, dialogService)
        {
            EditCommand = new SingleClickCommand<QuestionChildItemViewModel>((QuestionChildItemViewModel item) =>
            {
                SelectedItem = item;
            });

            CreateChildItemCommand = new SingleClickCommandAsync<QuestionChildListViewModel>(
                             SetSelectedList,
                             false);

            List = list;
            // Creating is offered only when the list allows it and the caller says the question is
            // not read-only.
            CanCreateChildItem = list.CanCreate && canCreate;
            Items = list.Items.Select(p => new QuestionChildItemViewModel(p, list, errorCatcher, dialogService)).ToObservableCollection();
            CalculateCellHeight();
        }

        #endregion

        #region Methods

        private Task SetSelectedList(QuestionChildListViewModel list)
        {
            SelectedList = list;
            return Task.CompletedTask;
        }

        /// <summary>
        /// With no items the card is 100 high and ListHeight is -1. Otherwise, for 7 items, a
        /// divide factor of 3 and a tallest cell of 277 on an Android phone: rows = ceil(7/3) = 3,
        /// so both heights are 3 * 277 + 160 = 991.
        /// </summary>
        private void CalculateCellHeight()
        {
            if (Items.Count == 0)
            {
                ContainerHeight = 100;
                ListHeight = -1;
                return;
            }
            var rows = (int)System.Math.Ceiling((double)Items.Count / GetDivideFactor());
            var maxCellHeight = Items.Max(p => p.CellHeight);
            var additional = Device.Idiom == TargetIdiom.Phone ? (Device.RuntimePlatform == Device.Android ? 160 : 100) : 170;
            ContainerHeight = rows > 0 ? rows * maxCellHeight + additional : 100;
            ListHeight = rows > 0 ? rows * maxCellHeight + additional : 0;
        }

        /// <summary>
        /// Column count from scaled width: up to 520 gives 1, up to 780 gives 2, up to 1040 gives
        /// 3, up to 1560 gives 4, wider gives 5. Phones are then capped at 3 in landscape and 2 in
        /// portrait, so a phone 1200 wide in landscape gets 3.
        /// </summary>
        public int GetDivideFactor()
        {
            var screenSize = Device.Info.ScaledScreenSize;

            var divideFactor = 5;
            var isPhone = Device.Idiom == TargetIdiom.Phone;
            var isLandscape = screenSize.Width > screenSize.Height;
            if (screenSize.Width <= 520 )
                divideFactor = 1;
            else if (screenSize.Width <= 780 )
                divideFactor = 2;
            else if (screenSize.Width <= 1040)
                divideFactor = 3;
            else if (screenSize.Width <= 1560)
                divideFactor = 4;
            
            if (isPhone)
            {
                if (divideFactor > 3 && isLandscape)
                    divideFactor = 3;
                if (divideFactor > 2 && !isLandscape)
                    divideFactor = 2;
            }

            return divideFactor;
        }
        #endregion
    }
}
