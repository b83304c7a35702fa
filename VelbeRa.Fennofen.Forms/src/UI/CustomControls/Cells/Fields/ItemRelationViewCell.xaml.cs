using System;
using VelbeRa.Fennofen.Dto;
using Prism.Navigation;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.ChildList;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    /// <summary>
    /// Represents a cell.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemRelationViewCell : FennofenBaseCell
    {
        /// <summary>
        /// Defines if the click was executed.
        /// </summary>
        private bool _isClicked;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemRelationViewCell"/> class.
        /// </summary>
        public ItemRelationViewCell()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Called when the on lookup tap is clicked action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnViewMoreButtonClicked(object sender, EventArgs e)
        {
            // First we do some simple checks
            if (this._isClicked)
            {
                // A tap that arrives while this handler is still issuing a navigation request is
                // dropped.
                return;
            }

            // Our box click flag
            try
            {
                this._isClicked = true;

                // Grab the property in question
                var property = this.BindingContext as ItemRelationProperty;

                // The related-items page gets a tab titled with this field's label and the
                // property itself.
                var parameters = new ItemRelationNavigationRequest { TabModel = new TabModel() { TabName = property.Label }, Property = property};

                //Define our event aggregator
                var eventAggregator = property.EventAggregator;
                if (eventAggregator == null)
                {
                    // With no aggregator there is nothing to navigate through, so the tap does
                    // nothing.
                    return;
                }

                // we go to the item relation page
                eventAggregator.NavigateTo<ItemRelationViewModel>(parameters);
            }
            finally
            {
                // Runs on every exit, including the early return and any exception, so the flag is
                // always cleared and the cell never stays locked against later taps.
                this._isClicked = false;
            }
        }
    }
}
