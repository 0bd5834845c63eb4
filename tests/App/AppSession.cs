using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Android.StandIn;
using Android.Support.V4.View;
using BusinessLogic;
using Common;
using Sellaza.AndroidUI;
using Sellaza.Tests.Integration;
using Xunit;
using EndPoint = Common.EndPoint;
using Globals = BusinessLogic.Globals;

namespace AppTests
{
    /// <summary>
    /// The app started on the stand-in device as a user finds it after the setup wizard (consent
    /// given, the hub stand-in saved, the new-version note seen), up to its main screen with the
    /// session started; a test plays the runner's finger commands on it.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public readonly StandIn Hub;

        /// <summary>Where the app starts: the main screen, the main screen with the new-version note, the setup wizard (consent given, no hub saved).</summary>
        public enum Start { MainScreen, NewVersionNote, Wizard }

        public AppSession(Start start = Start.MainScreen, params string[] hubArgs)
        {
            Hub = new StandIn(hubArgs);
            // The app's statics outlive a session in this test process; a new process starts without a session.
            Globals.Init(null, null, null, null, null);
            Device.DataDir = Directory.CreateTempSubdirectory().FullName;
            Device.PackageName = typeof(MainApplication).Assembly.GetName().Name.ToLowerInvariant();
            SettingsManager.Instance.SetHasAcceptedGdprTerms(null);
            if (start != Start.Wizard)
            {
                SettingsManager.Instance.SetEndPoint(null, new EndPoint(IPAddress.Loopback, 27779, StandIn.Serial));
                SettingsManager.Instance.SetClientKey(null, new byte[16]);
            }
            if (start == Start.MainScreen) SettingsManager.Instance.SetLastRunAppVersion(null, 4f);
            UiLoop.Start(() => Device.Launch(typeof(MainApplication).Assembly));
            if (start == Start.Wizard)
            {
                Assert.True(Until(() => Device.Current is Sellaza.AndroidUI.Activities.SetupWizardActivity), "the setup wizard");
                return;
            }
            Assert.NotNull(Hub.WaitFor("-> H05", 10000));
            Assert.True(Until(() => Device.Current is MainActivity && Device.Shown().Any(v => v.Id == Resource.Id.homePageButtons || v.Id == Resource.Id.txt_title)), "the main screen");
        }

        /// <summary>Plays the commands, one a line, as the runner does, each when the screen has settled
        /// and the view it names is shown (within 5 s, as a user waits for a screen to open).</summary>
        public void Play(string commands)
        {
            foreach (var line in commands.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                for (var until = DateTime.Now.AddSeconds(5); ; Thread.Sleep(100))
                {
                    try { Program.Run(line); break; }
                    catch (AggregateException e) when (e.InnerException.Message.StartsWith("no view") && DateTime.Now < until) { }
                    finally { UiLoop.Idle(); }
                }
            }
        }

        /// <summary>Turns the main screen to its page n (1 is the zones): the pager that has pages, as the
        /// main screen's layout holds two.</summary>
        public void Page(int n)
        {
            UiLoop.Invoke(() => Device.Shown().OfType<ViewPager>().Last(p => p.Adapter?.Count > 0).SetCurrentItem(n, true));
            UiLoop.Idle();
        }

        /// <summary>A zone with units of the given serials, named Unit 1, Unit 2..., made through the app's logic.</summary>
        public IZone AddZone(string name, params string[] serials)
        {
            var zone = CommandFactory.Zone.Create(Globals.CurrentWeekProfileLogic.DefaultWeekProfileId);
            zone.Name = name;
            zone.ComfortTemperature = 22;
            zone.EcoTemperature = 16;
            zone.AllowOverride = true;
            Globals.CurrentZoneLogic.Create(zone);
            Assert.NotNull(Hub.WaitFor("-> B00 \\d+ " + name + " "));
            for (int i = 0; i < serials.Length; i++)
            {
                var unit = CommandFactory.Component.Create(serials[i]);
                unit.Name = "Unit " + (i + 1);
                unit.ZoneId = zone.Id;
                Globals.CurrentComponentLogic.Create(unit);
                Assert.NotNull(Hub.WaitFor("-> B01 " + serials[i]));
            }
            Assert.True(Until(() => Sellaza.AndroidUI.Classes.App.Instance.Core.Hub.IsMessageQueueEmpty));
            return zone;
        }

        /// <summary>Reads the screen on the UI thread.</summary>
        public T Ui<T>(Func<T> read)
        {
            var value = default(T);
            UiLoop.Invoke(() => value = read());
            return value;
        }

        public bool Until(Func<bool> condition, int waitMs = 5000)
        {
            var until = DateTime.Now.AddMilliseconds(waitMs);
            while (!Ui(condition))
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>The session ends and the device stops, as the runner's quit stops it.</summary>
        public void Dispose()
        {
            Sellaza.AndroidUI.Classes.App.Instance.Core.Stop();
            UiLoop.Quit();
            Hub.Dispose();
        }
    }
}
