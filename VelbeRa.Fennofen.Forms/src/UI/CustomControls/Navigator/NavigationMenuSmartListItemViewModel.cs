/*
 * Menu entry view model for smartlists; it differs from the base only in its AutomationId prefix.
 */
using Prism.Events;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator
{
    public class NavigationMenuSmartListItemViewModel : BaseNavigationMenuListItemViewModel
    {
        /// <summary>
        /// This hides the base property instead of overriding it, so reading it through the base
        /// type gives the list prefix.
        /// </summary>
        public string AutomationId => "AutomationId_SmartList_Navigator_" + Label;

        public NavigationMenuSmartListItemViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }
    }
}
