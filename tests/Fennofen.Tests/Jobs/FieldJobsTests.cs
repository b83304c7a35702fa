using System;
using System.IO;
using System.Linq;
using FennofenServer;
using Xunit;

namespace Fennofen.Tests.Jobs
{
    [Collection("Device")]
    public class FieldJobsTests : AppSession
    {
        /// <summary>
        /// The photo's bytes in base64; the annotation test also expects this same text in the
        /// image source handed to the page, and sends it back as the edited image.
        /// </summary>
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC";

        /// <summary>
        /// Looked up on every access, so each assertion reads the item as the server holds it at
        /// that moment, after the app's saves.
        /// </summary>
        private VelbeRa.Fennofen.Dto.ItemDTO PumpSeal => Server.Data().Content.Item(101);

        /// <summary>Signs in and opens the "Replace pump seal" item's comments and attachments (the single-click guard let run out).</summary>
        private string OpenFeed()
        {
            // OpenItem leaves the phone on the item's detail page, where the header popup holds
            // the feed button.
            OpenItem();
            // The closing wait lets the feed's comments and attachments load before the caller
            // reads the screen.
            return Do("tap AutomationId_ItemDetail_HeaderPopupButton", "tap AutomationId_HeaderView_AttachmentsAndComments", "wait 3500");
        }

        private string OpenItem()
        {
            // Every step below waits for the text it needs, since a slow machine can show a page
            // after the step that opened it.
            SignIn();
            Do("tap AutomationId_AppHeader_NavigatorButton", "tap AutomationId_WorkSpace_Navigator_Maintenance");
            WaitFor("AutomationId_Tile_Replace pump seal");
            Do("tap AutomationId_Tile_Replace pump seal");
            WaitFor("AutomationId_Field_Tags");
            // Lets the item's fields finish loading; callers read the field values from the
            // returned screen.
            return Do("wait 3000");
        }

        /// <summary>Puts a photo in the phone's gallery, picks it in the feed and sends it.</summary>
        private string SendGalleryPhoto()
        {
            // The gallery is the DCIM folder under the phone's sdcard folder; CreateDirectory
            // returns the existing folder when a test calls this twice.
            var gallery = Directory.CreateDirectory(Path.Combine(Phone.DataDir, "sdcard", "DCIM"));
            File.WriteAllBytes(Path.Combine(gallery.FullName, "pump.png"), Convert.FromBase64String(Png));
            // "Select picture" picks one photo; the first wait lets the pick land in the panel
            // before Send, the second lets the upload finish.
            return Do("tap AutomationId_FeedPanel_SelectImage", "tap Select picture", "wait 3000", "tap AutomationId_FeedPanel_Send", "wait 3500");
        }

        [Fact]
        public void ACommentAndAGalleryPhotoAreSentFromTheItemsFeed()
        {
            // The "Seal kit ordered" comment is already on the server's item before the test
            // starts.
            Assert.Contains("AutomationId_FeedPanel_InputField", OpenFeed());
            Assert.Contains("Seal kit ordered, arrives Tuesday.", Screen);

            // The comment must reach the server as written by demo, the user SignIn logs in as.
            Do("type AutomationId_FeedPanel_InputField New seal fitted", "tap AutomationId_FeedPanel_Send", "wait 3500");
            Assert.Contains("\"New seal fitted\"", Screen);
            Assert.Contains(PumpSeal.Comments, c => c.Description == "New seal fitted" && c.CreatedBy == "demo");

            SendGalleryPhoto();
            Assert.Contains(PumpSeal.Attachments, a => a.Filename == "pump.png");
            // The new photo shows as a label next to the older comment, so sending did not replace
            // the feed.
            Assert.Contains("Label \"pump.png\"", Screen);
            Assert.Contains("Seal kit ordered, arrives Tuesday.", Screen);
            // Output holds everything the phone printed, so an error left on an earlier screen is
            // caught too.
            Assert.DoesNotContain("!! app error", Output.ToString());

            // A multiple pick sends every photo of the gallery.
            File.WriteAllBytes(Path.Combine(Phone.DataDir, "sdcard", "DCIM", "valve.png"), Convert.FromBase64String(Png));
            // Both gallery files are sent, pump.png a second time, so the server then holds two
            // pump.png attachments.
            Do("tap AutomationId_FeedPanel_SelectImage", "tap Select multiple pictures", "wait 3500");
            Assert.Contains(PumpSeal.Attachments, a => a.Filename == "valve.png");
            Assert.Equal(2, PumpSeal.Attachments.Count(a => a.Filename == "pump.png"));
        }

