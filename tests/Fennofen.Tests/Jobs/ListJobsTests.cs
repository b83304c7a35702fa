/*
 * Drives the app on the device through a list's web page, its header popup and the app's own web
 * API, checking both the Screen text and the JSON that the web routes return. Api starts an HTTP
 * request to the app's loopback server, runs phone commands while it is in flight, and keeps
 * stepping the phone until it finishes. Titles and several tests parse these answers with JObject.
 * HoldingScriptRuns puts a loopback TCP relay in front of the test server, so that requests to run
 * a script are held until the test completes its release task, which the script tests do at their
 * end. Taps are spaced by 3.1 s waits wherever the app would otherwise drop them.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using FennofenServer;
using Newtonsoft.Json.Linq;
using VelbeRa.Fennofen.Core.MobileApi;
using Xunit;

namespace Fennofen.Tests.Jobs
{
    /// <summary>
    /// A list's page, its header popup and the app's own web API. The device runs no JavaScript, so the tests ask the
    /// app's web server on the loopback port what the embedded page would ask, while the phone keeps working.
    /// </summary>
    [Collection("Device")]
    public class ListJobsTests : AppSession
    {
        /// <summary>
        /// Every request is sent with Connection: close, so no connection stays open between calls,
        /// and relative paths such as /api/items/... resolve against the app's base URL.
        /// </summary>
        private readonly HttpClient _http = new HttpClient { BaseAddress = new Uri(MobileApiParameters.BaseUrl), DefaultRequestHeaders = { ConnectionClose = true } };

        // Taps closer than 3 s to the previous one are dropped by the app's single-click guard.
        private string OpenList(string name)
        {
            // Opens the navigator and types the list's name into its search field, so the matching
            // entry comes up; the name must equal the text after AutomationId_List_Navigator_
            // exactly.
            Do("wait 3100", "tap AutomationId_AppHeader_NavigatorButton", "type AutomationId_General_SearchField " + name);
            WaitFor("[AutomationId_List_Navigator_" + name + "]");
            // The entry is tapped only once it is on screen, again after a 3.1 s wait.
            Do("wait 3100", "tap AutomationId_List_Navigator_" + name);
            // Returns WaitFor's result once the page title starts with the name, so callers can
            // assert on it.
            return WaitFor("[AutomationId_ListPage_Title] \"" + name);
        }

        /// <summary>Sends the page's request; the phone runs the commands meanwhile and then works on until the answer is in.</summary>
        private string Api(string path, string body = null, params string[] meanwhile)
        {
            // A null body means a GET whose text GetStringAsync reads. Otherwise the body is
            // posted as UTF-8 JSON, and ContinueWith plus Unwrap chains the reading of the
            // response text onto the post, whatever its status.
            var request = body == null ? _http.GetStringAsync(path)
                : _http.PostAsync(path, new StringContent(body, Encoding.UTF8, "application/json")).ContinueWith(t => t.Result.Content.ReadAsStringAsync()).Unwrap();
            // The commands run after the request has started, so a route that waits for a user
            // action on the phone gets its answer from them.
            Do(meanwhile);
            var clock = Stopwatch.StartNew();
            // Keeps the phone stepping in 100 ms waits while the answer is pending, for at most 20
            // s of wall time.
            while (!request.IsCompleted && clock.ElapsedMilliseconds < 20000)
            {
                Do("wait 100");
            }

            // Result blocks until the task ends and rethrows a failure wrapped in
            // AggregateException, which is why the not-found checks below catch that type and read
            // the HttpRequestException inside it.
            return request.Result;
        }

        /// <summary>
        /// Titles on the first page of a list as the web page fetches them from the server, in the
        /// order the route returns them.
        /// </summary>
        private string[] Titles(string listId) =>
            JObject.Parse(Api($"/api/items/list/{listId}?page=1&search=&fromServer=true"))["Items"].Select(i => (string)i["Title"]).ToArray();

        [Fact]
        public void AListShowsItsWebPageWhoseItemsRouteGivesTheCardsAndAListWithLocationsShowsItsMap()
        {
            SignIn();
            OpenList("Work orders");
            Assert.Contains("[AutomationId_ListPage_Title] \"Work orders\"", Screen);
            // The list page is a hybrid web view on the app's own index.html, with the component
            // and the list id in the query; the next line fetches that same URL to show that it
            // serves the page script.
            Assert.Contains("HybridWebView [AutomationId_ListPageView] " + MobileApiParameters.BaseUrl + "/index.html?component=ListPageView&listId=list1", Screen);

            Assert.Contains("app.js", Api("/index.html?component=ListPageView&listId=list1"));
            var page = JObject.Parse(Api("/api/items/list/list1?page=1&search=&fromServer=true"));
            // The four cards come in this order, and the first one's Status field reads Open.
            Assert.Equal(new[] { "Check fire extinguishers", "Lubricate conveyor", "Replace pump seal", "Fix lighting hall B" },
                page["Items"].Select(i => (string)i["Title"]));
            Assert.Equal("Open", (string)page["Items"][0]["Fields"].First(f => (string)f["Label"] == "Status")["Value"]);

            OpenList("Sites");
            // Sites has locations, so it opens as a map with one pin per site instead of the web
            // page.
            Assert.Contains("VelbeRaMapView [map] pins: \"9301\", \"9302\"", Screen);
            Assert.Contains("[AutomationId_MapView_LayerButton]", Screen);

            // Out of reach, an item listed but never opened opens with its fields, and its Steps panel counts its stored tasks.
            Server.StopAsync(new System.Threading.CancellationTokenSource(2000).Token).Wait();
            // Two backs leave the map and the list for the welcome page.
            Do("back", "back");
            WaitFor("=== WelcomePage");
            Do("tap AutomationId_Tile_Fire extinguishers");
            Assert.Contains("[AutomationId_Field_Remark]", WaitFor("[AutomationId_Field_Remark]"));
            Do("wait 3100", "tap AutomationId_ItemDetail_HeaderPopupButton");
            WaitFor("[AutomationId_HeaderView_Steps]");
            Do("tap AutomationId_HeaderView_Steps");
            // Screen puts the count label on the line under the Tasks heading, indented, so
            // heading and count are matched as one string; the count must read 0.
            var tasksCounted = "[AutomationId_Steps_Tasks] \"Tasks\"\n                TenLabel [CountLabel] \"0\"";
            Assert.Contains(tasksCounted, WaitFor(tasksCounted));
            // Output gathers the app's log, so any logged app error fails the test even when the
            // screen looked right.
            Assert.DoesNotContain("!! app error", Output.ToString());
        }

        /// <summary>
        /// Opens Work orders, starts Close order from the header popup, types the remark and taps
        /// EXECUTE, and returns what the final 1 s wait shows. Tests call it twice to start a
        /// second run while the first is held.
        /// </summary>
        private string RunCloseOrder()
        {
            OpenList("Work orders");
            // The 3.1 s wait lets the tap on Close order past the single-click guard after the
            // popup tap.
            Do("tap AutomationId_ListPage_HeaderPopupButton", "wait 3100", "tap Close order");
            // The remark field appearing shows that the script's parameter form is open.
            WaitFor("AutomationId_Field_Remark");
            return Do("type AutomationId_Field_Remark all done", "wait 3100", "tap EXECUTE", "wait 1000");
        }

        /// <summary>An address of the server whose script runs are held until release completes.</summary>
        private string HoldingScriptRuns(Task release)
        {
            // Port 0 lets the system pick a free loopback port, which LocalEndpoint then reports
            // in the returned address.
            var front = new TcpListener(IPAddress.Loopback, 0);
            front.Start();
            // Accepts app connections in a loop and gives each one its own connection to the test
            // server's port, with a pipe in each direction.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var app = (await front.AcceptTcpClientAsync()).GetStream();
                    var server = new TcpClient();
                    await server.ConnectAsync(IPAddress.Loopback, new Uri(ServerUrl).Port);
                    // Only the app-to-server direction is held, so the answers to requests already
                    // let through still come back.
                    _ = Pipe(app, server.GetStream(), release);
                    _ = Pipe(server.GetStream(), app, Task.CompletedTask);
                }
            });
            return "http://" + front.LocalEndpoint;
        }

        /// <summary>
        /// Copies one direction chunk by chunk until the sender closes and ReadAsync returns 0. A
        /// chunk whose ASCII text contains /execute waits for release before it is forwarded; once
        /// release has completed, that await returns at once, so later runs pass straight through.
        /// </summary>
        private static async Task Pipe(NetworkStream from, NetworkStream to, Task release)
        {
            var buffer = new byte[65536];
            for (int n; (n = await from.ReadAsync(buffer)) > 0;)
            {
                if (Encoding.ASCII.GetString(buffer, 0, n).Contains("/execute"))
                    await release;
                await to.WriteAsync(buffer.AsMemory(0, n));
            }
        }

        [Fact]
        public void AListScriptShortcutTellsOnlyWhenARunAlreadyWaits()
        {
            // Not completed until the end of the test, so the first script run stays held at the
            // relay the whole time.
            var release = new TaskCompletionSource<bool>();
            // Signs in against the relay's address instead of the test server's, so script runs
            // from this session pass through it.
            SignIn(HoldingScriptRuns(release.Task));
            Do("tap AutomationId_Tile_Close all orders");
            WaitFor("AutomationId_Field_Remark");
            Do("type AutomationId_Field_Remark all done", "wait 3100", "tap EXECUTE");
            WaitFor("=== WelcomePage");
            Do("wait 1000");
            // Although its run is held, the first execute returns to the welcome page without the
            // already-running alert.
            Assert.DoesNotContain("The script is already being executed.", Screen);

            // A second run of the same shortcut while the first still waits at the relay.
            Do("wait 3100", "tap AutomationId_Tile_Close all orders");
            WaitFor("AutomationId_Field_Remark");
            Do("type AutomationId_Field_Remark all done", "wait 3100", "tap EXECUTE");
            // The alert shows over the welcome page, where the shortcut was tapped.
            Assert.Contains("(over WelcomePage)", WaitFor("The script is already being executed."));
            Do("tap OK");
            // Releasing lets the held request reach the server; the test does not wait for its
            // outcome.
            release.SetResult(true);
        }

        [Fact]
        public void AListScriptRunsWithItsParameterAndLeadsBackToTheList()
        {
            var release = new TaskCompletionSource<bool>();
            SignIn(HoldingScriptRuns(release.Task));
            RunCloseOrder();
            // Even with its run held, the list's script leads back to the list page.
            Assert.StartsWith("=== ListPage ===", Screen);
            Assert.DoesNotContain("The script is already being executed.", Screen);

            // A second run while the first waits is not queued: its alert shows over the list, the header closed.
            RunCloseOrder();
            Assert.StartsWith("=== popup AlertMessagePage === (over ListPage)", WaitFor("The script is already being executed."));
            Do("tap OK");
            release.SetResult(true);

            // The server runs the script for each work order; the cards read again show what it set, and the activity center the job.
            var orders = Server.Data().Content.Items.Where(i => i.ListId == 1).ToList();
            var clock = Stopwatch.StartNew();
            // Polls every 200 ms, for up to 20 s, until each order's cf17 reads Closed: all done,
            // a value that carries the remark typed in RunCloseOrder.
            while (orders.Any(i => (string)i.Properties.First(p => p.PropertyId == "cf17").Value != "Closed: all done") && clock.ElapsedMilliseconds < 20000)
            {
                Do("wait 200");
            }

            // The cards are read again from the server, and every one's Status must now be Done.
            var cards = JObject.Parse(Api("/api/items/list/list1?page=1&search=&fromServer=true"))["Items"];
            Assert.All(cards, c => Assert.Equal("Done", (string)c["Fields"].First(f => (string)f["Label"] == "Status")["Value"]));
            // The logo opens the activity center, whose All tab counts three jobs.
            Assert.Contains("[AutomationId_Tab_All] \"All (3)\"", Do("wait 3100", "tap AutomationId_AppHeader_Logo", "wait 1000"));
        }

        [Fact]
        public void AListScriptThatThrowsShowsItsError()
        {
            // Replaces list 1's script, before sign-in, with one that throws and quotes its
            // parameter p1.
            Server.Data().Content.List(1).ScriptSource =
                "function run(context) { throw new Error('Cannot close with ' + context.ScriptParameters.GetParameter('p1')); }";
            SignIn();
            // RunCloseOrder types all done as the remark, so the message must read Cannot close
            // with all done, which shows that the remark reaches the script as p1.
            RunCloseOrder();
            // The job's error shows as a toast, and stays under the activity center's alerts.
            Do("wait 3100", "tap AutomationId_AppHeader_Logo");
            // In the activity center the entry is labelled 'Info', followed by the action's name
            // and the script's message.
            Assert.Contains("\"'Info': Close order: Cannot close with all done\"", WaitFor("Cannot close with all done"));
        }

        [Fact]
        public void TheListHeaderSwitchesBetweenCardsAndMapAndOpensTheCreatePopup()
        {
            SignIn();
            OpenList("Sites");
            // Switching from the map to cards replaces the map with the web page for list9300.
            Do("tap AutomationId_ListPage_HeaderPopupButton", "tap AutomationId_SwitchListViewButton", "wait 500");
            Assert.Contains("/index.html?component=ListPageView&listId=list9300", Screen);
            Assert.DoesNotContain("VelbeRaMapView", Screen);

            Do("tap AutomationId_ListPage_HeaderPopupButton");
            // With cards showing, the header popup shows the Cards button in black.
            Assert.Contains("[AutomationId_SwitchListViewButton] \"\\uF009 Cards\" color=Black", Screen);
            Do("tap AutomationId_SwitchMapViewButton", "wait 500");
            Assert.Contains("VelbeRaMapView [map] pins: \"9301\", \"9302\"", Screen);

            // The create popup's title names the list it creates into.
            Do("tap AutomationId_ListPage_HeaderPopupButton", "tap AutomationId_Listpage_CreateNewItemButton", "wait 1000");
            Assert.Contains("=== popup CreateItemPopup ===", Screen);
            Assert.Contains("\"Create new Sites Item\"", Screen);
        }

        [Fact]
        public void TheWebListsSettingsFilterAndSortItsItemsAndResetClearsThem()
        {
            SignIn();
            OpenList("Work orders");
            // The settings route answers only after the user finishes on the phone. The meanwhile
            // commands filter by titles containing e, toggle sorting and go back, and Data in the
            // answer names what was done.
            var set = Api("/api/navigate/list/list1/collection-settings", null,
                "wait 1500", "type AutomationId_Field_Title e", "tap AutomationId_SortingButton", "back");
            Assert.Equal("SetNewSettings", (string)JObject.Parse(set)["Data"]);
            // Worked example: of the four titles, Fix lighting hall B has no e and drops out, and
            // the other three come sorted Z to A.
            Assert.Equal(new[] { "Replace pump seal", "Lubricate conveyor", "Check fire extinguishers" }, Titles("list1"));
            // IsFiltered holds even for a request that sends no search term, so it reflects the
            // saved settings.
            Assert.True((bool)JObject.Parse(Api("/api/items/list/list1?page=1"))["IsFiltered"]);

            // Reset from the same route clears both the filter and the sorting.
            var reset = Api("/api/navigate/list/list1/collection-settings", null, "wait 1500", "tap AutomationId_ResetSettingsButton");
            Assert.Equal("ResetSettings", (string)JObject.Parse(reset)["Data"]);
            // All four cards return, and in their first order again.
            Assert.Equal(4, Titles("list1").Length);
            Assert.Equal("Check fire extinguishers", Titles("list1")[0]);
        }

        [Fact]
        public void TheWebApiGivesResourcesScansOpensTheTappedItemAndShowsTheErrorOfACode()
        {
            // Item 101's cf45 lists three ids, and the server has no item for one of them (999);
            // the relation checks below rely on this.
            Server.Data().Content.Items.First(i => i.Id == 101).Properties.First(p => p.PropertyId == "cf45").Value = "104,999,102";
            SignIn();
            OpenList("Work orders");
            var resources = JObject.Parse(Api("/api/navigate/getResources"));
            // With the server reachable, the resources report a connection and the placeholder for
            // searching on the server.
            Assert.True((bool)resources["IsConnectionAvailable"]);
            Assert.Equal("Search items on the server", (string)resources["SearchPlaceholder"]);

            Do("camera PUMP-101");
            // The scan route hands over the code that the camera read.
            Assert.Equal("PUMP-101", (string)JObject.Parse(Api("/api/navigate/list/barcode-scan"))["Data"]);

            // Posts the error key as a JSON string; the dialog appears on the phone, and only this
            // side effect is checked.
            Api("/api/navigate/error-dialog", "\"ScanBarcode\"", "wait 500");
            Assert.Contains("\"The barcode could not be read.\"", Do("wait 500"));
            Do("tap OK");

            var card = JObject.Parse(Api("/api/items/list/list1?page=1&search=&fromServer=true"))["Items"].First(i => (string)i["Title"] == "Replace pump seal");
            // List 77 is unknown, so the child-list route answers 404 even for a real parent card.
            var unknownList = Assert.Throws<AggregateException>(() => Api($"/api/items/child-list/77?parentItemLocalId={card["LocalId"]}&parentItemServerId={card["ServerId"]}"));
            Assert.Equal(System.Net.HttpStatusCode.NotFound, ((HttpRequestException)unknownList.InnerException).StatusCode);
            // Unknown items and a field that is no relation are not found; related ids the server doesn't know are skipped.
            foreach (var path in new[] { "relation/999/45", "relation/101/10", "child-list/4?parentItemServerId=999" })
            {
                Assert.Equal(System.Net.HttpStatusCode.NotFound, ((HttpRequestException)Assert.Throws<AggregateException>(() => Api("/api/items/" + path)).InnerException).StatusCode);
            }

            // Of 104, 999 and 102 only the two known items remain, so a page size of 1 leaves more
            // to come.
            Assert.True((bool)JObject.Parse(Api("/api/items/relation/101/45?page=1&pageSize=1"))["HasMore"]);
            // Searching within the relation keeps only the fire extinguisher check.
            Assert.Equal("Check fire extinguishers", (string)JObject.Parse(Api("/api/items/relation/101/45?search=fire"))["Items"].Single()["Title"]);
            Api("/api/navigate/item-details/999/999");
            // Opening an item that the app cannot find shows an alert over the list.
            Assert.Contains("=== popup AlertMessagePage === (over ListPage)", WaitFor("\"The item could not be opened.\""));
            Do("tap OK");
            // A real card's ids open its details page, and the route answers with the JSON string
            // OK.
            Assert.Equal("\"OK\"", Api($"/api/navigate/item-details/{card["ServerId"]}/{card["LocalId"]}"));
            Assert.Contains("=== ItemDetailsPage ===", WaitFor("[AutomationId_ItemDetailPage_Title] \"Replace pump seal\""));
            Assert.Contains("Replace pump seal", Screen);
        }
    }
}
