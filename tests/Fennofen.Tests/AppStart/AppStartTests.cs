using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Fennofen.Tests.AppStart
{
    // Each start runs the device in a process of its own, as Android starts an app: Forms and the app keep
    // process-wide state.
    [Collection("Device")]
    public class AppStartTests
    {
        [Fact]
        public void TheDeviceStartsTheAppThroughMainActivityToTheProfilesList()
        {
            var data = Path.Combine(Path.GetTempPath(), "appstart-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Device.dll"), "--data", data },
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using var device = Process.Start(start);
            // On a loaded machine the first screen can come before the app's first page: the phone runs on until it shows.
            var screen = "";
            var clock = Stopwatch.StartNew();
            for (string line; (line = device.StandardOutput.ReadLine()) != null;)
            {
                screen += line + "\n";
                if (line.StartsWith("=== "))
                {
                    if (line == "=== ProfilesListPage ===" || clock.ElapsedMilliseconds > 60000)
                        break;
                    device.StandardInput.WriteLine("wait 200");
                }
            }

            device.StandardInput.WriteLine("quit");
            device.StandardInput.Close();
            screen += device.StandardOutput.ReadToEnd();
            Assert.True(device.WaitForExit(60000));

            Assert.DoesNotContain("!! app error", screen);
            Assert.Contains("=== ProfilesListPage ===", screen);
            Assert.Contains("[AutomationId_ProfileMGMT_CreateNewProfile] \"NEW PROFILE\"", screen);
            // The app keeps its files in its Android files folder, under the device's data folder.
            Assert.True(File.Exists(Path.Combine(data, "files", "Databases", "profiles.db3")), screen);
        }
    }
}
