/*
 * Wraps one child item of a question's child list for display, exposing its title, ids and parent
 * list title, and turning each item property into an ItemPropertyViewModel once at construction.
 * The height values are a fixed layout estimate; CellHeight is what QuestionChildListViewModel
 * uses to size its card.
 */
using System.Collections.Generic;
using System.Linq;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.Services.DialogService;
using VelbeRa.Fennofen.Forms.UI.Commands;
using VelbeRa.Fennofen.Forms.UI.ViewModels;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.Details
{
    public class QuestionChildItemViewModel : FennofenViewModel
    {
        private IList<ItemPropertyViewModel> _properties;

        public string Title => Item.Title;
        public string ListTitle => List.Title;
        public int ItemId => Item.ItemServerId;
        public int ServerId => Item.ServerId;

        public QuestionChildItemViewModel(QuestionChildItem item, QuestionChildList list, ErrorCatcher errorCatcher, IDialogService dialogService = null)
            : base(errorCatcher, dialogService)
        {
            Item = item;
            List = list;
            Properties = item.Properties.Select(ItemPropertyViewModel.Create).ToList();
        }

        public QuestionChildItem Item { get; set; }
        public QuestionChildList List { get; set; }

        public string AutomationId => "AutomationId_QuestionDetail_ChildCard_" + Title;

        public IList<ItemPropertyViewModel> Properties
        {
            get { return _properties; }
            set
            {
                _properties = value;
                RaisePropertyChanged(nameof(Properties));
            }
        }

        public double CardHeight => Properties?.Count == 0 ? 50 : -1;

        /// <summary>
        /// Each property row counts 69 and a null Properties counts as one row; three properties
        /// give 207, and CellHeight then adds 70 for 277.
        /// </summary>
        public int PropertyListHeight => (Properties?.Count ?? 1) * 69;

        public int CellHeight => PropertyListHeight + 70;
    }
}
