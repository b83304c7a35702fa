/*
 * Backs the context menu popup by holding the menu items shown and the result it reports.
 * Initialize reads a sequence of ContextMenuItem from the navigation parameters into
 * ContextMenuItems, the list the view binds to. Invoking SelectContextMenuItemCommand passes the
 * chosen item to SetPopupResult. Closing the popup sets a null result instead.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Reactive;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.NetworkStateService;
using VelbeRa.Fennofen.Core.Services.UpdateService;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.ContextMenu
{
    public class ContextMenuPopupViewModel : BasePopupViewModel
    {
        #region Properties

        public ObservableCollection<ContextMenuItem> ContextMenuItems
        {
            get => _contextMenuItems;
            set => SetProperty(ref _contextMenuItems, value);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Starts as an empty collection, so bindings have a non-null list before Initialize
        /// replaces it.
        /// </summary>
        private ObservableCollection<ContextMenuItem> _contextMenuItems = new ObservableCollection<ContextMenuItem>();

        #endregion

        #region Commands

        public ICommand SelectContextMenuItemCommand { get; }

        #endregion

        #region Constructor

        public ContextMenuPopupViewModel(INavigationService navigationService, IDialogService dialogService, IAnalytics analytics, ErrorCatcher errorCatcher, IItemService itemService = null, IUpdateService updateService = null, INetworkStateService networkStateService = null) : base(navigationService, dialogService, analytics, errorCatcher, itemService, updateService, networkStateService)
        {
            // Wraps the selection handler as an async command whose parameter is the
            // ContextMenuItem to select.
            SelectContextMenuItemCommand = new ErrorCommandAsync<ContextMenuItem>(SelectContextMenuItem);
        }

        #endregion

        #region BaseViewModel

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Looks up the menu items in the navigation parameters by their
            // IEnumerable<ContextMenuItem> type.
            var data = parameters.GetData<System.Collections.Generic.IEnumerable<ContextMenuItem>>();
           
            if (data == null)
            {
                NavigateBack(false);
            }

            // Copies the sequence into a new observable collection and assigns it through the
            // property setter, which raises a change notification for the bound view.
            ContextMenuItems = data.ToObservableCollection();
        }

        #endregion

        #region BasePopupViewModel

        public override void PopupOnClosed(bool withoutSelection = true)
        {
            base.PopupOnClosed(withoutSelection);
            // Runs after the base closing logic and sets a null result, marking the popup as
            // closed with no menu item chosen.
            SetPopupResult<ContextMenuItem>(null);
        }

        #endregion

        #region ContextMenu commands

        private Task SelectContextMenuItem(ContextMenuItem menuItem)
        {
            // Hands the chosen item to SetPopupResult as the popup's result.
            return SetPopupResult(menuItem);
        }

        #endregion
    }
}
