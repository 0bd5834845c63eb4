/*
 * Adds a zone through AppSession, opens its settings from the zones page and checks both what is
 * shown and what reaches the hub. Removal is proved twice over: the remove line must be seen, and
 * no later save line for the same item may come within 1500 ms.
 */
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using Sellaza.AndroidUI;
using Sellaza.AndroidUI.Activities;
using Xunit;

namespace AppTests
{
    /// <summary>A zone's settings and its units, reached from the zones page.</summary>
    [Collection("Globals")]
    public class ZoneTests
    {
        [Fact]
        public void RenamedThenDeletedUnitAndDeletedZoneAreNotSavedAgain()
        {
            using (var app = new AppSession())
            {
                // The zone gets two units, shown as Unit 1 and Unit 2.
                app.AddZone("Office", "168112121199", "184112121123");
                app.Page(1);
                app.Play("tap zone_item_settings_btn\ntap \"Unit 1\"");
                // Rename acts on the unit's page, shown once the screen is ready; a user waits for it.
                Assert.True(app.Until(() => Device.Shown().Any(v => v.Id == Resource.Id.compInfo_serialnummerTV)));
                app.Play("menu rename");
                app.Ui(() => ((TextView)Device.Shown().First(v => v is EditText)).Text = "Study");
                app.Play("tap OK\nmenu remove\ntap sellaza_dialog_positive_button");
                Assert.NotNull(app.Hub.WaitFor("-> S01 168112121199 "));
                // WaitFor gives null when no matching line comes in time, so the rename made just
                // before the removal is not sent after it.
                Assert.Null(app.Hub.WaitFor("<- U01 ", 1500));
                Assert.True(app.Until(() => Device.Current is ZoneSettingsActivity));
                Assert.Equal(new[] { "Unit 2" }, app.Ui(() => Device.Shown().Where(v => v.Id == Resource.Id.txt_componentName).Select(v => ((TextView)v).Text).ToArray()));

                app.Play("menu menu_remove\ntap Yes");
                Assert.NotNull(app.Hub.WaitFor("-> S00 1 "));
                Assert.Null(app.Hub.WaitFor("<- U00 ", 1500));
            }
        }

        [Fact]
        public void ZoneOfTenUnitsShowsEightAndTheOverflowToTheUnitList()
        {
            using (var app = new AppSession())
            {
                // Range(100, 9) gives nine serials ending 100 to 108, and one more is appended:
                // ten units in all.
                app.AddZone("Office", Enumerable.Range(100, 9).Select(i => "168112121" + i).Append("184112121123").ToArray());
                app.Page(1);
                app.Play("tap zone_item_settings_btn");
                var cells = new List<View>();
                // Until refills cells on every poll; the nine cells are the eight unit cells and
                // the overflow cell.
                Assert.True(app.Until(() => (cells = Device.Shown().OfType<TableRow>().SelectMany(r => Enumerable.Range(0, r.ChildCount).Select(r.GetChildAt)).ToList()).Count == 9));
                Assert.Equal(8, cells.Count(c => ((TextView)c.FindViewById(Resource.Id.txt_componentName)).Text.StartsWith("Unit ")));
                // The note on the units that take no comfort temperature names them.
                Assert.Equal("Comfort not set for Unit 10", app.Ui(() => ((TextView)Program.Find("comfort_extra_text")).Text));

                // cells[8] is the overflow cell, and it opens the full list of all ten units.
                app.Ui(() => cells[8].PerformClick());
                Assert.True(app.Until(() => Device.Current is ComponentListActivity));
                Assert.Equal(10, app.Ui(() => ((ListView)Program.Find("eventList")).Count));
            }
        }
    }
}
