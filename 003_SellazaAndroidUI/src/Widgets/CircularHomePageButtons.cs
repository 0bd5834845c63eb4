/*
 * Draws a square, circular control whose background reflects the current override mode and turns
 * taps into mode requests. When a touch goes down, getTouchedRegion sorts it into a region: the
 * center disc, one of three sectors of the outer ring, or outside the circle. OnTouchEvent keeps
 * that region in m_touchedRegion and marks it Invalid if the finger moves into another region. The
 * platform's Click and LongClick events then map the stored region to an override mode and raise
 * GlobalStatusClicked or GlobalStatusLongClicked. Mode changes go through SetMode, which refreshes
 * the drawable state, and the mode is kept across instance-state save and restore.
 */
using System;
using Android.Runtime;
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.OS;
using Android.Graphics.Drawables;
using SharedUtils;

namespace Sellaza.AndroidUI.Widgets
{
    /// <summary>
    /// A circular home page button group that can control the global status for all Sellaza Energy Control devices.
    /// </summary>
    public sealed class CircularHomePageButtons : ImageView
    {
        private const string TAG = "SellazaEnergy.HomePageButtons";

        /// <summary>
        /// Runtime-created instance: only the click handlers are wired here; the background and
        /// first SetMode call from the attribute constructor are not run.
        /// </summary>
        public CircularHomePageButtons(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            this.LongClick += CircularHomePageButtons_LongClick;
            this.Click += CircularHomePageButtons_Click;
        }

        /// <summary>
        /// Chains to the attribute constructor with no attributes, so the background, initial mode
        /// and click handlers are set up there.
        /// </summary>
        public CircularHomePageButtons(Context c) : this(c,null)
        {

        }

        /// <summary>
        /// Where the current touch landed; Invalid means the gesture crossed regions or its event
        /// was already raised, and both click handlers then do nothing.
        /// </summary>
        private enum TouchRegion
        {
            Outside, Normal, Comfort, Eco, Away, Invalid
        }

        /// <summary>
        /// Geometry recomputed from the current size on every getTouchedRegion call.
        /// </summary>
        float m_centerButtonRadius;
        float m_midX;
        float m_midY;
        /// <summary>
        /// Region recorded on Down; shared between OnTouchEvent and the two click handlers.
        /// </summary>
        TouchRegion m_touchedRegion;

        /// <summary>
        /// Holds the enum's default value until SetMode is called; the attribute constructor passes
        /// that default to SetMode to build the first drawable state.
        /// </summary>
        public Common.OverrideMode Mode { get; private set; }

        /// <summary>
        /// A dimmed button is drawn half transparent.
        /// </summary>
        public bool Dimmed
        {
            // Any alpha below 1, not only the 0.5 set here, reads as dimmed.
            get { return Alpha < 1f; }
            set { Alpha = value ? 0.5f : 1f; }
        }

        private event EventHandler<HomePageButtonClickedEventArgs> _globalStatusClicked;
        private event EventHandler<HomePageButtonClickedEventArgs> _globalStatusLongClicked;

        public event EventHandler<HomePageButtonClickedEventArgs> GlobalStatusClicked
        {
            add { _globalStatusClicked += value; }
            remove { _globalStatusClicked -= value; }
        }

        public event EventHandler<HomePageButtonClickedEventArgs> GlobalStatusLongClicked
        {
            add { _globalStatusLongClicked += value; }
            remove { _globalStatusLongClicked -= value; }
        }

        private void OnGlobalStatusClicked(HomePageButtonClickedEventArgs e)
        {
            // Copies the delegate to a local before the null check, so a handler removed between
            // the check and the call does not turn into a null invocation.
            var handler = _globalStatusClicked;
            if (handler != null) handler(this, e);
        }

        private void OnGlobalStatusLongClicked(HomePageButtonClickedEventArgs e)
        {
            var handler = _globalStatusLongClicked;
            if (handler != null) handler(this, e);
        }