        [Fact]
        public void AnImageAttachmentOpensAndItsMenuDeletesIt()
        {
            OpenFeed();
            SendGalleryPhoto();
            // Tapping the photo's label opens the attachment popup, whose title shows the name in
            // capitals.
            Do("tap pump.png", "wait 3500");
            Assert.Contains("[AutomationId_AttachmentPopUp_Title] \"PUMP.PNG\"", Screen);

            Do("tap AutomationId_AttachmentPopUp_ContextMenuButton", "wait 500");
            Assert.Contains("[AutomationId_AttachmentPopUp_Annotate] \"Annotate\"", Screen);
            // Deleting closes the popup back to the item page and removes only that attachment;
            // seal-spec.txt, already on the item, stays.
            Do("tap AutomationId_AttachmentPopUp_Delete", "wait 3000");
            Assert.Contains("=== ItemDetailsPage ===", Screen);
            Assert.DoesNotContain("pump.png", Screen);
            Assert.DoesNotContain(PumpSeal.Attachments, a => a.Filename == "pump.png");
            Assert.Contains(PumpSeal.Attachments, a => a.Filename == "seal-spec.txt");
        }

        [Fact]
        public void AnAnnotatedImageReplacesThePhotoOnTheServer()
        {
            OpenFeed();
            SendGalleryPhoto();
            // The context menu needs its short wait to open before Annotate can be tapped.
            Do("tap pump.png", "wait 3500", "tap AutomationId_AttachmentPopUp_ContextMenuButton", "wait 500", "tap AutomationId_AttachmentPopUp_Annotate");
            Assert.Contains("=== ImageAnnotationPage ===", Screen);
            // The page is given the photo as a data URL built from the same base64 text the
            // gallery file was written from.
            Assert.Contains("js> setImageSrc('data:image/png;base64," + Png + "'", Screen);

            // Each typed text is a message as the page would send it: a name, a bar, then its
            // payload.
            Do("type HybridWebView ShowSavingIndicator|", "type HybridWebView GetAnnotatedImagePath|" + Png);
            Assert.Contains("Label \"pump_Edited.jpg\"", WaitFor("Label \"pump_Edited.jpg\""));
            // The upload of the edited image is asynchronous, so the server is polled until it has
            // it.
            WaitUntil(() => PumpSeal.Attachments.Any(a => a.Filename == "pump_Edited.jpg"));

            Assert.Contains(PumpSeal.Attachments, a => a.Filename == "pump_Edited.jpg");
            Assert.DoesNotContain(PumpSeal.Attachments, a => a.Filename == "pump.png");
            // The edit replaces the photo on the server only; the gallery file on the phone is
            // kept.
            Assert.True(File.Exists(Path.Combine(Phone.DataDir, "sdcard", "DCIM", "pump.png")));
        }

