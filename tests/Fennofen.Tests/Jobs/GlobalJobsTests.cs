using System.Linq;
using System.Text.RegularExpressions;
using FennofenServer;
using Plugin.Connectivity;
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Core.Services.SignalRService;
using VelbeRa.Fennofen.Dto;
using Xunit;

namespace Fennofen.Tests.Jobs
{
    [Collection("Device")]
    public class GlobalJobsTests : AppSession
    {
        private string Host => ServerUrl.Substring("http://".Length).TrimEnd('/');

        [Fact]
        public void GlobalSearchPagesThroughTheMatchingItemsAndOpensOne()
        {
            var content = Server.Data().Content;
            for (var id = 9601; id <= 9625; id++)
            {
                var item = new ItemDTO { Id = id, ListId = 2, Properties = { new ItemPropertyDTO { PropertyId = ContentData.TitleField, Value = "Valve V-" + id } } };
                content.Complete(item);
                content.Items.Add(item);
            }

            SignIn();
            // The scanned code becomes the search text.
            Do("tap AutomationId_AppHeader_GlobalSearchButton", "camera SN-4471", "tap \uF022");
            Assert.Contains("[AutomationId_ListItemView_Pump P-101]", WaitFor("Pump P-101"));
            Do("type AutomationId_GlobalSearchPopup_SearchField valve");
            WaitFor("Valve V-9625");
            // The server sends 20 a page: the last five came with the page the list asked for when its placeholders showed.
            Assert.Equal(25, Regex.Matches(Screen, @"\[AutomationId_ListItemView_Valve V-96\d\d\]").Count);

            Do("tap AutomationId_ListItemView_Valve V-9603");
            Assert.Contains("=== ItemDetailsPage", WaitFor("[AutomationId_ItemDetailPage_Title] \"Valve V-9603\""));
        }

        [Fact]
        public void ActivityCenterShowsTheInstallationAndItsNotificationsAndAcknowledgesThem()
        {
            SignIn();
            Do("wait 3100", "tap AutomationId_AppHeader_Logo");
            Assert.Contains("=== popup ActivityCenterPopup", Screen);
            Assert.Contains($"[TitleLabel] \"{Host} ", Screen);
            Assert.Contains("\"Replace pump seal is due tomorrow\"", Screen);

            // The action picker's search hides what does not match, and clearing it shows the actions again.
            Do("wait 3100", "tap \uF01A", "type AutomationId_SimpleFilter_SearchEntry delete");
            WaitFor("Nothing found with this search");
            Do("tap AutomationId_SimpleFilter_ClearButton");
            Assert.Contains("\"Acknowledge all\"", WaitFor("\"Acknowledge all\""));
            Do("tap Acknowledge all");
            Assert.Contains("[AutomationId_Tab_All] \"All (0)\"", Screen);

            // The server forgot them: the centre opened again lists none.
            Do("back", "wait 3100", "tap AutomationId_AppHeader_Logo");
            Assert.Contains("[AutomationId_Tab_All] \"All (0)\"", Screen);
            Assert.DoesNotContain("Replace pump seal is due tomorrow", Screen);
        }

        /// <summary>Signs in and lets the app connect to the server's hub, which carries what the server pushes.</summary>
        private void SignInWithTheHubConnected()
        {
            SignIn();
            var hub = AppContainer.Resolve<ISignalRService>();
            WaitUntil(() => hub.IsConnected);
        }

        [Fact]
        public void AWarningTheServerPushesShowsAToastThatOpensTheActivityCenter()
        {
            SignInWithTheHubConnected();
            SyncRoutes.Push(Server.Services, new FeedbackMessageDto
            {
                Messages = { new FeedbackMessageInfoDto { Level = LogLevel.Warning, Message = "Pump P-101 runs hot" } }
            }).Wait();

            WaitFor("AutomationId_Notification_Warning");
            Assert.Contains("=== popup MessagePopupPage", Screen);
            Assert.Contains("[AutomationId_Notification_Warning] \"Pump P-101 runs hot\"", Screen);

            Do("tap Pump P-101 runs hot", "wait 500");
            Assert.Contains("=== popup ActivityCenterPopup", Screen);
            Assert.Contains("'Attention': Pump P-101 runs hot", Screen);

            // Closed, the centre leaves the user on the page where the toast showed.
            Assert.Contains("=== WelcomePage ===", Do("back", "sleep", "resume"));
        }

