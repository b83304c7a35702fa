using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using FennofenServer;
using Microsoft.AspNetCore.Builder;
using Phone;
using Xunit;

namespace Fennofen.Tests.Jobs
{
    /// <summary>
    /// The app as a user meets it: the server stand-in on a free loopback port, and the device stand-in starting
    /// the Android head's MainActivity (Apps.Fennofen) with a fresh data folder. Tests drive it with the device's commands.
    /// </summary>
    public abstract class AppSession : IAsyncLifetime
    {
        protected WebApplication Server { get; private set; }
        protected TextPhone Phone { get; private set; }
        protected string Screen => Phone.LastScreen;
        /// <summary>All the phone printed, app errors included (they come before the screen they left).</summary>
        protected StringWriter Output { get; private set; }
        protected string ServerUrl => Server.BaseUrl();

        public async Task InitializeAsync()
        {
            Server = await ServerHost.StartAsync("http://127.0.0.1:0");
            Phone = new TextPhone(Output = new StringWriter(), Path.Combine(Path.GetTempPath(), "fennofen-job-" + Guid.NewGuid().ToString("N")));
            // A new app process: the three-second single-click guards (statics) start unset.
            VelbeRa.Fennofen.Forms.UI.Commands.SingleClickCommand.ResetLastClick();
            VelbeRa.Fennofen.Forms.UI.Commands.SingleClickCommandAsync.ResetLastClick();
            Phone.Boot(Apps.Fennofen);
        }

        public async Task DisposeAsync()
        {
            // The app sleeps as the phone closes it, stopping its web server on the fixed port for the next test's app.
            Phone.Execute("quit");
            Phone.Dispose();
            await Server.DisposeAsync();
            try
            {
                Directory.Delete(Phone.DataDir, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>Runs the commands in order; the screen after the last one is in Screen.</summary>
        protected string Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                Phone.Execute(command);
            }

            return Screen;
        }

        /// <summary>Lets the app work until the screen shows the text (or the time is up); the screen then.</summary>
        protected string WaitFor(string text, int milliseconds = 60000) => WaitUntil(() => Screen.Contains(text), milliseconds);

        /// <summary>Lets the app work until the condition holds (or the time is up); the screen then.</summary>
        protected string WaitUntil(Func<bool> done, int milliseconds = 60000)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < milliseconds)
            {
                Phone.Execute("wait 200");
            }

            return Screen;
        }

        /// <summary>Quits the app and starts it again on the same data folder, as a second start of the phone.</summary>
        protected string Restart()
        {
            var dataDir = Phone.DataDir;
            Do("quit");
            Phone.Dispose();
            Phone = new TextPhone(Output = new StringWriter(), dataDir);
            Phone.Boot(Apps.Fennofen);
            return Screen;
        }

        /// <summary>A new profile for the server (at url, if given) with user demo and PIN 1234, up to the welcome page (its maintenance notice closed).</summary>
        protected string SignIn(string url = null)
        {
            // Each popup is waited for: on a slow machine it can come after the step that opened it.
            Do("tap AutomationId_ProfileMGMT_CreateNewProfile");
            WaitFor("AutomationId_ProfileMGMT_CreateProfileManually");
            Do("tap AutomationId_ProfileMGMT_CreateProfileManually");
            WaitFor("AutomationId_ProfileMGMT_SettingsPage_URL");
            Do("type AutomationId_ProfileMGMT_SettingsPage_URL " + (url ?? ServerUrl), "tap NEXT");
            WaitFor("AutomationId_ProfileMGMT_CustomLogin_UserName");
            Do("type AutomationId_ProfileMGMT_CustomLogin_UserName demo", "type AutomationId_ProfileMGMT_CustomLogin_Password fennofen");
            WaitFor("AutomationId_ProfileMGMT_PINSetupPage_PIN1");
            Do("type AutomationId_ProfileMGMT_PINSetupPage_PIN1 1234", "type AutomationId_ProfileMGMT_PINSetupPage_PIN2 1234");
            WaitFor("WelcomePage");
            return Do("wait 500", "back");
        }
    }
}