        [Fact]
        public void AMultiSelectFieldsPickerSearchesAndAddsAValue()
        {
            // The tags field shows its selected values joined by commas.
            Assert.Contains("[AutomationId_Field_Tags] \"Mechanical, Plumbing\"", OpenItem());

            // The search "saf" leaves Safety and hides Electrical in the picker's list.
            Do("tap AutomationId_Field_Tags", "wait 1500", "type AutomationId_SimpleFilter_SearchEntry saf", "wait 1500");
            Assert.Contains("=== popup MultiSelectValuePickerPopup ===", Screen);
            Assert.DoesNotContain("\"Electrical\"", Screen);

            Do("tap Safety", "back", "wait 2500");
            Assert.Contains("[AutomationId_Field_Tags] \"Mechanical, Safety, Plumbing\"", Screen);
            // Adding Safety makes the server's ids 12, 13 and 14; they are sorted here since the
            // saved order is not checked.
            Assert.Equal(new[] { 12, 13, 14 }, PumpSeal.Properties.First(p => p.PropertyId == "cf12").SelectedValueIds.OrderBy(i => i));

            // A value cleared in the selected view while the search hides its group in the all view.
            Do("wait 3100", "tap AutomationId_Field_Tags");
            WaitFor("=== popup MultiSelectValuePickerPopup");
            // With the search still set, the header action switches the picker to the view of
            // selected values.
            Do("type AutomationId_SimpleFilter_SearchEntry saf", "wait 1500", "tap AutomationId_PopupHeader_ActionButton");
            WaitFor("[AutomationId_CurrentView] \"SELECTED\"");
            Do("tap Mechanical", "back", "wait 2500");
            Assert.Contains("[AutomationId_Field_Tags] \"Safety, Plumbing\"", WaitFor("[AutomationId_Field_Tags] \"Safety, Plumbing\""));
            // Clearing Mechanical leaves 13 and 14, so 12 is Mechanical's id.
            Assert.Equal(new[] { 13, 14 }, PumpSeal.Properties.First(p => p.PropertyId == "cf12").SelectedValueIds.OrderBy(i => i));
            Assert.DoesNotContain("!! app error", Output.ToString());
        }

        [Fact]
        public void AnItemSelectFieldSearchesTheItemsAndSavesThePickedOnesId()
        {
            Assert.Contains("[AutomationId_Field_Asset] \"Pump P-101\"", OpenItem());

            // The current value is marked.
            Assert.Contains("\"Pump P-101\"\n          Label [AutomationId_PickerValue_0_SelectionIcon] \"\\uF192\"", Do("tap AutomationId_Field_Asset", "wait 2500"));
            Do("type AutomationId_SimpleFilter_SearchEntry conv", "wait 2000");
            Assert.Contains("=== popup SingleSelectItemPickerPopup ===", Screen);
            Assert.DoesNotContain("Pump P-101", Screen);

            Do("tap Conveyor C-7", "wait 3000");
            Assert.Contains("[AutomationId_Field_Asset] \"Conveyor C-7\"", Screen);
            // 202 is the server's id of Conveyor C-7, saved as the field's value id.
            Assert.Equal(202, PumpSeal.Properties.First(p => p.PropertyId == "cf13").ValueId);
        }

        [Fact]
        public void ADateAndATimeTypedIntoTheirFieldsAreSaved()
        {
            OpenItem();
            // The due date is on the tab the item opens on; the start time is on the Details tab.
            Do("type Due date 2026-12-24", "wait 2500", "tap AutomationId_Tab_Details", "wait 3500", "type Start time 09:15", "wait 2500");
            Assert.Contains("Label [Control] \"09:15\"", Screen);
            Assert.Equal(new DateTime(2026, 12, 24), Convert.ToDateTime(PumpSeal.Properties.First(p => p.PropertyId == "cf11").Value, System.Globalization.CultureInfo.InvariantCulture));
            // The server keeps the time with seconds, so 09:15 typed is stored as 09:15:00.
            Assert.Equal("09:15:00", Server.Data().Content.Text(PumpSeal.Properties.First(p => p.PropertyId == "cf40")));
        }

