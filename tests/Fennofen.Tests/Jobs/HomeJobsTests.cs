/*
 * Drives the signed-in app on the device through its home screens: the welcome page's tiles, the
 * navigator, workspace cover pages, downloads and the activity center. Each test calls SignIn,
 * sends Do commands (tap, type, pull, wait) and then checks Screen, or the text WaitFor returns,
 * for automation ids and labels. Output is checked for the app's error marker. Tests that change
 * what the server offers edit Server.Data() before signing in, so the app loads the changed
 * content. The pull test is the exception: it edits after sign-in to show that a pull fetches the
 * new data.
 */
using System.Linq;
using FennofenServer;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Dto;
using Xunit;

namespace Fennofen.Tests.Jobs
{
    /// <summary>
    /// Classes in the same xUnit collection run one after another, so only one test at a time
    /// drives the phone.
    /// </summary>
    [Collection("Device")]
    public class HomeJobsTests : AppSession
    {
        [Fact]
        public void TheWelcomePageGreetsTheUserAndShowsBookmarkAndShortcutTilesThatOpenWhatTheyPointTo()
        {
            SignIn();
            // Only the start of the greeting is matched, so the check holds whatever word follows
            // it.
            Assert.Contains("[AutomationId_WelcomePage_WelcomeMessage] \"Good ", Screen);
            Assert.Contains("[AutomationId_Tile_Replace pump seal]", Screen);
            Assert.Contains("[AutomationId_Tile_Safety manual]", Screen);

            // The tile's label and the list's title differ, so the title check shows that the list
            // the shortcut points at was opened.
            Do("tap AutomationId_Tile_Inspections", "wait 1000");
            Assert.Contains("[AutomationId_ListPage_Title] \"Audits\"", Screen);
            // Output holds the session's log; an app error there would fail the test even if the
            // page rendered.
            Assert.DoesNotContain("!! app error", Output.ToString());

            // The breadcrumbs name the list's workspace and the list; their logo leads home.
            Do("wait 3100", "tap AutomationId_AppHeader_NavigatorButton");
            Assert.Contains("[AutomationId_Breadcrumb_Audits]", WaitFor("[AutomationId_Breadcrumb_Audits]"));
            Do("wait 3100", "tap LogoLabel");
            Assert.Contains("=== WelcomePage", WaitFor("=== WelcomePage"));
        }

        /// <summary>
        /// Each row builds a shortcut the device refuses: a workspace it has no access to, a
        /// tutorial-page option, an unsupported item type, or creating an item in list 3, which is
        /// closed to new items below.
        /// </summary>
        [Theory]
        [InlineData("OpenWorkspace", "{workspaceId: 99}", "You have no access to this cover page.")]
        [InlineData("OpenWorkspace", "{workspaceId: 1, openTutorialPage: true}", "Tutorial pages are not supported on the device.")]
        [InlineData("OpenList", "{listId: 1, itemType: 'Meeting'}", "Meeting items are not supported on the device.")]
        [InlineData("CreateItem", "{listId: 3}", "Shortcut \"Refused\" failed.")]
        public void AShortcutTileTheDeviceCannotOpenTellsWhyAndStaysOnThePage(string kind, string data, string message)
        {
            // Audits (list 3) takes no new items here.
            Server.Data().Content.Lists.Single(l => l.Id == 3).CanCreateItem = false;
            // The title gives the tile the automation id tapped below; JObject.Parse accepts the
            // rows' unquoted keys and single-quoted strings.
            Server.Data().Content.Shortcuts.Add(new ServerShortcut { Id = 9250, Title = "Refused", Kind = kind, Data = JObject.Parse(data) });

            SignIn();
            Do("tap AutomationId_Tile_Refused", "wait 1000");
            Assert.Contains(message, Screen);
            // The message is a popup drawn over the welcome page, so the tap did not navigate
            // away.
            Assert.Contains("(over WelcomePage)", Screen);
        }

