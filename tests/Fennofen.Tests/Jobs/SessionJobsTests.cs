using Xunit;

namespace Fennofen.Tests.Jobs
{
    [Collection("Device")]
    public class SessionJobsTests : AppSession
    {
        [Fact]
        public void ANewProfileSignsInToTheWelcomePageAndLoggingOutReturnsToTheProfiles()
        {
            Assert.Contains("[AutomationId_ProfileMGMT_CreateNewProfile] \"NEW PROFILE\"", Screen);

            SignIn();
            Assert.Contains("=== WelcomePage ===", Screen);
            Assert.Contains("\"Good ", Screen);

            Do("tap AutomationId_AppHeader_LogoutButton", "tap Yes");
            Assert.Contains("=== ProfilesListPage ===", Screen);
            Assert.Contains("[AutomationId_ProfileMGMT_ProfileCard_demo] \"demo\"", Screen);
            Assert.DoesNotContain("!! app error", Screen);
        }
    }
}