        [Fact]
        public void AnUpdateTheServerRefusesComesBackAsAnErrorWithTheItemId()
        {
            SignInWithTheHubConnected();
            Do($"link velbera://{Host}/item/101");
            WaitFor("AutomationId_Field_Remark");
            // Refused for a field made read-only on the server meanwhile; the item stays (one gone would leave the device too).
            Server.Data().Content.Items.First(i => i.Id == 101).Properties.First(p => p.PropertyId == "cf17").IsReadOnly = true;
            Do("type AutomationId_Field_Remark Seal ordered");
            // The toast may show under the app's own error dialog of the failed save: the message history has it.
            var messages = AppContainer.Resolve<VelbeRa.Fennofen.Forms.Services.MessagingService.IMessagingService>();
            WaitUntil(() => messages.GetAllMessages().Any(m => m.Message == "Item 101: cf17 is read-only."));

            Assert.Contains(messages.GetAllMessages(), m => m.Message == "Item 101: cf17 is read-only."
                && m.MessageType == VelbeRa.Fennofen.Forms.Services.MessagingService.MessageType.Error);

            // The failed job is under Completed with its failed text.
            Do("wait 3100");
            for (var i = 0; i < 5 && Screen.Contains("=== popup AlertMessagePage"); i++)
            {
                Do("tap OK");
            }

            Do("tap AutomationId_AppHeader_Logo", "tap AutomationId_Tab_Completed");
            Assert.Contains("\"1 items failed to synchronise\"", Screen);

            // The pushed error keeps its item: tapping its alert opens the item.
            Do("tap AutomationId_Tab_Alerts", "wait 3100", "tap 'Attention': Item 101: cf17 is read-only.", "wait 1000");
            Assert.DoesNotContain("=== popup ActivityCenterPopup", Screen);
            Assert.Contains("=== ItemDetailsPage", Screen);
        }

        [Fact]
        public void AChangeMadeWhileTheServerIsDownWaitsInTheOngoingTab()
        {
            SignIn();
            Do($"link velbera://{Host}/item/101");
            WaitFor("AutomationId_Field_Remark");
            Server.StopAsync(new System.Threading.CancellationTokenSource(2000).Token).Wait();
            // The wait passes the single-click guard of the logo.
            Do("type AutomationId_Field_Remark Seal ordered", "wait 3100", "tap AutomationId_AppHeader_Logo");
            WaitFor("[AutomationId_Tab_Ongoing]");
            Do("tap AutomationId_Tab_Ongoing");
            Assert.Contains("[AutomationId_Tab_Ongoing] \"Ongoing (1)\"", WaitFor("\"Ongoing (1)\""));
            Assert.Contains("\"1 items are synchronising\"", Screen);
            Do("tap AutomationId_Tab_Completed");
            Assert.Contains("[AutomationId_Tab_Completed] \"Completed (0)\"", WaitFor("\"Completed (0)\""));
            // The item page gave the transitions it kept: no alert told that the server can't be reached.
            Assert.DoesNotContain("AlertMessagePage", Output.ToString());
        }

        [Fact]
        public void TheFieldListUiTestPageSwipesFromItsCodeToTheSampleFieldsAndTheirSearch()
        {
            SignIn();
            Do("wait 3100", "doubletap AutomationId_AppHeader_Logo", "wait 1000", "wait 3100", "tap RunUiTestsCommand", "wait 1000");
            Assert.Contains("[AutomationId_CodeExecutor_Run]", Screen);
            Assert.Contains("[AutomationId_Field_TextProperty0]", Do("swipe left codeEx"));
            Assert.Contains("[AID_SearchEntry]", Do("swipe left AutomationId_Field_TextProperty0"));
        }

        [Fact]
        public void AnItemLinkOpensTheItem()
        {
            SignIn();
            Do($"link velbera://{Host}/item/101");
            Assert.Contains("=== ItemDetailsPage", WaitFor("[AutomationId_ItemDetailPage_Title] \"Replace pump seal\""));
        }

        [Theory]
        [InlineData("/workspace/1", "=== WorkspaceCoverPage")]
        [InlineData("/workspace/1/collection/list1", "listId=list1")]
        // A collection link names no domain before it: it is refused after going home.
        [InlineData("/collection/list1", "This link is not valid.")]
        [InlineData("/item/abc", "This link is not valid.")]
        public void AppLinksOpenWhatTheyNameOrShowTheInvalidLinkAlert(string path, string expected)
        {
            SignIn();
            Do($"link velbera://{Host}{path}");
            Assert.Contains(expected, WaitFor(expected, 5000));
        }

        [Fact]
        public void AProfileLinkSignsInWithItsOneTimeToken()
        {
            SignIn();
            Do($"link velbera://{Host}/profile?token=demo-qr-1");
            Assert.Contains("=== WelcomePage", WaitFor("AutomationId_WelcomePage_WelcomeMessage"));
            Assert.DoesNotContain(Server.Data().OneTimeTokens, t => t.Token == "demo-qr-1");
        }

        [Theory]
        [InlineData(true, true, true)]
        [InlineData(true, false, false)]
        // Before any profile is open there is no database to synchronise.
        [InlineData(false, true, false)]
        public void GoingToTheBackgroundRemindsToSynchronise(bool signedIn, bool online, bool reminded)
        {
            if (signedIn)
            {
                SignIn();
            }

            CrossConnectivity.Device.SetConnected(online);
            try
            {
                Do("sleep");
            }
            finally
            {
                CrossConnectivity.Device.SetConnected(true);
            }

            Assert.StartsWith("=== home screen", Screen);
            Assert.Equal(reminded, Screen.Contains("Notification \"Synchronise\""));
        }
    }
}