        public CircularHomePageButtons(Context c, IAttributeSet attrs) : base(c, attrs)
        {
            this.SetBackgroundResource(Resource.Drawable.home_page_buttons_background);
            // Called after the background is set so the refreshed drawable state applies to it.
            SetMode(Mode);
            this.LongClick += CircularHomePageButtons_LongClick;
            this.Click += CircularHomePageButtons_Click;
        }

        protected override IParcelable OnSaveInstanceState()
        {
            Bundle bundle = new Bundle();
            // Wraps the base view state and the mode, as an int, in one Bundle;
            // OnRestoreInstanceState unpacks the same two keys.
            bundle.PutParcelable("instanceState", base.OnSaveInstanceState());
            bundle.PutInt("mode", (int)this.Mode);
            return bundle;
        }

        protected override void OnRestoreInstanceState(IParcelable state)
        {
            Bundle bundle = state as Bundle;
            // Any state that is not a Bundle is handed to the base class unchanged.
            if (bundle != null)
            {
                // SetMode also refreshes the drawable state for the restored mode.
                SetMode((Common.OverrideMode)bundle.GetInt("mode"));
                base.OnRestoreInstanceState((IParcelable)bundle.GetParcelable("instanceState"));
            }
            else
                base.OnRestoreInstanceState(state);
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the managed wrapper of the background drawable together with the view.
            if (disposing)
                this.Background.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            // Forces a square from the smaller measured side, e.g. 300×200 becomes 200×200, so the
            // center and radius used by getTouchedRegion describe a circle that fits the view.
            int size = Math.Min(this.MeasuredWidth, this.MeasuredHeight);
            this.SetMeasuredDimension(size, size);
        }

        /// <summary>
        /// Custom drawable states, one per mode; exactly one of them is merged on each
        /// OnCreateDrawableState call.
        /// </summary>
        static readonly int[] STATE_NORMAL = { Resource.Attribute.state_germany_normal_enabled };
        static readonly int[] STATE_COMFORT = { Resource.Attribute.state_germany_comfort_enabled };
        static readonly int[] STATE_ECO = { Resource.Attribute.state_germany_eco_enabled };
        static readonly int[] STATE_AWAY = { Resource.Attribute.state_germany_away_enabled };

        public override int[] OnCreateDrawableState(int extraSpace)
        {
            // Asks the base for four slots beyond the requested extra space, leaving room for the
            // custom state merged below.
            int[] drawableState = base.OnCreateDrawableState(extraSpace + 4);

            switch (Mode)
            {
                case Common.OverrideMode.Normal:
                    MergeDrawableStates(drawableState, STATE_NORMAL);
                    break;
                case Common.OverrideMode.Comfort:
                    MergeDrawableStates(drawableState, STATE_COMFORT);
                    break;
                case Common.OverrideMode.Eco:
                    MergeDrawableStates(drawableState, STATE_ECO);
                    break;
                case Common.OverrideMode.Away:
                    MergeDrawableStates(drawableState, STATE_AWAY);
                    break;
                // Any mode without its own state is drawn with the Normal state.
                default:
                    MergeDrawableStates(drawableState, STATE_NORMAL);
                    break;
            }

            return drawableState;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            float x = e.GetX();
            float y = e.GetY();

            // Only Down and Move are inspected; every event still reaches the base handler below,
            // which detects taps and long presses and raises Click and LongClick.
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    m_touchedRegion = getTouchedRegion(x, y);
                    break;
                case MotionEventActions.Move:
                    var newRegion = getTouchedRegion(x, y);

                    // Moving into another region voids the gesture: the region becomes Invalid so
                    // no click is raised, and the pending long press is cancelled.
                    if (newRegion != m_touchedRegion)
                    {
                        m_touchedRegion = TouchRegion.Invalid;
                        this.CancelLongPress();
                    }
                    break;
            }

            return base.OnTouchEvent(e);
        }

