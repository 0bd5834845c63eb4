using System;
using Android.Views;
using Android.Widget;

namespace Sellaza.AndroidUI.Widgets
{
    public partial class ProgramEditor
    {
        /// <summary>
        /// Dragging from the strip at the left edge moves the splitter line along the bars, on
        /// the nearest time unit; on release the bar under the line is split there.
        /// </summary>
        private void splitterBtn_Touch(object sender, TouchEventArgs e)
        {
            var x = getNearestGridXPosition(screenCoordToLocal(e.Event.RawX));
            var splitterParams = (LayoutParams) splitterIndicator.LayoutParameters;

            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                case MotionEventActions.Move:
                    splitterParams.LeftMargin = x - splitterParams.Width/2;
                    splitterIndicator.RequestLayout();
                    break;
                case MotionEventActions.Up:
                    splitterParams.LeftMargin = -10000;
                    splitterIndicator.RequestLayout();
                    insertTimeSplitAt((int) Math.Round(x/timeUnitWidth));
                    break;
                case MotionEventActions.Cancel:
                    splitterParams.LeftMargin = -10000;
                    splitterIndicator.RequestLayout();
                    break;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Sizes the bars from index from to index to (both included, as far as there are bars)
        /// by their time units, and gives each of them but the last a handle on its right edge
        /// that shows the time of that boundary. The bar keeps its handle in its Tag.
        /// </summary>
        private void updateViews(int from, int to)
        {
            var last = timeBarContainer.ChildCount - 1;
            var timeUnitSum = 0;
            for (var i = 0; i <= Math.Min(to, last); i++)
            {
                var tb = (TimeBar) timeBarContainer.GetChildAt(i);
                timeUnitSum += tb.TimeUnits;
                if (i < from)
                {
                    continue;
                }

                var tbParams = (LinearLayout.LayoutParams) tb.LayoutParameters;
                tbParams.Width = 0;
                tbParams.Weight = tb.TimeUnits;

                if (i == last)
                {
                    continue;
                }

                var ttv = (TimeTextView) tb.Tag;
                if (ttv == null)
                {
                    ttv = new TimeTextView(Context) {ParentTimeBar = tb};
                    ttv.Touch += timeTextView_Touch;
                    ttv.ViewMeasured += timeText_ViewMeasured;
                    AddView(ttv);
                    tb.Tag = ttv;
                }
                ttv.Text = getTimeTextFromTimeUnitSum(timeUnitSum);
                positionTimeTextView(ttv, timeUnitSum*timeUnitWidth);
            }
            RequestLayout();
        }
    }
}
