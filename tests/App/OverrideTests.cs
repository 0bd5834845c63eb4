using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Android.StandIn;
using Common;
using Sellaza.AndroidUI.Widgets;
using Xunit;

namespace AppTests
{
    /// <summary>Overrides as a user sets and clears them: the home page ring, the timer, the drawer's delete.</summary>
    [Collection("Globals")]
    public class OverrideTests
    {
        [Fact]
        public void ComfortOnTheRingMakesANowOverrideForTheHouse()
        {
            using (var app = new AppSession())
            {
                // The ring is 360 px wide: its upper right quarter is Comfort.
                app.Play("tap homePageButtons 250 100");
                Assert.NotNull(app.Hub.WaitFor(@"<- A03 -1 1 0 -1 -1 0 -1$"));
                Assert.True(app.Until(() => ((CircularHomePageButtons)Program.Find("homePageButtons")).Mode == OverrideMode.Comfort));
            }
        }

        [Fact]
        public void TimerOverrideForTheHouseEndsAfterTheChosenDays()
        {
            using (var app = new AppSession())
            {
                // A long tap on Away (the ring's lower half) opens the chooser.
                app.Play("longtap homePageButtons 180 300\ntap Timer\npick daysSpinner 2\ntap OK");
                var line = app.Hub.WaitFor(@"<- A03 -1 3 1 \d{12} -1 0 -1$");
                Assert.NotNull(line);
                var stop = DateTime.ParseExact(Regex.Match(line, @"\d{12}").Value, "yyyyMMddHHmm", CultureInfo.InvariantCulture);
                Assert.InRange(stop, DateTime.Now.AddDays(2).AddMinutes(-2), DateTime.Now.AddDays(2));
            }
        }

        [Fact]
        public void FromToOverrideOnALaterDayCanEndAtMidnight()
        {
            using (var app = new AppSession())
            {
                // The end day is chosen first, then a later start day: the end day is still later.
                app.Play("longtap homePageButtons 180 300\ntap \"From - to\"\npick toDateSpinner 2\npick fromDateSpinner 1\npick toTimeSpinner 0\ntap OK");
                var line = app.Hub.WaitFor(@"<- A03 -1 3 2 \d{12} \d{12} 0 -1$");
                Assert.NotNull(line);
                Assert.EndsWith("0000", Regex.Matches(line, @"\d{12}").Max(s => s.Value));
            }
        }

        [Fact]
        public void DeleteOverridesClearsTheOverrideOfTheChosenZone()
        {
            using (var app = new AppSession())
            {
                app.AddZone("Office", "168112121199");
                app.Page(1);
                // The zone's override is the opposite of what its week program says now.
                app.Play("tap zone_item_override_btn");
                var zoneOverride = Regex.Match(app.Hub.WaitFor(@"-> B03 \d+ [12] 0 -1 -1 1 1$") ?? "", @"B03 (\d+)").Groups[1].Value;
                Assert.NotEmpty(zoneOverride);
                app.Play("menu home\ntap Delete\ntap Overrides\ntap Office\ntap btn_continue\ntap Yes");
                Assert.NotNull(app.Hub.WaitFor(@"<- A03 -1 0 0 -1 -1 1 1$"));
                Assert.NotNull(app.Hub.WaitFor("-> S03 " + zoneOverride + " "));
            }
        }
    }
}
