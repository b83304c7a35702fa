/*
 * Sets up the app at startup. The constructor stores the services it is given, and Init must then
 * be awaited with a navigation service to run the startup sequence. Init opens the profile
 * database and initializes the media plugin when the device supports it. It then registers
 * controls and cell template selectors, hands the event builder to analytics, and ends by
 * navigating to the profiles list.
 */
using System.Threading.Tasks;
using Plugin.Media;
using Prism.Navigation;
using VelbeRa.Controls.DataGrid;
using VelbeRa.Controls.FlowListView;
using VelbeRa.Fennofen.Core.Analytics;
using VelbeRa.Fennofen.Core.Analytics.EventBuilder;
using VelbeRa.Fennofen.Core.Analytics.Sync;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using VelbeRa.Fennofen.Core.Navigation;
using VelbeRa.Fennofen.Core.Services;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.AppLinksService;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Attachments;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Navigator.Cells;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel.Cells;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Cells;
using VelbeRa.Fennofen.Forms.UI.Pages.ProfilesList;
using Lottie.Forms;
namespace VelbeRa.Fennofen.Forms
{
    public class AppInitializer
    {
        private readonly IAnalytics _analytics;
        private readonly IEventBuilder _eventBuilder;
        private readonly IAzureEventLogSync _azureEventLog;
        private readonly IProfilesDatabaseService _profilesDatabaseService;
        private readonly IAppLinksService _appLinksService;
        /// <summary>
        /// Set once in the constructor as the inverse of the device's soft key visibility, so later
        /// changes on the device are not reflected here.
        /// </summary>
        public bool SoftKeysPlaceHolderVisibility { get; set; }

        public AppInitializer(
            IAnalytics analytics,
            IEventBuilder eventBuilder,
            IAzureEventLogSync azureEventLog, 
            IDeviceSpecificService deviceSpecificService, 
            IProfilesDatabaseService profilesDatabaseService, 
            IAppLinksService appLinksService)
        {
            _azureEventLog = azureEventLog;
            _analytics = analytics;
            _eventBuilder = eventBuilder;
            _profilesDatabaseService = profilesDatabaseService;
            _appLinksService = appLinksService;

            SoftKeysPlaceHolderVisibility = !deviceSpecificService.SoftKeysVisibility;
        }

        public async Task Init(INavigationService navigationService)
        {
            // Awaited first, so the database is ready before any later step runs.
            await _profilesDatabaseService.InitializeDatabase();

            if (CrossMedia.IsSupported)
            {
                await CrossMedia.Current.Initialize();
            }

            InitServices();
            _analytics.Initialize(_eventBuilder);
            // Comes last, so the first page is created only after controls, templates and
            // analytics are set up.
            await navigationService.NavigateTo<ProfilesListViewModel>(true);
        }

        /// <summary>
        /// Init calls this after the database and media steps. Each line is a synchronous static
        /// initializer, and nothing here stops them from running again if this is called twice.
        /// </summary>
        public void InitServices()
        {
            OpenTelemetryUtils.Init();

            DataGridComponent.Init();
            FlowListView.Init();
            SQLitePCL.Batteries_V2.Init();

            QuestionCellDataTemplateSelector.Init();
            PropertyCellDataTemplateSelector.Init();
            FeedCellDataTemplateSelector.Init();
            NavigationListsDataTemplateSelector.Init();
            AttachmentFileDataTemplateSelector.Init();
        }
    }
}
