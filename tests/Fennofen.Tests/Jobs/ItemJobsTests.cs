/*
 * Tests an item's detail page end to end: opening an item from tiles and from the global search,
 * saving edited fields, running status transitions and header actions, creating items from the
 * list header, and creating child items from a step. After driving the phone, each test reads the
 * result back from the server through ServerJson, which signs in over HTTP as the demo user and
 * returns the route's parsed JSON. Field picks one property from an item's Properties array. Two
 * tests stop the server partway through to check that the device still opens the item from what it
 * has stored.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fennofen.Tests.Jobs
{
    [Collection("Device")]
    public class ItemJobsTests : AppSession
    {
        [Fact]
        public void AnItemOpensWithItsStepsAndFieldsAndAnEditedFieldIsSavedOnTheServer()
        {
            SignIn();
            Do("tap AutomationId_Tile_Fire extinguishers");
            // The title is checked on the text returned once the Priority field appears, so the
            // item's fields have loaded.
            Assert.Contains("[AutomationId_ItemDetailPage_Title] \"Check fire extinguishers\"", WaitFor("[AutomationId_Field_Priority]"));
            Assert.Contains("[AutomationId_Tab_Evidence]", Screen);
            // The expected text includes the dump's line break and indentation, so it matches only
            // with the field nested exactly like this.
            Assert.Contains("[AutomationId_Field_Priority]\n                    Entry \"1\"", Screen);

            // The 2 s wait lets the edit reach the server before it is read back; cf17 is the
            // Remark field's property on item 102.
            Do("type AutomationId_Field_Remark Checked all floors", "wait 2000");
            Assert.Equal("Checked all floors", (string)Field(ServerItem(102), "cf17"));

            Do("tap AutomationId_ItemDetail_HeaderPopupButton");
            WaitFor("[AutomationId_HeaderView_Steps]");
            Do("tap AutomationId_HeaderView_Steps");
            Assert.Contains("[AutomationId_Steps_Overview]", WaitFor("[AutomationId_Steps_Overview]"));
            Assert.Contains("[AutomationId_Steps_Tasks]", Screen);

            // With the server out of reach the stored item opens again from its tile, with its stored list's fields.
            Server.StopAsync(new System.Threading.CancellationTokenSource(2000).Token).Wait();
            // Do returns the screen after its commands, so StartsWith checks that the welcome page
            // is now the top page.
            Assert.StartsWith("=== WelcomePage", Do("back", "back", "wait 3100"));
            Do("tap AutomationId_Tile_Fire extinguishers");
            Assert.Contains("\"Check fire extinguishers\"", WaitFor("=== ItemDetailsPage"));
            Assert.Contains("[AutomationId_Field_Remark]", WaitFor("[AutomationId_Field_Remark]"));
            Assert.DoesNotContain("!! app error", Output.ToString());
        }

        [Fact]
        public void ChoosingAStatusInTheHeaderMenuRunsItsTransitionWithTheAnsweredParametersAndRequiredFields()
        {
            SignIn();
            // The order is reached from its task (found by the global search) through the header's parent link.
            Do("wait 3100", "tap AutomationId_AppHeader_GlobalSearchButton", "type AutomationId_GlobalSearchPopup_SearchField order seal");
            WaitFor("[AutomationId_ListItemView_Order seal kit]");
            Do("wait 3100", "tap AutomationId_ListItemView_Order seal kit");
            WaitFor("[AutomationId_ItemDetailPage_Title] \"Order seal kit\"");
            Do("wait 3100", "tap AutomationId_ItemDetail_HeaderPopupButton", "wait 3100", "tap AutomationId_ItemDetailPage_ParentItemTitle");
            WaitFor("[AutomationId_ItemDetailPage_Title] \"Replace pump seal\"");
            Do("wait 3100", "tap AutomationId_ItemDetail_HeaderPopupButton", "wait 3100");
            Assert.Contains("[AutomationId_Field_Status] \"In progress\"", Screen);

            // Choosing Done runs the transition, which first asks for its parameter and then for
            // the required Remark field.
            Do("tap AutomationId_Field_Status", "wait 1500", "tap Done", "wait 2000");
            Assert.Contains("=== popup ParametersPopUp", Screen);
            Do("type AutomationId_Field_Completion note Seal replaced", "tap Automation_ScriptOverlay_Execute", "wait 1500");
            Assert.Contains("[AutomationId_RequiredFields_PopupHeader]", Screen);
            Do("type AutomationId_Field_Remark Seal swapped", "wait 2000", "tap AutomationId_FlowControlButton_Proceed", "wait 3000");

            var item = ServerItem(101);
            // sf7 is the status field: Done has ValueId 3 and In progress has ValueId 2, as the
            // create test reads it.
            Assert.Equal(3, (int)Field(item, "sf7", "ValueId"));
            Assert.Equal("Seal swapped", (string)Field(item, "cf17"));
            // The transition leaves a comment with the parameter's label and the answer typed for
            // it.
            Assert.Contains(item["Comments"], c => (string)c["Description"] == "Complete: Completion note: Seal replaced");
            Assert.Equal("Done", (string)Field(item, "sf7"));
            Assert.Contains("=== ItemDetailsPage ===", Screen);

            // The header shows the status the transition's job brought back.
            Do("tap AutomationId_ItemDetail_HeaderPopupButton");
            Assert.Contains("[AutomationId_Field_Status] \"Done\"", WaitFor("[AutomationId_Field_Status]"));
            // The deleted order's task is gone with it: back goes past its page.
            Do("wait 3100", "tap Delete", "wait 1000", "tap OK");
            Assert.Contains("=== WelcomePage ===", WaitFor("=== WelcomePage ==="));
            // The deleted item is gone from the server's search of list 1 as well.
            Assert.Empty((JArray)ServerJson("lists/1/items?search=Replace pump seal")["Data"]);

            // An action with a parameter on an open order: the server refuses the status it sets, and its alert shows with the menu closed.
            Do("wait 3100", "tap AutomationId_Tile_Fire extinguishers", "wait 2000", "tap AutomationId_ItemDetail_HeaderPopupButton", "wait 3100", "tap Close order");
            WaitFor("AutomationId_Field_Remark");
            Do("type AutomationId_Field_Remark all done", "wait 3100", "tap EXECUTE");
            // The server's message is shown prefixed with the item's id.
            Assert.Contains("Item 102: The item cannot move to that status.", WaitFor("cannot move to that status"));
            Assert.Contains("=== ItemDetailsPage ===", WaitFor("=== ItemDetailsPage ==="));
            // The header shows the status the server kept.
            Do("wait 3100", "tap AutomationId_ItemDetail_HeaderPopupButton");
            Assert.Contains("[AutomationId_Field_Status] \"Open\"", WaitFor("[AutomationId_Field_Status]"));
        }

        [Fact]
        public void TheListHeaderCreatesAnItemOnceItsRequiredFieldsAreFilledAndOpensIt()
        {
            SignIn();
            Do("tap AutomationId_Tile_Work orders", "wait 2000", "tap AutomationId_ListPage_HeaderPopupButton", "wait 3100",
                "tap AutomationId_Listpage_CreateNewItemButton", "wait 3100", "tap AutomationId_FlowControlButton_Create and open", "wait 1000");
            // Create and open with an empty Title does not create anything; it names the missing
            // required field instead.
            Assert.Contains("\"Fill in the fields Title\"", Screen);

            // Back dismisses the message and returns to the create popup with its fields still
            // there.
            Do("wait 2100", "back", "wait 1000");
            Assert.Contains("=== popup CreateItemPopup", Screen);
            Do("type AutomationId_Field_Title Replace filter", "type AutomationId_Field_Priority 4",
                "wait 500", "tap AutomationId_Field_Status", "wait 2000", "tap In progress", "wait 1000", "tap AutomationId_FlowControlButton_Create and open", "wait 3000");
            Assert.Contains("[AutomationId_ItemDetailPage_Title] \"Replace filter\"", Screen);

            Do("back", "wait 1000");
            Assert.Contains("[AutomationId_ListPage_Title] \"Work orders\"", Screen);
            var created = (JArray)ServerJson("lists/1/items?search=Replace filter")["Data"];
            // Priority is stored as the string 4 in cf10, and the chosen In progress status is
            // ValueId 2 in sf7; Assert.Single also proves only one item matched.
            Assert.Equal("4", (string)Field((JObject)Assert.Single(created), "cf10"));
            Assert.Equal(2, (int)Field((JObject)created[0], "sf7", "ValueId"));
        }

        [Fact]
        public void AChildListStepCreatesAChildItemUnderTheItem()
        {
            SignIn();
            Do("tap AutomationId_Tile_Replace pump seal");
            // The server holds one task of it, not yet stored on the device.
            const string oneTask = "[AutomationId_InlineField_Tasks_NrOfChildItems] \"1\"";
            Assert.Contains(oneTask, WaitFor(oneTask));
            Do("tap AutomationId_ItemDetail_HeaderPopupButton", "wait 1000",
                "tap AutomationId_HeaderView_Steps", "wait 3100", "tap AutomationId_Steps_Tasks", "wait 3100");
            // The Tasks step shows the web child list of list 4.
            Assert.Contains("component=ChildListView&listId=4", Screen);

            Do("tap AutomationId_ItemDetailPage_CreateNewItemButton", "wait 3100");
            Assert.Contains("\"New Tasks of Replace pump seal\"", Screen);
            Do("type AutomationId_Field_Title Fit new seal", "wait 500", "tap AutomationId_FlowControlButton_Create", "wait 3000");

            var children = (JArray)ServerJson("items/101/children?listId=4");
            // The order matters: the existing task comes first and the new one is appended after
            // it.
            Assert.Equal(new[] { "Order seal kit", "Fit new seal" }, children.Select(c => (string)c["Title"]));
            Assert.DoesNotContain("=== popup CreateChildItemPopup", Screen);
            // The steps panel counts the new task too.
            Do("tap AutomationId_ItemDetail_HeaderPopupButton", "wait 1000", "tap AutomationId_HeaderView_Steps");
            // The steps count goes from 1 to 2 once the new child exists.
            Assert.Contains("[CountLabel] \"2\"", WaitFor("[CountLabel] \"2\""));
            Assert.DoesNotContain("!! app error", Output.ToString());
        }

        /// <summary>
        /// Item routes answer with an object, so the cast holds for them.
        /// </summary>
        private JObject ServerItem(int id) => (JObject)ServerJson("items/" + id);

        /// <summary>What the server answers on one of its routes, as the signed-in user.</summary>
        private JToken ServerJson(string route)
        {
            // Each call uses a fresh client that signs in again, and the using block disposes the
            // client when the call ends.
            using (var http = new HttpClient { BaseAddress = new Uri(ServerUrl) })
            {
                var login = http.PostAsync("fennofen/api/session/login", new StringContent("{\"Login\":\"demo\",\"Password\":\"fennofen\"}", Encoding.UTF8, "application/json")).Result;
                // The bearer token is read from the login answer's AuthenticationToken and sent on
                // the GET that follows.
                http.DefaultRequestHeaders.Add("Authorization", "Bearer " + JObject.Parse(login.Content.ReadAsStringAsync().Result)["AuthenticationToken"]);
                // Returns a JArray for list routes such as children and a JObject for single
                // items; callers cast accordingly.
                return JToken.Parse(http.GetStringAsync("fennofen/api/" + route).Result);
            }
        }

        /// <summary>
        /// First throws if the item has no property with that id; member defaults to Value, and
        /// status fields are also read by ValueId.
        /// </summary>
        private static JToken Field(JObject item, string propertyId, string member = "Value") =>
            item["Properties"].First(p => (string)p["PropertyId"] == propertyId)[member];
    }
}