        [Fact]
        public void TheNavigatorListsWorkspacesFindsListsBySearchAndOpensAList()
        {
            SignIn();
            // Taps closer than 3 s to the previous one are dropped by the app's single-click guard.
            Do("wait 3100", "tap AutomationId_AppHeader_NavigatorButton");
            // The workspace icons appear only once the navigator has filled in, so the test waits
            // before tapping.
            WaitFor("AutomationId_WorkSpace_Icon_Maintenance");
            Do("wait 3100", "tap AutomationId_WorkSpace_Icon_Maintenance");
            Assert.Contains("[AutomationId_List_Navigator_Assets]", WaitFor("[AutomationId_List_Navigator_Assets]"));

            // The search results replace the workspace entries, which is why the Maintenance
            // workspace entry must be gone.
            Do("type AutomationId_General_SearchField aud", "wait 3000");
            Assert.Contains("[AutomationId_List_Navigator_Audits]", Screen);
            Assert.DoesNotContain("AutomationId_WorkSpace_Navigator_Maintenance", Screen);

            Do("wait 3100", "tap AutomationId_List_Navigator_Audits");
            WaitFor("[AutomationId_ListPage_Title] \"Audits\"");
            Assert.Contains("=== ListPage ===", Screen);
            Assert.Contains("[AutomationId_ListPage_Title] \"Audits\"", Screen);
            Assert.DoesNotContain("!! app error", Output.ToString());

            // The breadcrumbs name the list's workspace and the list; their logo leads home.
            Do("wait 3100", "tap AutomationId_AppHeader_NavigatorButton");
            Assert.Contains("[AutomationId_Breadcrumb_Audits]", WaitFor("[AutomationId_Breadcrumb_Audits]"));
            Do("wait 3100", "tap LogoLabel");
            Assert.Contains("=== WelcomePage", WaitFor("=== WelcomePage"));
        }

        [Fact]
        public void AWorkspaceShortcutOpensTheCoverPageOfAWorkspaceThatShowsOne()
        {
            SignIn();
            // The shortcut's target workspace shows a cover, so the tile lands on the cover page
            // and not on a list.
            Do("wait 3100", "tap AutomationId_Tile_Maintenance cover", "wait 1000");
            Assert.Contains("=== WorkspaceCoverPage", Screen);
            Assert.Contains("[AutomationId_WorkspaceCover_Maintenance] \"Maintenance\"", Screen);
        }

        [Fact]
        public void DownloadTilesSaveTheAttachmentOrTellWhyNot()
        {
            SignIn();
            Do("wait 3100", "tap AutomationId_Tile_Seal specification");
            // The toast names the saved file; the second tile's attachment is missing, so its
            // toast is an error.
            Assert.Contains("[AutomationId_Notification_Info] \"seal-spec.txt\"", WaitFor("AutomationId_Notification_Info"));
            Do("wait 3100", "tap AutomationId_Tile_Old pump drawing");
            Assert.Contains("[AutomationId_Notification_Error] \"The attachment was not found.\"", WaitFor("AutomationId_Notification_Error"));
            // The download lands under the phone's data directory in files/Attachments.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Phone.DataDir, "files", "Attachments", "seal-spec.txt")));

            // The toasts went by; the activity center keeps them, and its tabs tell jobs and alerts apart.
            Do("wait 3100", "tap AutomationId_AppHeader_Logo");
            Assert.Contains("'Download attachment': seal-spec.txt", Screen);
            Assert.Contains("'Download attachment': The attachment was not found.", Screen);
            // Downloads are not listed under Completed, though the tab still shows its count
            // label.
            Do("tap AutomationId_Tab_Completed");
            Assert.Contains("[AutomationId_Tab_Completed] \"Completed (", Screen);
            Assert.DoesNotContain("'Download attachment'", Screen);
            // Alerts lists the download's outcome but not the due-date reminder.
            Do("tap AutomationId_Tab_Alerts");
            Assert.Contains("'Download attachment': seal-spec.txt", Screen);
            Assert.DoesNotContain("Replace pump seal is due tomorrow", Screen);
        }

