/*
 * Wraps a NavigationMenuItem as a tappable entry in the navigation menu. It exposes the item's
 * list id and label, plus a bindable background color that starts as white. When tapped, GoToList
 * first records a telemetry activity. It then saves the list id as the selected list and publishes
 * navigation to the list page, passing that id through the event aggregator.
 */
using Prism.Events;
using Prism.Mvvm;
using System;
using VelbeRa.Fennofen.Core.Extensions;
using VelbeRa.Fennofen.Dto;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.UI.Pages.ListPage;
using Xamarin.Forms;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using System.Runtime.CompilerServices;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator
{
    public class BaseNavigationMenuListItemViewModel : BindableBase, IBaseNavigationMenuListItemViewModel
    {
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Item is a plain auto-property, so replacing it raises no change notification for ListId,
        /// Label or AutomationId.
        /// </summary>
        public NavigationMenuItem Item { get; set; }

        /// <summary>
        /// ListId and Label are null until Item is set.
        /// </summary>
        public string ListId => Item?.ListId;

        public string Label => Item?.Label;

        public Color CellBackgroundColor
        {
            get => _cellBackgroundColor;
            set => this.SetProperty(ref _cellBackgroundColor, value);
        }

        private Color _cellBackgroundColor = Color.White;

        /// <summary>
        /// For a label "Groceries" this yields "AutomationId_List_Navigator_Groceries".
        /// </summary>
        public string AutomationId => "AutomationId_List_Navigator_" + Label;

        public BaseNavigationMenuListItemViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public async void GoToList()
        {
            using var activity = OpenTelemetryUtils.FennofenActivitySource.StartActivity(
                name: "User interacted with UI.",
                kind: System.Diagnostics.ActivityKind.Internal,
                tags: OpenTelemetryUtils.GetLogProperties(
                    activityType: "Navigation Menu",
                    logType: $"User has tapped on list '{Label}'."));

            // The selected id is awaited into persistent storage before navigation is published,
            // so it is already saved when the navigation event goes out.
            await PersistentAppContext.SetSelectedListId(ListId);
            _eventAggregator.NavigateTo<ListPageViewModel>(ListId);
        }
    }
}
