/*
 * Menu entry view model for ordinary lists that adds nothing to the base.
 */
using Prism.Events;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator
{
    public class NavigationMenuListItemViewModel : BaseNavigationMenuListItemViewModel
    {
        public NavigationMenuListItemViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }
    }
}
