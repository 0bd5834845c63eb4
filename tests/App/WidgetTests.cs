/*
 * Builds the app's widgets inside a launched app and checks what their layout ends up with. OnUi
 * gives each run a fresh temporary data directory and launches the app assembly on the UI loop. It
 * lets posted work settle before every step and always quits the loop, even when a step fails.
 */
using System;
using System.IO;
using Android.StandIn;
using Android.Views;
using Sellaza.AndroidUI;
using Sellaza.AndroidUI.Adapters;
using Sellaza.AndroidUI.Widgets;
using Xunit;

namespace AppTests
{
    /// <summary>The app's own widgets, made on the stand-in device's UI thread as a layout makes them.</summary>
    [Collection("Globals")]
    public class WidgetTests
    {
        /// <summary>Runs each step on the UI thread of a started app, letting posted work run between steps.</summary>
        private static void OnUi(params Action[] steps)
        {
            Device.DataDir = Directory.CreateTempSubdirectory().FullName;
            UiLoop.Start(() => Device.Launch(typeof(MainApplication).Assembly));
            try
            {
                foreach (var step in steps)
                {
                    // Idle before each step lets layout and adapter work posted by the previous
                    // step run, which is why the grid's checks sit in later steps than the changes
                    // they check.
                    UiLoop.Idle(200);
                    UiLoop.Invoke(step);
                }
            }
            finally { UiLoop.Quit(); }
        }

        [Fact]
        public void SeekBarLabelKeepsItsTopMarginAsTheValueMoves()
        {
            OnUi(() =>
            {
                var bar = new SellazaSeekBar(Device.Current);
                bar.Value = 25;
                Assert.Equal(20, ((ViewGroup.MarginLayoutParams)bar.GetChildAt(0).LayoutParameters).TopMargin);
            });
        }

        [Fact]
        public void GridTakesNoColumnsAsOneAndANullAdapterAsEmpty()
        {
            UberGrid grid = null;
            OnUi(() =>
            {
                grid = new UberGrid(Device.Current);
                grid.Adapter = new SellazaArrayAdapter<string>(Device.Current, Android.Resource.Layout.SimpleListItem1, new[] { "a", "b" });
                // Zero columns is taken as one, so the two adapter items give two child views in
                // the next step.
                grid.NumColumns = 0;
            }, () =>
            {
                Assert.Equal(2, grid.ChildCount);
                grid.Adapter = null;
            }, () => Assert.Equal(0, grid.ChildCount));
        }
    }
}
