/*
 * Signs in, reloads and signs out against a loopback server through the profile services that
 * CoreInitializer registers, with storage rooted in a temporary folder. InitializeAsync starts the
 * server on a port the OS picks, registers Core and then swaps in the folder storage. The tests
 * then drive IProfileService and IProfileLoader and check results on the stored rows, the
 * current-profile state or the thrown exceptions. SignIn is the shared path: API info, then
 * credentials, then a PIN, then Save. The server's seeded user, workspaces, tokens and one-time QR
 * tokens are what the expected values come from.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using FennofenServer;
using Microsoft.AspNetCore.Builder;
using Prism.DryIoc;
using Prism.Ioc;
using VelbeRa.Fennofen.Core;
using VelbeRa.Fennofen.Core.Analytics.Data;
using VelbeRa.Fennofen.Core.Analytics.Storage;
using VelbeRa.Fennofen.Core.Analytics.Sync;
using VelbeRa.Fennofen.Core.Entities;
using VelbeRa.Fennofen.Core.Exceptions;
using VelbeRa.Fennofen.Core.RestClient;
using VelbeRa.Fennofen.Core.Services.Database;
using VelbeRa.Fennofen.Core.Services.MaintenanceService;
using VelbeRa.Fennofen.Core.Services.ProfileService;
using VelbeRa.Fennofen.Core.Services.Storage;
using VelbeRa.Fennofen.Dto;
using Xunit;

namespace Fennofen.Tests.CoreServices
{
    /// <summary>The Core profile services as CoreInitializer registers them, against the server stand-in on a free loopback port.</summary>
    public class ProfileServicesTests : IAsyncLifetime
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own folder,
        /// container and server, and no stored profile leaks between tests.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "fennofen-core-" + Guid.NewGuid().ToString("N"));
        private readonly DryIocContainerExtension _container = new DryIocContainerExtension(DryIocContainerExtension.DefaultRules);
        private WebApplication _server;
        private string _url;

        /// <summary>
        /// Resolved on every use, so it reflects whatever the container holds at that moment,
        /// including the storage registered in InitializeAsync.
        /// </summary>
        private IProfileService Profiles => _container.Resolve<IProfileService>();
        // GetAll hands its profiles to the UI thread, which no device drains here: the stored rows are read directly.
        private System.Collections.Generic.List<Profile> Stored => ((ProfilesDatabaseService)_container.Resolve<IProfilesDatabaseService>()).GetProfiles();

        public async Task InitializeAsync()
        {
            // Port 0 lets the OS pick a free port, so BaseUrl reads back the address the server
            // actually bound.
            _server = await ServerHost.StartAsync("http://127.0.0.1:0");
            _url = _server.BaseUrl();
            CoreInitializer.Register(_container);
            // Registered after CoreInitializer.Register so this folder-backed storage is the one
            // resolved, and every database file lands under _root.
            _container.RegisterInstance<IStorageService>(new FolderStorage(_root));
        }

        public async Task DisposeAsync()
        {
            // The server is stopped before the folder is removed; the Exists check covers tests
            // that never wrote anything, such as a refused password.
            await _server.DisposeAsync();
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        /// <summary>
        /// Goes through GetApiInfo, then CreateByUserInput, then Save. A refused password throws
        /// from this chain before Save runs, and signing in again to a stored account throws as
        /// well, as the tests below show.
        /// </summary>
        private async Task<Profile> SignIn(string password = "fennofen")
        {
            var profile = await Profiles.CreateByUserInput(await Profiles.GetApiInfo(_url), "demo", password);
            // The PIN is set before Save, so the stored row and later reloads carry "1234".
            profile.ProfileInfo.Pin = "1234";
            return await Profiles.Save(profile);
        }

        [Fact]
        public async Task ALoginWithTheRightPasswordStoresTheProfileWithItsTokenAndUser()
        {
            await SignIn();

            // Single also asserts that exactly one profile row exists.
            var stored = Stored.Single();
            Assert.False(string.IsNullOrEmpty(stored.ProfileInfo.Token));
            // Comparing tuples checks several fields in one assertion and shows all of them if any
            // differs; the locale comes from the server's user.
            Assert.Equal(("demo", "en-GB", "1234", _url), (stored.UserInfo.Name, stored.UserInfo.LocaleCode, stored.ProfileInfo.Pin, stored.ApiInfo.ApiUrl));
            Assert.Equal((ProfileType.Manual, AuthenticationType.Forms), (stored.ProfileType, stored.ApiInfo.AuthenticationType));
            Assert.NotEmpty(stored.ApiInfo.Features.Features);
        }

        [Fact]
        public async Task AWrongPasswordIsRefusedAsUnauthorisedAndStoresNothing()
        {
            var error = await Assert.ThrowsAsync<FennofenApiException>(() => SignIn("wrong"));

            Assert.Equal((FennofenApiException.ErrorEnum.Unauthorized, "Invalid user name or password."), (error.ErrorType, error.Message));
            // The failed sign-in must leave the profile table empty, not half-written.
            Assert.Empty(Stored);
        }

        [Fact]
        public async Task LoadingAProfileMakesItCurrentWithItsSetupAndDatabaseAndLogoutEndsIt()
        {
            // LoadProfile returns the same instance it makes current, which Assert.Same checks
            // next.
            var profile = await _container.Resolve<IProfileLoader>().LoadProfile(await SignIn());

            Assert.True(Profiles.UserIsLoggedIn);
            Assert.Same(profile, Profiles.CurrentProfile);
            Assert.Equal((_url.TrimEnd('/') + "/", 30, HomePageType.WelcomePage), (Profiles.CurrentDomain, profile.InactiveSessionDuration, profile.UserInfo.UserSettings.HomePageType));
            Assert.Equal("list1", Profiles.GetFirstChildInNavGroupByWorkspaceId(1).ListId);
            Assert.Equal("Inspections", Profiles.GetWorkspaceById(2).Label);
            Assert.True(_container.Resolve<IDatabaseService>().IsInitialized);

            // Deactivating must both log the user out and close the profile's database, checked in
            // that order below.
            await Profiles.DeactivateCurrentProfile();

            Assert.False(Profiles.UserIsLoggedIn);
            Assert.False(_container.Resolve<IDatabaseService>().IsInitialized);
        }

        [Fact]
        public async Task StoredAnalyticsEventsGoToTheSignedInProfilesServer()
        {
            var storage = _container.Resolve<IEventStorage>();
            // The event is stored before anyone signs in.
            await storage.Add(new EventLog { Message = "Opened list" });
            var sync = _container.Resolve<IAzureEventLogSync>();
            // With no profile loaded the sync sends nothing and reports 0, and the event stays
            // unsynced.
            Assert.Equal(0, await sync.Sync());

            await _container.Resolve<IProfileLoader>().LoadProfile(await SignIn());

            // After loading, the same sync instance sends the earlier event; GetUnsynced(10)
            // returning nothing shows none is left.
            Assert.True(await sync.Sync() > 0);
            Assert.Empty(await storage.GetUnsynced(10));
        }

        [Fact]
        public async Task ThePinAndTheWrongPinLockOutlastARestart()
        {
            var profile = await SignIn();
            profile.ProfileInfo.IncorrectPinAttempts = 3;
            profile.ProfileInfo.PinEntryUnlockTime = DateTime.Now.AddMinutes(1);
            // The lock fields are saved with the profile so they can be read back after the
            // simulated restart.
            await Profiles.Save(profile);

            // A new ProfileService over a new ProfilesDatabaseService on the same folder reads
            // only what was written to disk, as after an app restart.
            var reopened = new ProfileService(_container.Resolve<IRestClient>(), new ProfilesDatabaseService(new FolderStorage(_root)), null);
            var stored = await reopened.Get(profile.Id);

            Assert.Equal(("1234", 3), (stored.ProfileInfo.Pin, stored.ProfileInfo.IncorrectPinAttempts));
            // The unlock time is one minute ahead, so the PIN is locked now and unlocked two
            // minutes from now.
            Assert.True(stored.ProfileInfo.IsPinLocked(DateTime.Now));
            Assert.False(stored.ProfileInfo.IsPinLocked(DateTime.Now.AddMinutes(2)));
        }

        [Fact]
        public async Task AnExpiredTokenRaisesOnTokenExpired()
        {
            var profile = await _container.Resolve<IProfileLoader>().LoadProfile(await SignIn());
            // FirstAsync().ToTask() subscribes at once, so the event is caught even though it
            // fires only during the LoadProfile call below.
            var expired = _container.Resolve<IProfileBasedRestClient>().OnTokenExpired.FirstAsync().ToTask();
            // Invalidates every issued token on the server, so reloading the same profile is
            // refused as unauthorised.
            _server.Data().ExpireTokens();

            var error = await Assert.ThrowsAsync<FennofenApiException>(async () => await _container.Resolve<IProfileLoader>().LoadProfile(profile));

            Assert.Equal((FennofenApiException.ErrorEnum.Unauthorized, "Unauthorized"), (error.ErrorType, error.Message));
            Assert.Same(profile, await expired);
            // The expiry both raises the event with the affected profile and ends the session.
            Assert.False(Profiles.UserIsLoggedIn);
        }

        [Fact]
        public async Task AQrCodeSignsInOnceWithItsOneTimeToken()
        {
            // The QR data is the server URL plus a "profile" path and a token query; it yields a
            // profile of type Qr.
            var profile = await Profiles.CreateWithQrData(_url + "profile?token=demo-qr-1");
            Assert.Equal((ProfileType.Qr, "demo"), (profile.ProfileType, profile.UserInfo.Name));
            Assert.False(string.IsNullOrEmpty(profile.ProfileInfo.Token));

            // The token is one-time, so the same QR data is refused on a second use.
            var error = await Assert.ThrowsAsync<FennofenApiException>(async () => await Profiles.CreateWithQrData(_url + "profile?token=demo-qr-1"));
            Assert.Equal("Invalid one time token.", error.Message);
        }

        [Fact]
        public async Task TheSamlPagesSessionCookieSignsIn()
        {
            var cookies = new CookieContainer();
            // HttpClient with its own cookie container plays the browser; the handler follows
            // redirects and keeps the session cookie.
            using (var browser = new HttpClient(new HttpClientHandler { CookieContainer = cookies }))
            {
                var page = await browser.PostAsync(_url + "fennofen/saml/signin", new FormUrlEncodedContent(new[] { KeyValuePair("username", "demo"), KeyValuePair("password", "fennofen") }));
                // RequestMessage holds the last request after redirects, so this checks that the
                // sign-in form ended on the samllogin endpoint.
                Assert.EndsWith("/fennofen/api/session/samllogin", page.RequestMessage.RequestUri.AbsolutePath);
            }

            // The browser's cookies are handed over with the name of the session cookie to look
            // for, and Core exchanges that cookie for a profile with a token.
            var profile = await Profiles.GetUserProfileWithSaml(await Profiles.GetApiInfo(_url), cookies.GetAllCookies().ToArray(), SessionRoutes.SamlCookie);

            Assert.Equal("demo", profile.UserInfo.Name);
            Assert.False(string.IsNullOrEmpty(profile.ProfileInfo.Token));
        }

        [Fact]
        public async Task AMaintenanceNoticeShowsOnceAShownNoticeIsRemembered()
        {
            await _container.Resolve<IProfileLoader>().LoadProfile(await SignIn());
            var maintenance = _container.Resolve<IMaintenanceService>();

            // A fresh profile starts with the notice not yet shown; SetIsAlreadyShown must
            // persist, as the next read shows.
            Assert.False((await maintenance.GetMaintenanceModel()).IsAlreadyShown);
            await maintenance.SetIsAlreadyShown();
            Assert.True((await maintenance.GetMaintenanceModel()).IsAlreadyShown);
        }

        [Fact]
        public async Task SigningInAgainToAStoredAccountHandsBackTheStoredProfileWithTheNewToken()
        {
            var stored = await SignIn();

            // The second SignIn hits the same account and throws, and the exception carries the
            // stored profile.
            var error = await Assert.ThrowsAsync<ProfileAlreadyExistsException>(() => SignIn());

            Assert.Equal(stored.Id, error.Profile.Id);
            // The profile in the exception has the same Id but the token from the new sign-in.
            Assert.NotEqual(stored.ProfileInfo.Token, error.Profile.ProfileInfo.Token);
            Assert.Single(Stored);
        }

        [Theory]
        [InlineData("http://127.0.0.1:1/", typeof(FennofenApiException))]
        [InlineData("{server}nothing-here/", typeof(FennofenException))]
        [InlineData("not a url", typeof(FennofenException))]
        public async Task AnAddressThatIsNoReachableFennofenServerGivesNoApiInfo(string address, Type error)
        {
            // Record.ExceptionAsync captures instead of asserting, so each case can check its own
            // type; "{server}" becomes the test server's URL.
            var exception = await Record.ExceptionAsync(async () => await Profiles.GetApiInfo(address.Replace("{server}", _url)));

            // IsType requires the exact type, so an unreachable port must give
            // FennofenApiException, while a wrong path or a malformed URL gives FennofenException.
            Assert.IsType(error, exception);
        }

        [Theory]
        [InlineData("{server}profile")]
        [InlineData("{server}?token=demo-qr-2")]
        [InlineData("demo-qr-2")]
        public async Task QrDataWithoutAServerAndTokenIsRefused(string qrData)
        {
            // Each case lacks the "profile" path, the token or the server address, and all must
            // fail with the same invalid-app-link message; ThrowsAsync also requires the exact
            // type.
            var error = await Assert.ThrowsAsync<FennofenException>(async () => await Profiles.CreateWithQrData(qrData.Replace("{server}", _url)));

            Assert.Equal(LocalizationResources.AppResources.InvalidAppLink, error.Message);
        }

        /// <summary>
        /// Builds the form fields for the SAML sign-in post.
        /// </summary>
        private static System.Collections.Generic.KeyValuePair<string, string> KeyValuePair(string key, string value) =>
            new System.Collections.Generic.KeyValuePair<string, string>(key, value);

        /// <summary>
        /// Storage whose root is the test's temporary folder; RootFolder is read-only and fixed at
        /// construction.
        /// </summary>
        private class FolderStorage : BaseStorageService
        {
            public FolderStorage(string root)
            {
                RootFolder = root;
            }

            public override string RootFolder { get; }
        }
    }
}
