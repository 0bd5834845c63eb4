using System.Linq;
using Android.Graphics.Drawables;
using Android.StandIn;
using Sellaza.AndroidUI;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// A new week program, made from the default one in the program editor (zone settings, then the
    /// program's settings button), edited and saved as the editor is left. The editor is locked to
    /// landscape: 640 px wide, a day's 96 quarters of an hour in 626 px.
    /// </summary>
    [Collection("Globals")]
    public class ProgramEditorTests
    {
        private static void OpenNewProgram(AppSession app)
        {
            app.AddZone("Office", "168112121199");
            app.Page(1);
            app.Play("tap zone_item_settings_btn\ntap profile_setting_button");
            // The menu acts on the program list, which is filled once the screen is ready (the
            // zone's read-only program is shown); a user waits for that.
            Assert.True(app.Until(() => Device.Shown().Any(v => v.Id == Resource.Id.explanationTxt)));
            app.Play("menu \"Save as new program\"\ntype np_edittext Evening\ntap Create");
            Assert.NotNull(app.Hub.WaitFor("-> B02 20 Evening "));
            // The new program's editor, not the read-only one before it, which says so above its days.
            Assert.True(app.Until(() => Device.Shown().Any(v => v is Android.Widget.TextView t && t.Text == "06:00") && !Device.Shown().Any(v => v.Id == Resource.Id.explanationTxt)));
        }

        /// <summary>Bar n of the day shown, Monday when the editor opens.</summary>
        private static Sellaza.AndroidUI.Widgets.ProgramEditor.TimeBar MondayBar(int n) => Device.Shown().OfType<Sellaza.AndroidUI.Widgets.ProgramEditor.TimeBar>().ElementAt(n);

        [Fact]
        public void DraggingATimeMovesItAndTheProgramIsSaved()
        {
            using (var app = new AppSession())
            {
                OpenNewProgram(app);
                // The handle is 50 px wide; 20 px to the right (a quarter of an hour is 6.5 px) are
                // three quarters of an hour past where the finger took it.
                app.Play("drag \"06:00\" 25 48 45 48");
                Assert.True(app.Until(() => Device.Shown().Any(v => v is Android.Widget.TextView t && t.Text == "06:45")));
                app.Play("back");
                Assert.NotNull(app.Hub.WaitFor("-> V02 20 Evening 00000,06451,08000,15001,23000,00000,06001,"));
            }
        }

        [Fact]
        public void CopyingADayGivesTheChosenDaysItsAwayBar()
        {
            using (var app = new AppSession())
            {
                OpenNewProgram(app);
                // Monday's 08:00-15:00 bar (the third) becomes Away, then Monday is copied to Tuesday and Wednesday.
                app.Ui(() => MondayBar(2).PerformClick());
                app.Play("tap status_away\ntap Monday\ntap \"Select days\"\ntap Tuesday\ntap Wednesday\nmenu Copy\nback");
                Assert.NotNull(app.Hub.WaitFor("-> V02 20 Evening " + string.Concat(Enumerable.Repeat("00000,06001,08005,15001,23000,", 3)) + "00000,06001,08000,"));
            }
        }

        [Fact]
        public void ASelectionLeftByBackAfterACopyCopiesNothing()
        {
            using (var app = new AppSession())
            {
                OpenNewProgram(app);
                app.Ui(() => MondayBar(2).PerformClick());
                app.Play("tap status_away\ntap Monday\ntap \"Select days\"\ntap Tuesday\nmenu Copy\ntap Monday\ntap \"Select days\"\ntap Wednesday\nback\nback");
                Assert.NotNull(app.Hub.WaitFor("-> V02 20 Evening " + string.Concat(Enumerable.Repeat("00000,06001,08005,15001,23000,", 2)) + "00000,06001,08000,"));
            }
        }

        [Fact]
        public void AFreezeBarShowsTheOffBackgroundAndIcon()
        {
            using (var app = new AppSession())
            {
                OpenNewProgram(app);
                // Monday's 08:00-15:00 bar, seven hours: wide enough for its icon.
                app.Ui(() => MondayBar(2).PerformClick());
                app.Play("tap status_freeze");
                var bar = app.Ui(() => MondayBar(2));
                Assert.Equal(Resource.Drawable.off_c, app.Ui(() => ((ResourceDrawable)bar.Background).Id));
                Assert.Equal(Resource.Drawable.Mode_OffMode, app.Ui(() => bar.ImageResource));
            }
        }
    }
}
