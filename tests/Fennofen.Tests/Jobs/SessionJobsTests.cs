/*
 * Drives the app's profile and session flows on the device: creating a profile by sign-in or QR
 * code, PIN checks and lockouts, logout, session expiry, rejected tokens, proxy credentials and
 * the debug center's reset. Each test acts through Do and WaitFor and asserts on Screen. Some
 * tests reach into the running app's Prism container to read or change stored profiles, or to
 * register a UserActivityService driven by a test clock. Card is the demo profile's entry on the
 * profiles list, and its presence tells whether that profile is stored.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using FennofenServer;
using Prism;
using Prism.Ioc;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.UserActivityService;
using Xunit;

namespace Fennofen.Tests.Jobs
{
    [Collection("Device")]
    public class SessionJobsTests : AppSession
    {
        const string Card = "[AutomationId_ProfileMGMT_ProfileCard_demo] \"demo\"";

        /// <summary>
        /// Resolves services from the running app's Prism container.
        /// </summary>
        static T Resolve<T>() => PrismApplicationBase.Current.Container.Resolve<T>();
        // The stored profiles, read without blocking the phone's UI thread (GetAll hands them to it).
        static System.Collections.Generic.List<Profile> StoredProfiles() => ((ProfilesDatabaseService)Resolve<IProfilesDatabaseService>()).GetProfiles();

        [Fact]
        public void ANewProfileSignsInToTheWelcomePageAndLoggingOutReturnsToTheProfiles()
        {
            Assert.Contains("[AutomationId_ProfileMGMT_CreateNewProfile] \"NEW PROFILE\"", Screen);
            // With no profile a link asks for its server.
            Do("link velbera://" + new Uri(ServerUrl).Authority + "/workspace/1");
            // The link's authority is offered back as an https server URL for a new profile.
            Assert.Contains("\"https://" + new Uri(ServerUrl).Authority + "/\"", WaitFor("ProfileUrlValidationPopup"));
            Do("back");

            SignIn();
            Assert.Contains("=== WelcomePage ===", Screen);
            // Only the greeting's first word is checked.
            Assert.Contains("\"Good ", Screen);

            Assert.Contains("Do you want to log out?", Do("tap AutomationId_AppHeader_LogoutButton"));
            Do("tap Yes");
            Assert.Contains("=== ProfilesListPage ===", Screen);
            // Logging out keeps the profile, and its card is back on the list.
            Assert.Contains(Card, WaitFor(Card));
            Assert.DoesNotContain("!! app error", Output.ToString());

            // The session ended: a link asks for the profile's PIN.
            Do("link velbera://" + new Uri(ServerUrl).Authority + "/workspace/1");
            Assert.Contains("=== popup PinValidationPopup ===", WaitFor("PinValidationPopup"));
            Do("type AutomationId_ProfileMGMT_ValidationPage_PIN 1234");
            // After the PIN, the link's workspace opens on its cover page; 1234 is also the PIN
            // the other tests use for demo.
            Assert.Contains("=== WorkspaceCoverPage", WaitFor("=== WorkspaceCoverPage"));
        }

        [Fact]
        public void ScanningTheRegistrationQrCodeCreatesTheProfileAndAsksForItsPin()
        {
            // The camera reads the server's profile URL with a registration token, and the 2.5 s
            // wait lets the profile be created before the PIN is asked for.
            Do("tap AutomationId_ProfileMGMT_CreateNewProfile", "camera " + ServerUrl + "profile?token=demo-qr-1", "wait 2500");
            Assert.Contains("=== popup PinSetupPopup ===", Screen);
            Assert.Contains("Set a PIN for demo", Screen);

            // The same PIN is typed twice to confirm it.
            Do("type AutomationId_ProfileMGMT_PINSetupPage_PIN1 1234", "type AutomationId_ProfileMGMT_PINSetupPage_PIN2 1234", "wait 2000", "back");
            Assert.Contains("=== WelcomePage ===", Screen);
            Restart();
            // The card is still there after a restart, so the profile was stored.
            Assert.Contains(Card, WaitFor(Card));

            // A failed scan returns to the list as the root: back leaves the app, not for the loading spinner.
            Do("tap AutomationId_ProfileMGMT_CreateNewProfile", "camera hello world");
            // A code that is no profile URL ends at a page with an OK button.
            WaitFor("AutomationId_FlowControlButton_OK");
            Do("tap OK", "back");
            Assert.True(Phone.Closed);
        }

        [Fact]
        public void AfterARestartTheProfileOpensWithItsPinAndCanBeDeleted()
        {
            SignIn();
            Restart();
            Assert.Contains(Card, WaitFor(Card));

            Do("tap demo", "type AutomationId_ProfileMGMT_ValidationPage_PIN 9999");
            // A wrong PIN keeps the entry open with an Incorrect PIN message, and the right one
            // typed after it still signs in.
            Assert.Contains("\"Incorrect PIN\"", Screen);
            Do("type AutomationId_ProfileMGMT_ValidationPage_PIN 1234", "wait 2000", "back");
            Assert.Contains("=== WelcomePage ===", Screen);

            // Logs out, opens the profile's card and deletes it, confirming with OK.
            Do("tap AutomationId_AppHeader_LogoutButton", "tap Yes", "tap demo", "tap AutomationId_Profile_Delete", "tap OK", "wait 500");
            Assert.Contains("=== ProfilesListPage ===", Screen);
            Assert.DoesNotContain(Card, Screen);
        }

        [Theory]
        [InlineData(2, "Incorrect PIN. The profile is blocked for one minute.")]
        [InlineData(4, "Incorrect PIN. The profile is blocked for five minutes.")]
        [InlineData(5, "The profile was deleted after too many incorrect PIN attempts.")]
        public void WrongPinsCountedBeforeARestartBlockTheEntryAndTheLastOneDeletesTheProfile(int wrongPinsBefore, string message)
        {
            SignIn();
            var profiles = Resolve<IProfileService>();
            var profile = StoredProfiles().Single();
            profile.ProfileInfo.IncorrectPinAttempts = wrongPinsBefore;
            // Writes the earlier failures straight into the stored profile and waits for the save,
            // so the restarted app starts from that count.
            profiles.Save(profile).Wait();
            Restart();

            WaitFor(Card);
            // One more wrong PIN on top of them: with 2 earlier failures it blocks the profile for
            // one minute, with 4 for five minutes, and with 5 it deletes the profile.
            Do("tap demo", "type AutomationId_ProfileMGMT_ValidationPage_PIN 9999", "wait 2000");
            Assert.Contains(message, Screen);
            // In each case the PIN field is gone, so no further try can be typed.
            Assert.DoesNotContain("AutomationId_ProfileMGMT_ValidationPage_PIN", Screen);
            // Only the row with 5 earlier failures expects the profile to be gone from storage.
            Assert.Equal(wrongPinsBefore < 5, StoredProfiles().Any());
        }

        [Fact]
        public void AfterTheSessionRanOutWhileTheAppWasAwayItReturnsToTheProfiles()
        {
            // The service reads the time through the lambda, which captures this local variable,
            // so each reassignment below moves the app's time without any waiting; it is
            // registered before sign-in.
            var clock = DateTime.UtcNow;
            ((IContainerRegistry)PrismApplicationBase.Current.Container).RegisterInstance<IUserActivityService>(new UserActivityService(() => clock));
            SignIn();

            // 30 minutes of the demo user's session: a touch restarts them, coming back after them logs out.
            clock = clock.AddMinutes(20);
            // At 20 minutes, the tap restarts the 30 minutes.
            Do("tap AutomationId_WelcomePage_WelcomeMessage");
            clock = clock.AddMinutes(20);
            Do("sleep", "resume");
            // Resumed 20 minutes after the touch, within 30, so the welcome page stays.
            Assert.Contains("=== WelcomePage ===", Screen);
            clock = clock.AddMinutes(31);
            // Another 31 minutes is past 30 since the last touch, even if the previous resume
            // counted as one, so resuming logs out to the profiles list.
            Do("sleep", "resume", "wait 500");
            Assert.Contains("=== ProfilesListPage ===", Screen);
            Assert.Contains(Card, WaitFor(Card));
        }

        [Fact]
        public void ATokenTheServerNoLongerAcceptsLeadsBackToSignIn()
        {
            SignIn();
            Do("tap AutomationId_AppHeader_NavigatorButton", "tap AutomationId_WorkSpace_Navigator_Maintenance", "tap Work orders", "wait 1000");
            // The server now rejects the token the app holds, and the global search that follows
            // is the next request to meet it.
            Server.Data().ExpireTokens();
            Do("tap AutomationId_AppHeader_GlobalSearchButton", "type AutomationId_GlobalSearchPopup_SearchField pump");
            // The reason shows over the profiles list, then the sign-in.
            Assert.Contains("\"Authentication failed.\"", WaitFor("=== popup AlertMessagePage === (over ProfilesListPage)"));
            // Confirming the alert leads to manual sign-in over the same profiles list.
            Assert.Contains("=== popup ManualProfileAuthenticationPopup === (over ProfilesListPage)", Do("tap OK", "wait 500"));

            // Entering the credentials again signs the same user back in.
            Do("type AutomationId_ProfileMGMT_CustomLogin_UserName demo", "type AutomationId_ProfileMGMT_CustomLogin_Password fennofen", "wait 2000");
            Assert.Contains("WelcomePage", Screen);
        }

        [Fact]
        public void AProxyAskingForCredentialsGetsThemOnTheNextTry()
        {
            // The phone's network proxy: it refuses every request until it is sent credentials (and then too).
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            // Collects the header lines of every request the proxy sees, across all connections,
            // for the final check.
            var seen = new ConcurrentQueue<string>();
            proxy.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    // One request per connection: headers are read up to the blank line, then each
                    // request gets a 407 with a Basic challenge for realm corp, and the connection
                    // is closed.
                    using var client = await proxy.AcceptTcpClientAsync();
                    using var stream = client.GetStream();
                    var request = new StreamReader(stream, Encoding.ASCII);
                    for (var line = await request.ReadLineAsync(); !string.IsNullOrEmpty(line); line = await request.ReadLineAsync())
                        seen.Enqueue(line);
                    var answer = Encoding.ASCII.GetBytes("HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"corp\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    await stream.WriteAsync(answer);
                }
            });
            // Set before Restart so that the restarted app goes through this proxy; the finally
            // block clears it and stops the listener even when an assertion fails.
            Java.Lang.JavaSystem.NetworkProxy = "http://" + proxy.LocalEndpoint;
            try
            {
                Restart();
                Do("tap AutomationId_ProfileMGMT_CreateNewProfile", "tap AutomationId_ProfileMGMT_CreateProfileManually",
                    "type AutomationId_ProfileMGMT_SettingsPage_URL http://fennofen.example", "wait 1000");
                // The proxy's 407 on the typed server URL brings up the proxy sign-in popup.
                Assert.Contains("=== popup ProxyAuthenticationPopup ===", Screen);

                Do("type AutomationId_ProfileMGMT_CustomLogin_UserName proxyuser", "type AutomationId_ProfileMGMT_CustomLogin_Password secret");

                // A web view answers the proxy's challenge with them, and no other server's.
                var client = new VelbeRa.Fennofen.Android.Renderers.ProxyWebClient(new VelbeRa.Fennofen.Android.Renderers.CustomWebViewRenderer(Android.App.Application.Context));
                var fromProxy = new Android.Webkit.HttpAuthHandler();
                var fromSite = new Android.Webkit.HttpAuthHandler();
                client.OnReceivedHttpAuthRequest(null, fromProxy, "127.0.0.1", "corp");
                client.OnReceivedHttpAuthRequest(null, fromSite, "fennofen.example", "corp");
                Assert.Equal("proceed as proxyuser", fromProxy.Answer);
                Assert.Equal("cancel", fromSite.Answer);

                Do("tap NEXT", "tap NEXT", "wait 1000");
                // A Basic header carries user:password in base64, so this exact line must be among
                // the requests the proxy saw.
                Assert.Contains("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("proxyuser:secret")), seen);
            }
            finally
            {
                Java.Lang.JavaSystem.NetworkProxy = null;
                proxy.Stop();
            }
        }

        [Fact]
        public void TheDebugCenterOpensFromTheLogoAndCanDeleteAllProfiles()
        {
            SignIn();
            // The debug center opens on a double tap of the logo.
            Do("doubletap AutomationId_AppHeader_Logo");
            Assert.Contains("[AutomationId_DebugCenter_Popup]", Screen);

            // Its reset removes every profile, so the list no longer shows the demo card.
            Do("tap ResetForUiTests", "wait 1000");
            Assert.Contains("=== ProfilesListPage ===", Screen);
            Assert.DoesNotContain(Card, Screen);
        }
    }
}