        [Fact]
        public void PullingTheWelcomeGridReloadsItsTiles()
        {
            SignIn();
            Server.Data().Content.Shortcuts.Add(new ServerShortcut { Id = 9260, Title = "Fresh tile", Kind = "OpenList", Data = JObject.Parse("{listId: 1}") });
            // A shortcut shows on the welcome page only when its id is in that grid's ShortcutIds,
            // so both the shortcut and its id are added.
            Server.Data().Content.Grids.Single(g => g.GridType == GridType.WelcomePage).ShortcutIds.Add(9260);
            // The edit happens after sign-in, so the tile is not on screen until the grid is
            // reloaded.
            Assert.DoesNotContain("[AutomationId_Tile_Fresh tile]", Screen);
            // Pulling on any tile of the grid triggers the reload; the wait below allows up to 5 s
            // for it.
            Do("pull AutomationId_Tile_Work orders");
            Assert.Contains("[AutomationId_Tile_Fresh tile]", WaitFor("[AutomationId_Tile_Fresh tile]", 5000));
        }

        [Fact]
        public void TheWorkspaceCoverShowsItsTilesAndListsAndOpensAList()
        {
            SignIn();
            Do("tap AutomationId_AppHeader_NavigatorButton", "tap AutomationId_WorkSpace_Navigator_Maintenance", "wait 1500");
            Assert.Contains("[AutomationId_WorkspaceCover_Maintenance] \"Maintenance\"", Screen);
            Assert.Contains("[AutomationId_Tile_Work orders]", Screen);
            // The cover shows only the workspace's own tiles, not those of the welcome grid.
            Assert.DoesNotContain("[AutomationId_Tile_Safety manual]", Screen);

            // The cover prints list labels in upper case, so the Assets list is tapped by its
            // upper-cased text.
            Do("tap ASSETS", "wait 1000");
            Assert.Contains("[AutomationId_ListPage_Title] \"Assets\"", Screen);
        }

        [Fact]
        public void TheWorkspaceCoverPagesItsTilesAndListsByLoadMore()
        {
            var data = Server.Data();
            var workspace = data.Workspaces.Single(w => w.Id == 1);
            // Adds 12 bookmarks (ids 9200–9211) to list 1 in workspace 1, and 12 lists labelled
            // Extra 0 to Extra 11, giving the cover more than one page of each.
            for (var i = 0; i < 12; i++)
            {
                data.Content.Bookmarks.Add(new ServerBookmark { Id = 9200 + i, Title = "Mark " + i, ResourceType = ResourceType.List, ResourceId = 1, WorkspaceId = 1 });
                workspace.Lists.Add(new NavigationMenuNode { ListId = "list" + (9220 + i), Label = "Extra " + i });
            }

            SignIn();
            Do("tap AutomationId_AppHeader_NavigatorButton", "tap AutomationId_WorkSpace_Navigator_Maintenance", "wait 1500");
            // 2 + 12 bookmarks and 3 shortcuts: 12 tiles and one for the 5 left; 10 of the 14 lists.
            Assert.Contains("[AutomationId_LoadMoreTile]", Screen);
            Assert.DoesNotContain("[AutomationId_Tile_Close pump order]", Screen);
            // The 14 lists are the workspace's 2 plus the 12 extras, and the first page shows 10
            // of them: the 2 plus Extra 0 to 7, so Extra 8 is the first one hidden.
            Assert.Contains("\"EXTRA 7\"", Screen);
            Assert.DoesNotContain("\"EXTRA 8\"", Screen);

            // The load-more tile opens the content widget, whose button loads the rest: all 17
            // tiles then show, the load-more tile is gone, and the last list, Extra 11, is listed.
            Do("tap AutomationId_LoadMoreTile", "tap AutomationId_ContentWidget_LoadMoreButton", "wait 1000");
            Assert.Contains("[AutomationId_Tile_Close pump order]", Screen);
            Assert.DoesNotContain("[AutomationId_LoadMoreTile]", Screen);
            Assert.Contains("\"EXTRA 11\"", Screen);
        }
    }
}
