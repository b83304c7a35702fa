/*
 * Represents an item field whose value is the server id of a child list, and tracks how many child
 * items the parent item has in that list. Load looks up the child-item count, resolves the parent
 * and child list records, and decides whether a create-child button may show. Two commands then
 * navigate, either to an inline child list that receives this object or to a create-child popup
 * built from the parent and child ids. Load and the create command rely on ParentItem and on the
 * item and list services, which only the ItemProperty constructor sets.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Prism.Events;
using Prism.Navigation;

using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services.ItemService;
using VelbeRa.Fennofen.Core.Services.ListService;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Extensions;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.Pages;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList;
using VelbeRa.Fennofen.Forms.UI.Popups.CreateChildItem;

namespace VelbeRa.Fennofen.Forms.Data.Models.Properties
{
    public class InlineChildProperty : Property<string>
    {
        #region Members

        private readonly IItemService _itemService;
        private readonly INavigationService _navigationService;
        private readonly IListService _listService;

        /// <summary>
        /// Records whether the parent list has a create-child entry for the child list, regardless
        /// of the hide flag or read-only state.
        /// </summary>
        private bool _showCniButton;
        private int _numberOfChildItems;
        private bool _showCreateChildItemButton;

        #endregion
        
        #region Properties

        public Item ParentItem { get; set; }

        public ListDTO ParentList { get; set; }

        public IEventAggregator EventAggregator { get; set; }

        public override string DisplayValue => TypedValue;

        public override string DisplayTypedValue { get; set; }

        public ListDTO ChildList { get; set; }

        public DateTime? LastVisited { get; set; }

        public ICommand OpenInlineChildPopupCommand { get; set; }

        public ICommand CreateNewChildItemCommand { get; set; }

        #endregion

        #region Automation

        /// <summary>
        /// Built from Label, so a label of "Tasks" gives
        /// "AutomationId_InlineField_Tasks_NrOfChildItems".
        /// </summary>
        public string AutomationIdNrOfChildItems => "AutomationId_InlineField_" + Label + "_NrOfChildItems";

        public string AutomationIdCreateNewItemButton => "AutomationId_InlineField_" + Label + "_CreateNewItem";

        #endregion

        #region UiProperties

        public int NumberOfChildItems
        {
            get => _numberOfChildItems;
            set => SetProperty(ref _numberOfChildItems, value);
        }

        public bool ShowCreateChildItemButton
        {
            get => _showCreateChildItemButton;
            set => SetProperty(ref _showCreateChildItemButton, value);
        }

        #endregion

        #region Constructors

        public InlineChildProperty(ItemProperty property, IEventAggregator eventAggregator,
                INavigationService navigationService, Item parentItem, IItemService itemService,
                IListService listService)
            : base(property)
        {
            _itemService = itemService;
            EventAggregator = eventAggregator;
            _navigationService = navigationService;
            _listService = listService;

            ParentItem = parentItem;

            OpenInlineChildPopupCommand = new SingleClickCommandAsync(OpenInlineChildPopup);

            CreateNewChildItemCommand = new SingleClickCommandAsync(ShowCreateNewChildItemInternal);
        }

        public InlineChildProperty(ScriptParameterDTO parameter, IEventAggregator eventAggregator,
            INavigationService navigationService) : base(parameter)
        {
            EventAggregator = eventAggregator;
            _navigationService = navigationService;

            // Positive ids become their decimal text and zero or negative ids become empty, so
            // "42" gives "42" and "0" gives "". A null or non-numeric value leaves TypedValue as
            // the base set it.
            if (parameter?.Value != null && int.TryParse(parameter.Value.ToString(), out int valueId))
            {
                TypedValue = valueId > 0 ? valueId.ToString() : string.Empty;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Swaps the parent and returns Load's task, so the count and the button state are
        /// recomputed for the new item.
        /// </summary>
        public Task UpdateParentItem(Item item)
        {
            ParentItem = item;
            return Load();
        }

        public async Task Load()
        {
            // Value's text, converted with ToInt, serves as the child list's server id, and the
            // same conversion is used for ChildList and for the create request.
            var childItemsCount = await _itemService.GetChildItemsCount(ParentItem.Id, Value.ToString().ToInt());

            // Only the count assignment runs through RunOnUiThreadAsync; the returned number is
            // not used.
            await RunOnUiThreadAsync(() =>
            {
                NumberOfChildItems = childItemsCount;
                return childItemsCount;
            });

            ParentList = await _listService.GetListByServerListId(ParentItem.ListId);
            ChildList = await _listService.GetListByServerListId(Value.ToString().ToInt());

            // Entries are matched by comparing their ListId with the child list's Id after
            // ConvertToListIntId, and the first match wins.
            var cniInfo = ParentList.CreateChildItemInfo.FirstOrDefault(p => p.ListId == ChildList.Id.ConvertToListIntId());
            _showCniButton = cniInfo is not null;
            // With no entry, cniInfo?.HideCreateButton is null and null == false is false, so the
            // button is hidden. With an entry whose HideCreateButton is false on an editable item,
            // the button shows.
            ShowCreateChildItemButton = cniInfo?.HideCreateButton == false && !ParentItem.IsReadOnly && _showCniButton;
        }

        public Task OpenInlineChildPopup()
        {
            var navigationParameters = new ChildListNavigationParameters { Property = this };

            // Stamped with local time before navigation starts.
            LastVisited = DateTime.Now;
            
            return _navigationService.NavigateTo<InlineChildListViewModel>(navigationParameters);
        }

        private async Task ShowCreateNewChildItemInternal()
        {
            // Needs ChildList, which only Load assigns.
            var values = new CreateNewItemNavigationRequest
            {
                ChildListServerId = Value.ToString().ToInt(),
                ListId = ParentItem.ListId,
                ParentItemId = ParentItem.Id,
                ChildListName = ChildList.Label
            };

            await _navigationService.NavigateTo<CreateChildItemPopupViewModel>(values);
        }

        public override string GetUniqueId()
        {
            // The child count is appended, so a base id of "abc" with 3 children gives "abc3" and
            // the id changes whenever the count does.
            return $"{base.GetUniqueId()}{NumberOfChildItems}";
        }

        #endregion
    }
}
