/*
 * Boots the Trace app on the text phone and checks, through the screen text after each tap, that a
 * marker or colour pick moves the white highlight from the old choice to the new one and sends the
 * matching script call to the annotation page.
 */
using System.IO;
using Phone;
using Xunit;

namespace Fennofen.Tests.DeviceStandIn
{
    // The device stand-in holds one app at a time (Forms' platform services are process-wide).
    [Collection("Device")]
    public class TraceOnDeviceTests
    {
        [Fact]
        public void MarkerAndColourPicksShowAndReachTheAnnotationPage()
        {
            // The StringWriter takes the phone's log. LastScreen holds only the screen drawn by
            // the latest command.
            using var phone = new TextPhone(new StringWriter());
            phone.Boot(Apps.Trace);
            Assert.Contains("[AutomationId_Trace_PencilMarker] \"\\uE923\" color=White", phone.LastScreen);
            Assert.Contains("Frame [AutomationId_Trace_AzureColor] border=White", phone.LastScreen);

            phone.Execute("tap AutomationId_Trace_HighlightMarker");
            Assert.Contains("js> selectMarker('HighlightMarker')", phone.LastScreen);
            Assert.Contains("[AutomationId_Trace_HighlightMarker] \"\\uE91D\" color=White", phone.LastScreen);
            Assert.Contains("[AutomationId_Trace_PencilMarker] \"\\uE923\" color=Gray", phone.LastScreen);

            phone.Execute("tap AutomationId_Trace_SeaGreenColor");
            Assert.Contains("js> selectColor('#2E8B57')", phone.LastScreen);
            Assert.Contains("Frame [AutomationId_Trace_SeaGreenColor] border=White", phone.LastScreen);
            Assert.Contains("Frame [AutomationId_Trace_AzureColor] border=Gray", phone.LastScreen);

            // Picking the selected colour again sends nothing to the page.
            phone.Execute("tap AutomationId_Trace_SeaGreenColor");
            // LastScreen shows only this tap's result, so no "js>" line proves the repeated pick
            // sent no call.
            Assert.DoesNotContain("js>", phone.LastScreen);
        }
    }
}