        [Fact]
        public void ALocationTapSavesThePhonesPositionAndTheMapRtfAndRelationFieldsOpen()
        {
            OpenItem();
            Do("tap AutomationId_LocationField_Location", "wait 3000");
            // The tap stores the phone's position as latitude and longitude joined by a comma.
            Assert.Contains("\"60.1699,24.9384\"", Screen);
            Assert.Equal("60.1699,24.9384", Server.Data().Content.Text(PumpSeal.Properties.First(p => p.PropertyId == "cf16")));

            Do("tap AutomationId_Tab_Details", "wait 3500", "tap AutomationId_MapField_Site map", "wait 2000");
            Assert.Contains("=== popup MapPopupView", Screen);
            Do("back", "wait 1500", "tap AutomationId_RtfField_Instructions", "wait 2000");
            Assert.Contains("/items/101/fields/cf44.html", Screen);
            // The page's address is taken from the screen and fetched over HTTP to check the HTML
            // the server serves for the field.
            var rtf = System.Text.RegularExpressions.Regex.Match(Screen, @"http\S+/items/101/fields/cf44\.html\S*").Value;
            Assert.Contains("<div><p>Close the valve before opening the pump.</p></div>", new System.Net.Http.HttpClient().GetStringAsync(rtf).Result);
            Do("back", "wait 1500", "tap AutomationId_Field_Related order", "wait 2000");
            Assert.Contains("component=ItemRelationView&parentItemServerId=101&fieldId=45", Screen);

            // The relation view's page reads the field's items from the app's web server while the phone works on.
            var related = new System.Net.Http.HttpClient().GetStringAsync(VelbeRa.Fennofen.Core.MobileApi.MobileApiParameters.BaseUrl + "/api/items/relation/101/45");
            // Polled with short waits instead of blocking on Result, so the phone goes on working
            // while the request is open.
            while (!related.IsCompleted)
            {
                Do("wait 100");
            }

            // Single throws unless the relation holds exactly one item.
            Assert.Equal("Lubricate conveyor", (string)Newtonsoft.Json.Linq.JObject.Parse(related.Result)["Items"].Single()["Title"]);
        }

        [Fact]
        public void AnRtfFieldWithAPdfObjectThatHasNoPdfAddressOpens()
        {
            // Changed on the server before the item is opened, so the app loads the object whose
            // data is a bare file name.
            PumpSeal.Properties.First(p => p.PropertyId == "cf44").Value = "<object type=\"application/pdf\" data=\"manual.pdf\"></object>";
            OpenItem();
            Do("tap AutomationId_Tab_Details", "wait 3500", "tap AutomationId_RtfField_Instructions");
            Assert.Contains("/items/101/fields/cf44.html", WaitFor("/items/101/fields/cf44.html"));
            Do("wait 1000");
            Assert.DoesNotContain("!! app error", Output.ToString());
        }

        [Fact]
        public void ASignatureDrawnOnThePadIsSavedWithWhoSigned()
        {
            OpenItem();
            Do("tap AutomationId_Tab_Evidence", "wait 3500", "tap AutomationId_SignatureField_Signature");
            WaitFor("=== popup SignaturePopUp ===");
            // The swipe draws a stroke on the empty pad; back closes the popup and saves the
            // signature.
            Do("swipe right SignaturePad_Notsigned", "type SignaturePopup_Person J. Smith", "back", "wait 3000");
            Assert.Contains("=== ItemDetailsPage ===", Screen);
            // The field's value is an object, so it is serialised to find the signer's name in it.
            Assert.Contains("J. Smith", Newtonsoft.Json.JsonConvert.SerializeObject(PumpSeal.Properties.First(p => p.PropertyId == "cf15").Value));
        }

        [Fact]
        public void ATransitionAsksItsParametersThenItsRequiredFieldsBeforeItRuns()
        {
            OpenItem();
            Do("tap COMPLETE", "wait 2500");
            // The transition first asks its parameters in a popup.
            Assert.Contains("=== popup ParametersPopUp ===", Screen);

            Do("type AutomationId_Field_Completion note Seal replaced", "tap Automation_ScriptOverlay_Execute", "wait 3000");
            Assert.Contains("[TitleLabel] \"Fill in Complete\"", Screen);
            // Running with the note moves the status field sf7 to value 2 and asks the
            // transition's required fields.
            Assert.Equal(2, PumpSeal.Properties.First(p => p.PropertyId == "sf7").ValueId);

            Do("type AutomationId_Field_Remark Fitted new seal", "wait 1000", "tap AutomationId_FlowControlButton_Proceed", "wait 3000");
            Assert.Contains("=== ItemDetailsPage ===", Screen);
            Assert.DoesNotContain("COMPLETE", Screen);
            // After Proceed the status is 3 and the COMPLETE button is gone from the page.
            Assert.Equal(3, PumpSeal.Properties.First(p => p.PropertyId == "sf7").ValueId);
            Assert.Equal("Fitted new seal", Server.Data().Content.Text(PumpSeal.Properties.First(p => p.PropertyId == "cf17")));
        }
    }
}