        void CircularHomePageButtons_Click(object sender, EventArgs e)
        {
            if (m_touchedRegion == TouchRegion.Invalid)
                return;

            Common.OverrideMode mode;
            // Maps the stored region to a mode; Outside or any unmapped value ends the method
            // without raising an event.
            switch (m_touchedRegion)
            {
                default: return;
                case TouchRegion.Outside: return;
                case TouchRegion.Normal:
                    mode = Common.OverrideMode.Normal;
                    break;
                case TouchRegion.Comfort:
                    mode = Common.OverrideMode.Comfort;
                    break;
                case TouchRegion.Eco:
                    mode = Common.OverrideMode.Eco;
                    break;
                case TouchRegion.Away:
                    mode = Common.OverrideMode.Away;
                    break;
            }

            OnGlobalStatusClicked(new HomePageButtonClickedEventArgs(mode));
            // Consumes the region so a later Click or LongClick without a new Down raises nothing.
            m_touchedRegion = TouchRegion.Invalid;
        }

        void CircularHomePageButtons_LongClick(object sender, View.LongClickEventArgs e)
        {
            if (m_touchedRegion == TouchRegion.Invalid)
                return;

            Common.OverrideMode mode;
            switch (m_touchedRegion)
            {
                default: return;
                case TouchRegion.Outside: return;
                case TouchRegion.Normal:
                    mode = Common.OverrideMode.Normal;
                    break;
                case TouchRegion.Comfort:
                    mode = Common.OverrideMode.Comfort;
                    break;
                case TouchRegion.Eco:
                    mode = Common.OverrideMode.Eco;
                    break;
                case TouchRegion.Away:
                    mode = Common.OverrideMode.Away;
                    break;
            }

            OnGlobalStatusLongClicked(new HomePageButtonClickedEventArgs(mode));
            // Marking the long click handled keeps the platform from also firing Click when the
            // same press is released.
            e.Handled = true;
            m_touchedRegion = TouchRegion.Invalid;
        }

        public void SetMode(Common.OverrideMode mode)
        {
            this.Mode = mode;
            // Setting Mode alone does not change the drawable; RefreshDrawableState makes Android
            // call OnCreateDrawableState again.
            this.RefreshDrawableState();
        }

        private TouchRegion getTouchedRegion(float x, float y)
        {
            m_midX = this.Width / 2f;
            m_midY = this.Height / 2f;

            // The button in the center is not clickable.
            // Cannot be bigger, otherwise one might accidentally change all temperatures when
            //	clicking on the center button.
            m_centerButtonRadius = (float)(this.Width / 2.65 / 2);

            TouchRegion touchedState;

            // distance
            float distX = x - m_midX;
            // Y is flipped so that up is positive, giving Atan2 an angle from -π to π with 0
            // pointing right.
            float distY = m_midY - y;

            // angle of the selection
            float angle = (float)(Math.Atan2(distY, distX));

            // radius
            float radius = (float)Math.Sqrt(distX * distX + distY * distY);

            // Example: width 200 gives a center radius of about 37.7 and an outer radius of 100; a
            // touch at (150, 50) is 50 right of and 50 above the center, radius about 70.7 and
            // angle π/4, so it falls in the ring as Comfort.
            if (radius < m_centerButtonRadius)
            {
                touchedState = TouchRegion.Normal;
            }
            else if (radius < this.Width / 2f)
            {
                // Upper-left quarter (angle above π/2) is Eco, upper-right is Comfort, and the
                // whole lower half (angle 0 or below) is Away.
                if (angle > Math.PI / 2)
                    touchedState = TouchRegion.Eco;
                else if (angle > 0)
                    touchedState = TouchRegion.Comfort;
                else
                    touchedState = TouchRegion.Away;
            }
            else
            {
                // Beyond the outer radius, i.e. in the corners of the square view.
                touchedState = TouchRegion.Outside;
            }

            return touchedState;
        }

    }

}
