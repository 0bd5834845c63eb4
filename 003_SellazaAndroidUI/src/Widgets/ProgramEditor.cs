/*
 * Lets the user edit a daily schedule as a row of coloured TimeBar buttons, each covering a run of
 * equal time units with one Status, drawn over a BackgroundDrawable with two-hour grid lines. The
 * day is split into 1440 / minutesPerInterval units. SetProfile turns a per-unit status array into
 * runs of bars, and GetDayProfile expands the bars back into that array. Dragging a TimeTextView
 * label moves the boundary between its bar and the next one, snapping to the unit grid and moving
 * units between the two so the total stays constant; bars that reach zero units are removed on
 * release. Clicks on bars are forwarded through TimeBarClick unless ShowOnlyTimeBars is set.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Common;

namespace Sellaza.AndroidUI.Widgets
{
    public partial class ProgramEditor : RelativeLayout
    {
        private const string TAG = "SellazaEnergy.ProgramEditor";
        /// <summary>
        /// Backing field of ShowOnlyTimeBars; when true, timeBar_Click swallows bar clicks.
        /// </summary>
        private bool disableInputAndShowOnlyTimeBars;
        /// <summary>
        /// Bars with fewer units than this show no mode icon; Initialize sets it to four hours'
        /// worth of units.
        /// </summary>
        private int minimumTimeUnitsToShowImg;
        /// <summary>
        /// Units per day; a profile passed to SetProfile and the sum of all bar TimeUnits must both
        /// equal this.
        /// </summary>
        private int numTimeUnits;
        private View splitterIndicator;
        private LinearLayout timeBarContainer;
        /// <summary>
        /// Pixel width of one unit inside timeBarContainer, recomputed in OnSizeChanged;
        /// handleTouchMove uses it to turn a drag distance into whole units.
        /// </summary>
        private float timeUnitWidth;
        /// <summary>
        /// Offset captured on touch down and added to every later RawX, so the dragged boundary
        /// keeps its position relative to the finger.
        /// </summary>
        private float touchDelta;

        /// <summary>
        /// Every constructor except the one taking minutesPerInterval uses 15-minute units, which
        /// gives 96 units per day.
        /// </summary>
        public ProgramEditor(Context context) : base(context)
        {
            Initialize(15);
        }

        public ProgramEditor(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(15);
        }

        public ProgramEditor(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(15);
        }

        public ProgramEditor(Context context, int minutesPerInterval) : base(context)
        {
            Initialize(minutesPerInterval);
        }

        public ProgramEditor(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize(15);
        }

        /// <summary>
        /// The setter also sets HideArrow on the background when it is a BackgroundDrawable; it
        /// does not invalidate, so the arrow change appears on the next redraw.
        /// </summary>
        public bool ShowOnlyTimeBars
        {
            get { return disableInputAndShowOnlyTimeBars; }
            set
            {
                disableInputAndShowOnlyTimeBars = value;
                if (Background is BackgroundDrawable)
                {
                    ((BackgroundDrawable) Background).HideArrow = disableInputAndShowOnlyTimeBars;
                }
            }
        }

        /// <summary>
        /// Raised with the clicked TimeBar as sender, and only while ShowOnlyTimeBars is false.
        /// </summary>
        public event EventHandler TimeBarClick;

        /// <summary>
        /// Order matters here: addInitialViews must create timeBarContainer before the first
        /// TimeBar is added to it and before updateViews runs.
        /// </summary>
        private void Initialize(int minutesPerInterval)
        {
            // This runs before the background is set, so here it only resets the flag; the new
            // BackgroundDrawable starts with HideArrow false anyway.
            ShowOnlyTimeBars = false;
            ChildrenDrawingOrderEnabled = true;
            var leftPadding = dpToPx(7);
            var rightPadding = dpToPx(7);
            SetBackgroundDrawable(new BackgroundDrawable(Context, leftPadding, rightPadding));
            SetPadding(leftPadding, dpToPx(12), rightPadding, dpToPx(5));

            // With the default of 15 minutes this gives 96 units; a value of 0 throws
            // DivideByZeroException.
            numTimeUnits = 1440 / minutesPerInterval;

            // Multiplying before dividing keeps integer precision: 96 units give 4 * 96 / 24 = 16,
            // and 60-minute intervals give 4 * 24 / 24 = 4.
            minimumTimeUnitsToShowImg = (4 * numTimeUnits) / 24; //Show timeBar image when its size is at leat 4 hours

            addInitialViews();
            // The editor starts as a single Comfort bar spanning the whole day.
            var t = new TimeBar(Context, minimumTimeUnitsToShowImg, Status.Comfort)
            {
                TimeUnits = numTimeUnits
            };
            t.Click += timeBar_Click;
            timeBarContainer.AddView(t);
            updateViews();
        }

        /// <summary>
        /// Reverses the drawing order, so the first-added child, the splitter indicator, is drawn
        /// last and on top, and later-added children are drawn beneath earlier ones.
        /// </summary>
        protected override int GetChildDrawingOrder(int childCount, int i)
        {
            return childCount - i - 1;
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            // Example: a container 960 px wide with 96 units gives 10 px per unit.
            if (timeBarContainer.Width == 0) //OnSizeChanged is called when views have children... I dont know why!
            {
                timeUnitWidth = timeBarContainer.MeasuredWidth/(float) numTimeUnits;
            }
            else
            {
                timeUnitWidth = timeBarContainer.Width/(float) numTimeUnits;
            }
            updateViews();
        }

        public int[] GetDayProfile()
        {
            // Expands each bar into TimeUnits copies of its Status value, left to right; bars of
            // 32 Comfort and 64 Eco units give 32 Comfort entries followed by 64 Eco entries.
            var result = new int[numTimeUnits];
            var index = 0;
            for (var i = 0; i < timeBarContainer.ChildCount; i++)
            {
                var tb = (TimeBar) timeBarContainer.GetChildAt(i);
                Enumerable.Repeat((int) tb.Status, tb.TimeUnits).ToArray().CopyTo(result, index);
                index += tb.TimeUnits;
            }
            // This catches bars that add up to fewer units than a day; a sum larger than the array
            // already fails inside CopyTo with an ArgumentException.
            if (index != numTimeUnits)
            {
                throw new ArgumentException("index != numTimeUnits (" + index + " != " + numTimeUnits + ")");
            }
            return result;
        }

        /// <summary>
        /// Run-length encodes the array into bars: [C, C, E, E, E, C] becomes bars of 2 Comfort, 3
        /// Eco and 1 Comfort units. Each value is cast to Status, so a value outside the enum gets
        /// the fallback background and no icon.
        /// </summary>
        public void SetProfile(int[] profile)
        {
            if (profile.Length != numTimeUnits)
            {
                throw new ArgumentException("arr.Length != numTimeUnits (" + profile.Length + " != " + numTimeUnits + ")");
            }
            timeBarContainer.RemoveAllViews();
            // Keeps the three children added by addInitialViews and removes everything added after
            // them.
            RemoveViews(3, ChildCount - 3);
            var status = profile[0];
            var count = 1;
            // Each change of value closes the current run and starts a new one; the run still open
            // when the loop ends is added after it.
            for (var i = 1; i < profile.Length; i++)
            {
                if (profile[i] != status)
                {
                    var nextTb = new TimeBar(Context, minimumTimeUnitsToShowImg, (Status) status)
                    {
                        TimeUnits = count
                    };
                    nextTb.Click += timeBar_Click;
                    timeBarContainer.AddView(nextTb);
                    status = profile[i];
                    count = 1;
                }
                else
                {
                    count++;
                }
            }
            var tb = new TimeBar(Context, minimumTimeUnitsToShowImg, (Status) status)
            {
                TimeUnits = count
            };
            tb.Click += timeBar_Click;
            timeBarContainer.AddView(tb);

            // Deferred with Post so positions are computed after the new bars have been laid out.
            Post(updateViews);
        }

        /// <summary>
        /// Adds the splitter indicator, the bar container and the touch strip in that order;
        /// SetProfile relies on these being the first three children.
        /// </summary>
        private void addInitialViews()
        {
            splitterIndicator = new View(Context);
            splitterIndicator.SetBackgroundResource(Resource.Color.SellazaLightGray);
            // A left margin of -10000 places the 4 px wide indicator far off-screen until it is
            // moved.
            var splitterParams = new LayoutParams(4, LayoutParams.MatchParent) {LeftMargin = -10000};

            timeBarContainer = new LinearLayout(Context) {Id = 2};
            var timeBarContainerParams = new LayoutParams(LayoutParams.MatchParent, dpToPx(48));
            timeBarContainerParams.AddRule(LayoutRules.CenterVertical);

            // A 36 dp wide strip on the left, split into two equal-weight halves; only the upper
            // half handles touches, through splitterBtn_Touch.
            var touchContainer = new LinearLayout(Context) {Orientation = Orientation.Vertical};
            var touchContainerParams = new LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
            touchContainerParams.AddRule(LayoutRules.AlignParentLeft);

            var splitterBtn = new View(Context);
            splitterBtn.Touch += splitterBtn_Touch;
            var viewParams = new LinearLayout.LayoutParams(dpToPx(36), 0, 1);
            var lowerHalf = new View(Context);
            touchContainer.AddView(splitterBtn, viewParams);
            touchContainer.AddView(lowerHalf, viewParams);

            AddView(splitterIndicator, splitterParams);
            AddView(timeBarContainer, timeBarContainerParams);
            AddView(touchContainer, touchContainerParams);
        }

        private void timeBar_Click(object sender, EventArgs e)
        {
            if (disableInputAndShowOnlyTimeBars)
            {
                return;
            }

            if (TimeBarClick != null)
            {
                TimeBarClick(sender, e);
            }
        }

        /// <summary>
        /// Handles a drag on a boundary label: down records the offset, move shifts the boundary,
        /// and up removes any bar left with zero units.
        /// </summary>
        private void timeTextView_Touch(object sender, TouchEventArgs e)
        {
            var ttv = (TimeTextView) sender;

            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    // Stores the offset from the finger to the handle's centre (in the coordinates
                    // handleTouchMove compares), so the boundary does not jump on the first move.
                    var x = e.Event.RawX;
                    touchDelta = ttv.Mid - timeBarContainer.Left + Left - x;
                    break;
                case MotionEventActions.Move:
                    handleTouchMove(ttv, e.Event);
                    // Marking the move as handled keeps the event from going any further while
                    // dragging.
                    e.Handled = true;
                    break;
                case MotionEventActions.Up:
                    var tb = ttv.ParentTimeBar;
                    var tbIndex = timeBarContainer.IndexOfChild(tb);
                    // This assumes the dragged label belongs to a bar that has a following bar;
                    // for the last bar, GetChildAt returns null.
                    var nextTb = (TimeBar) timeBarContainer.GetChildAt(tbIndex + 1);

                    if (tb.TimeUnits == 0)
                    {
                        tb.Click -= timeBar_Click;
                        timeBarContainer.RemoveView(tb);

                        ttv.Touch -= timeTextView_Touch;
                        RemoveView(ttv);
                    }
                    else if (nextTb.TimeUnits == 0)
                    {
                        var nextTtv = (TimeTextView) nextTb.Tag; //Get TimeTextView attached to nextTb
                        if (tbIndex + 1 == timeBarContainer.ChildCount - 1) //If nextTb is the last TimeBar we remove the ttv of tb instead of nextTb
                        {
                            // Clearing Tag stops tb from pointing at the label that is about to be
                            // removed.
                            tb.Tag = null;
                            ttv.Touch -= timeTextView_Touch;
                            RemoveView(ttv);
                        }
                        else
                        {
                            nextTtv.Touch -= timeTextView_Touch;
                            RemoveView(nextTtv);
                        }

                        // In either branch the empty next bar is unhooked from the click handler
                        // and removed, so the right edge of tb becomes the boundary.
                        nextTb.Click -= timeBar_Click;
                        timeBarContainer.RemoveView(nextTb);
                    }
                    updateViews();
                    break;
            }
        }

        /// <summary>
        /// Splits the bar that strictly contains the boundary timeUnits into two bars of the same
        /// status; a boundary on an existing edge or outside the day changes nothing. Example: with
        /// bars of 10 and 20 units and timeUnits 15, sum is 10 and newSum is 30, so k = 5; the
        /// second bar becomes 5 units and a new 15-unit bar is inserted after it.
        /// </summary>
        private void insertTimeSplitAt(int timeUnits)
        {
            var sum = 0;
            for (var i = 0; i < timeBarContainer.ChildCount; i++)
            {
                var tb = (TimeBar) timeBarContainer.GetChildAt(i);
                var newSum = sum + tb.TimeUnits;
                if (sum < timeUnits && timeUnits < newSum)
                {
                    var k = timeUnits - sum;
                    var newTb = new TimeBar(Context, minimumTimeUnitsToShowImg, tb.Status)
                    {
                        TimeUnits = tb.TimeUnits - k
                    };
                    tb.TimeUnits = k;
                    newTb.Click += timeBar_Click;
                    timeBarContainer.AddView(newTb, i + 1);
                    updateViews();
                    return;
                }
                sum = newSum;
            }
        }

        /// <summary>
        /// Converts a screen x into an x relative to the left edge of timeBarContainer.
        /// </summary>
        private float screenCoordToLocal(float x)
        {
            var viewLocation = new int[2];
            timeBarContainer.GetLocationOnScreen(viewLocation);
            return x - viewLocation[0];
        }

        /// <summary>
        /// Snaps x to the nearest multiple of the unit width. Anything at or below 0 returns 0, and
        /// anything at or beyond maxX returns maxX. Inside that range, ties go right: with a 10 px
        /// grid, x = 14 gives 10 and x = 15 gives 20.
        /// </summary>
        private int getNearestGridXPosition(float x) //parameter is relative container
        {
            var gridDistance = (float) timeBarContainer.Width/numTimeUnits;
            var prevX = 0f;
            var maxX = (int) Math.Round(0f + Left + numTimeUnits*gridDistance);

            if (x <= 0f) //The x before the first big line
            {
                return 0;
            }
            if (x >= maxX) //The x last big line
            {
                return maxX;
            }

            // The loop runs past the last grid line, so the return after it is reached only when
            // no interval brackets x.
            for (var i = 0; i < numTimeUnits + 2; i++)
            {
                var currentX = 0f + i*gridDistance;
                if (prevX <= x && x <= currentX)
                {
                    var res = Math.Abs(prevX - x) < Math.Abs(currentX - x) ? prevX : currentX;
                    return (int) Math.Round(res);
                }
                prevX = currentX;
            }
            return (int) prevX;
        }

        private void updateViews()
        {
            updateViews(0, timeBarContainer.ChildCount);
        }

        /// <summary>
        /// Centres the label on xPos and places it by bar index: labels of odd-indexed bars sit
        /// above the container with their line pointing down, and even-indexed ones sit below, so
        /// neighbouring labels land on opposite sides. The height is the room between the container
        /// and the padding, capped at twice the container height. Only the existing LayoutParams
        /// change, so the new position takes effect on the next layout pass.
        /// </summary>
        private void positionTimeTextView(TimeTextView ttv, float xPos)
        {
            var tb = ttv.ParentTimeBar; // a little convoluted i know...
            var ttvParams = (LayoutParams) ttv.LayoutParameters;
            var x = xPos - ttv.Width/2f;

            int y;
            int height;
            if (timeBarContainer.IndexOfChild(tb)%2 != 0)
            {
                ttv.LineDown = true;
                height = timeBarContainer.Top - PaddingTop;
                height = Math.Min(height, timeBarContainer.Height*2);

                y = timeBarContainer.Top - height;
            }
            else
            {
                ttv.LineDown = false;
                height = Height - PaddingBottom - timeBarContainer.Bottom;
                height = Math.Min(height, timeBarContainer.Height*2);

                y = timeBarContainer.Top + timeBarContainer.Height - PaddingTop;
            }

            ttvParams.LeftMargin = (int) x;
            ttvParams.TopMargin = y;
            ttvParams.Height = height;
        }

        /// <summary>
        /// Moves the boundary between the dragged label's bar and the next bar to the snapped
        /// finger position. Whole units move from one bar to the other, so their combined total is
        /// unchanged.
        /// </summary>
        private void handleTouchMove(TimeTextView ttv, MotionEvent e)
        {
            var x = getNearestGridXPosition(e.RawX + touchDelta);
            var tb = ttv.ParentTimeBar;
            var tbRightX = tb.Right + Left;
            // Skips moves of less than half a unit, and moves that arrive while a layout is still
            // pending and bar edges may be out of date.
            if ((Math.Abs(x - tbRightX) < timeUnitWidth/2) || IsLayoutRequested)
            {
                return; // not enough change to update
            }

            var tbIndex = timeBarContainer.IndexOfChild(tb);
            var nextTb = (TimeBar) timeBarContainer.GetChildAt(tbIndex + 1);
            int timeUnitDiff;

            // Example: with 10 px units, a boundary at 200 and a snapped x of 230, the diff is 3;
            // if the next bar has only 2 units, the diff is clamped to 2, so no bar goes below
            // zero.
            if (x > tbRightX)
            {
                timeUnitDiff = (int) Math.Round((x - tbRightX)/timeUnitWidth);
                timeUnitDiff = Math.Min(timeUnitDiff, nextTb.TimeUnits);

                tb.TimeUnits += timeUnitDiff;
                nextTb.TimeUnits -= timeUnitDiff;
            }
            else
            {
                // A move to the left is clamped by the units of tb in the same way; a bar can
                // reach 0 here, and it is removed on release.
                timeUnitDiff = (int) Math.Round((tbRightX - x)/timeUnitWidth);
                timeUnitDiff = Math.Min(timeUnitDiff, tb.TimeUnits);

                tb.TimeUnits -= timeUnitDiff;
                nextTb.TimeUnits += timeUnitDiff;
            }
            // Only the two bars on either side of the moved boundary are refreshed.
            updateViews(tbIndex, tbIndex + 1);
        }

        /// <summary>
        /// Matches the ViewMeasured signature and re-runs updateViews over all bars when a label's
        /// size changes.
        /// </summary>
        private void timeText_ViewMeasured(object sender, EventArgs e)
        {
            updateViews();
        }

        /// <summary>
        /// Converts a unit count from the start of the day into a clock time: 30 of 96 units is
        /// 0.3125 of a day, or 27000 seconds, which gives "07:30". A full day of 96 units adds
        /// 86400 seconds and wraps to "00:00". Only the time of day is formatted, starting from a
        /// fixed midnight.
        /// </summary>
        private string getTimeTextFromTimeUnitSum(int timeUnitSum)
        {
            var dayPercentage = timeUnitSum/(float) numTimeUnits;
            var seconds = Math.Round(86400*dayPercentage);
            var startTime = new DateTime(2012, 9, 12, 0, 0, 0);
            return startTime.AddSeconds(seconds).ToString("HH:mm");
        }

        /// <summary>
        /// Rounds to the nearest pixel by adding 0.5 before truncating: at density 1.5, 7 dp gives
        /// 10.5 + 0.5 = 11 px.
        /// </summary>
        private int dpToPx(int dp)
        {
            return (int) (Context.Resources.DisplayMetrics.Density*dp + 0.5f);
        }

        /// <summary>
        /// Draws the hour scale behind the bars: 13 labels from "00" to "24", one every two hours,
        /// each above a vertical line. Unless HideArrow is set, the first line is bent into a
        /// right-pointing arrow marked with a plus sign.
        /// </summary>
        private class BackgroundDrawable : Drawable
        {
            private readonly Context context;
            private readonly int leftPadding;
            private readonly int numIntervals;
            private readonly Paint paint;
            private readonly int rightPadding;
            /// <summary>
            /// Holds numIntervals + 1 entries because every interval edge, including both ends,
            /// gets a label.
            /// </summary>
            private readonly string[] timeTexts = {"00", "02", "04", "06", "08", "10", "12", "14", "16", "18", "20", "22", "24"};
            private int opacity;
            private Rect textBound;

            public BackgroundDrawable(Context c, int leftPadding, int rightPadding)
            {
                context = c;
                this.leftPadding = leftPadding;
                this.rightPadding = rightPadding;
                numIntervals = 12;

                // The font is loaded once per drawable, from the app's assets.
                var font = Typeface.CreateFromAsset(c.Resources.Assets, "fonts/MavenPro-Medium.ttf");
                paint = new Paint
                {
                    Color = c.Resources.GetColor(Resource.Color.SellazaSoftBlue1),
                    StrokeWidth = 1,
                    TextSize = 14,
                    AntiAlias = true
                };
                paint.SetTypeface(font);
            }

            public bool HideArrow { get; set; }

            public override int Opacity
            {
                get { return opacity; }
            }

            public override void Draw(Canvas canvas)
            {
                //Gather conctant values used later in method
                var totalLineDrawingWidth = Bounds.Right - Bounds.Left - 2*paint.StrokeWidth - leftPadding - rightPadding;
                // Lines span the bounds minus both paddings and one stroke width on each side; a
                // 494 px wide bound with 7 px paddings and stroke 1 gives 478 px, about 39.8 px
                // per interval.
                var startX = Bounds.Left + paint.StrokeWidth + leftPadding;
                var lineWidth = totalLineDrawingWidth/numIntervals;

                // Reused by GetTextBounds for every label in this draw.
                textBound = new Rect();
                for (var i = 0; i < numIntervals + 1; i++)
                {
                    var x = (int) Math.Round(startX + i*lineWidth);

                    var text = timeTexts[i];
                    paint.GetTextBounds(text, 0, text.Length, textBound);
                    // The text baseline is one text height below the top, so the labels sit in a
                    // strip along the top edge.
                    var textY = Bounds.Top + textBound.Height();
                    var textX = x - textBound.Width()/2f - paint.StrokeWidth; //paint.StrokeWidth is padding
                    canvas.DrawText(text, textX, textY, paint);

                    var lineY = Bounds.Top + textBound.Height() + 4; //+4 extra padding
                    // The first line is drawn as four segments, with a chevron pointing right to
                    // xforArrow and centred vertically on the bounds.
                    if (i == 0 && !HideArrow)
                    {
                        var arrowLength = Util.DpToPx(context, 48);
                        var firstTimeUnitStart = x + lineWidth;
                        // The arrow tip is always at least half an arrow length to the right of
                        // the line.
                        var xforArrow = Math.Max(x + arrowLength/2, (firstTimeUnitStart - x)/3);
                        var arrowY = Bounds.Height()/2 - arrowLength/2;
                        var linesY = arrowY - lineY;
                        // By default the stretch from lineY to arrowY is cut into four equal
                        // parts, which gives the segment ends y, y2, y3 and y4.
                        var arrowPart = (int) (arrowY - lineY)/4;
                        var y = lineY;
                        var y2 = y + arrowPart;
                        var y3 = y2 + arrowPart;
                        var y4 = y3 + arrowPart;

                        // When the space above the arrow is less than three arrow lengths, the
                        // chevron is made exactly one arrow length tall and starts after half of
                        // the leftover space.
                        if (linesY < arrowLength*3)
                        {
                            var extraSpacing = linesY - arrowLength;
                            y2 = y + extraSpacing/2;
                            y3 = y2 + arrowLength/2;
                            y4 = y3 + arrowLength/2;
                        }

                        canvas.DrawLine(x, y, x, y2, paint);
                        canvas.DrawLine(x, y2, xforArrow, y3, paint);
                        canvas.DrawLine(xforArrow, y3, x, y4, paint);
                        canvas.DrawLine(x, y4, x, Bounds.Bottom, paint);

                        // A small plus sign is drawn with a stroke width of 2, centred halfway
                        // between the line and the arrow tip. The stroke width is restored
                        // afterwards so the remaining lines keep a width of 1.
                        var oldStrokeWidth = paint.StrokeWidth;
                        var aSideLength = (xforArrow - x)/2;
                        var aCenterX = x + aSideLength;
                        var aCenterY = y3;
                        paint.StrokeWidth = 2;
                        canvas.DrawLine(aCenterX - aSideLength/2, aCenterY, aCenterX + aSideLength/2, aCenterY, paint);
                        canvas.DrawLine(aCenterX, aCenterY - aSideLength/2, aCenterX, aCenterY + aSideLength/2, paint);
                        paint.StrokeWidth = oldStrokeWidth;
                    }
                    else
                    {
                        canvas.DrawLine(x, lineY, x, Bounds.Bottom, paint);
                    }
                }
            }

            public override void SetAlpha(int alpha)
            {
            }

            public override void SetColorFilter(ColorFilter cf)
            {
            }
        }

        /// <summary>
        /// A button for one run of units: its background follows Status, and it shows the matching
        /// mode icon only when TimeUnits reaches MinimumTimeUnitsToShowImg.
        /// </summary>
        public class TimeBar : ImageButton
        {
            private const int comfortBackgroundRes = Resource.Drawable.comfort_c;
            private const int ecoBackgroundRes = Resource.Drawable.eco_c;
            private const int awayBackgroundRes = Resource.Drawable.away_c;
            private const int offBackgroundRes = Resource.Drawable.off_c;
            private const int comfortImgRes = Resource.Drawable.Mode_ComfortMode;
            private const int ecoImgRes = Resource.Drawable.Mode_EconomyMode;
            private const int awayImgRes = Resource.Drawable.Mode_AwayMode;
            private const int offImgRes = Resource.Drawable.Mode_OffMode;
            /// <summary>
            /// Changing this field by itself does not refresh the icon; the change takes effect on
            /// the next TimeUnits or Status assignment.
            /// </summary>
            public int MinimumTimeUnitsToShowImg;
            private Status _status;
            private int timeUnits;

            public TimeBar(Context c, int minimumTimeUnitsToShowImg, Status status) : base(c)
            {
                Init(minimumTimeUnitsToShowImg, status);
            }

            public int TimeUnits
            {
                get { return timeUnits; }
                set
                {
                    timeUnits = value;
                    setImg();
                }
            }

            public Status Status
            {
                get { return _status; }
                set
                {
                    _status = value;
                    setBackground();
                    setImg();
                }
            }

            public event EventHandler SizeChanged;

            private void Init(int minimumTimeUnitsToShowImg, Status status)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
                // Status is set before the threshold, so the icon chosen here uses a threshold of
                // 0; it is recomputed when the caller sets TimeUnits.
                Status = status;
                MinimumTimeUnitsToShowImg = minimumTimeUnitsToShowImg;
                SetScaleType(ScaleType.CenterInside);
                SetPadding(10, 10, 10, 10);
            }

            protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
            {
                base.OnSizeChanged(w, h, oldw, oldh);
                if (SizeChanged != null)
                {
                    SizeChanged(this, EventArgs.Empty);
                }
            }

            private void setBackground()
            {
                switch (_status)
                {
                    case Status.Comfort:
                        SetBackgroundResource(comfortBackgroundRes);
                        break;
                    case Status.Eco:
                        SetBackgroundResource(ecoBackgroundRes);
                        break;
                    case Status.Away:
                        SetBackgroundResource(awayBackgroundRes);
                        break;
                    case Status.Off:
                        SetBackgroundResource(offBackgroundRes);
                        break;
                    // Any other status value gets a separate fallback background.
                    default:
                        SetBackgroundResource(Resource.Drawable.boiler_overview_cooling);
                        break;
                }
            }

            private void setImg()
            {
                // Example: with a threshold of 16, a 15-unit bar shows no icon and a 16-unit bar
                // does; statuses without an icon also clear it.
                if (timeUnits >= MinimumTimeUnitsToShowImg)
                {
                    switch (_status)
                    {
                        case Status.Comfort:
                            SetImageResource(comfortImgRes);
                            break;
                        case Status.Eco:
                            SetImageResource(ecoImgRes);
                            break;
                        case Status.Away:
                            SetImageResource(awayImgRes);
                            break;
                        case Status.Off:
                            SetImageResource(offImgRes);
                            break;
                        default:
                            SetImageDrawable(null);
                            break;
                    }
                }
                else
                {
                    SetImageDrawable(null);
                }
            }
        }

        /// <summary>
        /// A vertical column that holds a time label between two thin lines. Only one line is
        /// visible: the lower one when LineDown is true, the upper one otherwise.
        /// </summary>
        private class TimeTextView : LinearLayout
        {
            private bool lineDown;
            private View lineOver;
            private View lineUnder;
            private TextView tv;

            public TimeTextView(Context c) : base(c)
            {
                Init();
            }

            /// <summary>
            /// The bar whose right edge this label marks; the drag handlers use it to find the pair
            /// of bars to adjust.
            /// </summary>
            public TimeBar ParentTimeBar { get; set; }

            /// <summary>
            /// Horizontal centre in the parent's coordinates; OnMeasure keeps the width even, so
            /// Width / 2 is exact.
            /// </summary>
            public int Mid
            {
                get { return Left + Width/2; }
            }

            public string Text
            {
                get { return tv.Text; }
                set { tv.Text = value; }
            }

            public bool LineDown
            {
                get { return lineDown; }
                set
                {
                    lineDown = value;
                    setShowingLine();
                }
            }

            public event EventHandler ViewMeasured;

            private void Init()
            {
                LayoutParameters = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
                SetGravity(GravityFlags.CenterHorizontal);
                Orientation = Orientation.Vertical;

                tv = new TextView(Context)
                {
                    Id = 1,
                    Gravity = GravityFlags.Center,
                    CompoundDrawablePadding = 10
                };
                tv.SetBackgroundResource(Resource.Drawable.sellaza_count_white);
                tv.SetPadding(5, 5, 5, 5);
                tv.SetTextColor(Context.Resources.GetColor(Resource.Color.SellazaBlack));
                tv.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.icon_arrow_left_down, 0, Resource.Drawable.icon_arrow_right_down, 0);

                lineUnder = new View(Context);
                lineOver = new View(Context);
                lineUnder.SetBackgroundResource(Resource.Color.SellazaLightGray);
                lineOver.SetBackgroundResource(Resource.Color.SellazaLightGray);

                // Both lines get weight 1 and the text only 0.01, so the lines share almost all of
                // the spare height and the text keeps its wrapped size between them.
                var lineOverParams = new LinearLayout.LayoutParams(2, LayoutParams.MatchParent, 1f);
                var tvParams = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent, 0.01f);
                var lineUnderParams = new LinearLayout.LayoutParams(2, LayoutParams.MatchParent, 1f);

                AddView(lineOver, lineOverParams);
                AddView(tv, tvParams);
                AddView(lineUnder, lineUnderParams);

                setShowingLine();
            }

            protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            {
                //hack to work around uneven measured desired witdth...
                //Minimum width should be forced to 0 to be able to get an uneven with
                var spec = MeasureSpec.MakeMeasureSpec(536870911, MeasureSpecMode.AtMost);
                base.OnMeasure(spec, heightMeasureSpec);
                //Ensure measured dimensions are even, which it sometimes sets to uneven.
                if (MeasuredWidth%2 != 0)
                {
                    // Example: a measured width of 57 becomes 58.
                    SetMeasuredDimension(MeasuredWidth + 1, MeasuredHeight);
                    return;
                }
                SetMeasuredDimension(MeasuredWidth, MeasuredHeight);
            }

            protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
            {
                base.OnSizeChanged(w, h, oldw, oldh); //Need to force repaint since tv.Text changes size of view
                if (ViewMeasured != null)
                {
                    ViewMeasured(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Shows exactly one of the two lines: lineUnder when LineDown is true, lineOver
            /// otherwise.
            /// </summary>
            private void setShowingLine()
            {
                if (LineDown)
                {
                    lineOver.Visibility = ViewStates.Gone;
                    lineUnder.Visibility = ViewStates.Visible;
                }
                else
                {
                    lineOver.Visibility = ViewStates.Visible;
                    lineUnder.Visibility = ViewStates.Gone;
                }
            }
        }
    }
}
