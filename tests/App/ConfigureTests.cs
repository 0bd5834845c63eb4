using Android.StandIn;
using Android.Widget;
using Sellaza.AndroidUI.Activities;
using Xunit;

namespace AppTests
{
    /// <summary>Adding units from the drawer: search, then a page for each unit found.</summary>
    [Collection("Globals")]
    public class ConfigureTests
    {
        [Fact]
        public void UnitPageTakesAZoneMadeAfterItWasBuilt()
        {
            using (var app = new AppSession(AppSession.Start.MainScreen, "--receivers", "168112121199"))
            {
                app.Play("menu home\ntap New\ntap Units\ntap startBtn");
                Assert.True(app.Until(() => ((ListView)Program.Find("unregisteredReceiverList")).ChildCount == 1, 10000));
                var search = app.Ui(() => (ProgressBar)Program.Find("searchProgressBar"));
                app.Play("tap btn_next");
                Assert.True(app.Until(() => Device.Current is ConfigureComponentsFragmentActivity));
                // The search's countdown stopped as the search page was left.
                var left = app.Ui(() => search.Progress);
                Assert.False(app.Until(() => search.Progress != left, 1500));
                Assert.Equal(-1, app.Ui(() => ((Spinner)Program.Find("configure_unit_global_zone_spinner")).SelectedItemPosition));

                // Another phone makes a zone; the page's zone list gets it, selected.
                app.AddZone("Attic");
                Assert.True(app.Until(() => ((Spinner)Program.Find("configure_unit_global_zone_spinner")).SelectedItemPosition == 0));
                app.Play("type configure_unit_component_name Heater\ntap btn_next");
                Assert.NotNull(app.Hub.WaitFor("<- A01 168112121199 0 Heater 0 1 "));
            }
        }
    }
}
