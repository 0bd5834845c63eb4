// Stand-in for Android.Views: views that keep their state (id, tag, visibility, enabled, focus,
// layout values) and raise their events; view groups, the layout inflater, options menus read
// from Resources/menu, and the input events the app handles. Views are measured and laid out on
// one phone-sized screen (see Device.LayoutScreen) in a plain way; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterVertical = 16, CenterHorizontal = 1, Center = 17, Start = 0x800003, End = 0x800005 }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }
    public enum KeyEventActions { Down = 0, Up = 1 }
    public enum Keycode { Back = 4, Del = 67, Enter = 66, Menu = 82 }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 128 }

    [Flags]
    public enum SoftInput { AdjustPan = 32, AdjustResize = 16, StateHidden = 2 }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = int.MinValue }

    [Flags]
    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }

    public static class MeasureSpec
    {
        public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
        public static int GetSize(int measureSpec) => measureSpec & 0x3fffffff;
        public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xc0000000));

        /// <summary>A size that fits the spec: exactly its size, at most its size, or the content's.</summary>
        internal static int Resolve(int spec, int content)
            => GetMode(spec) == MeasureSpecMode.Exactly ? GetSize(spec) : GetMode(spec) == MeasureSpecMode.AtMost ? Math.Min(content, GetSize(spec)) : content;

        /// <summary>The spec a child gets for its layout size, from its parent's spec less what is used.</summary>
        internal static int ForChild(int spec, int used, int childSize)
        {
            int size = Math.Max(0, GetSize(spec) - used);
            if (childSize >= 0) return MakeMeasureSpec(childSize, MeasureSpecMode.Exactly);
            if (GetMode(spec) == MeasureSpecMode.Unspecified) return MakeMeasureSpec(size, MeasureSpecMode.Unspecified);
            return MakeMeasureSpec(size, childSize == ViewGroup.LayoutParams.MatchParent ? GetMode(spec) : MeasureSpecMode.AtMost);
        }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
        /// <summary>
        /// The theme id is ignored in this stub, unlike Android, where the wrapper applies that
        /// theme to the styles it resolves.
        /// </summary>
        public ContextThemeWrapper(Context baseContext, int themeResId) : base(baseContext) { }
        public ContextThemeWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x = 0, float y = 0) : this(action, x, y, x, y) { }
        /// <summary>An event at (x, y) in the view's own coordinates, (rawX, rawY) on the screen.</summary>
        public MotionEvent(MotionEventActions action, float x, float y, float rawX, float rawY) { Action = action; X = x; Y = y; RawX = rawX; RawY = rawY; }
        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action;
        public float X { get; }
        public float Y { get; }
        public float RawX { get; }
        public float RawY { get; }
        public float GetX() => X;
        public float GetY() => Y;
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public interface IViewParent { }

    /// <summary>Where the keyboard focus is: one view at a time.</summary>
    public static class Focus
    {
        internal static View Focused;

        public static View Current(View root)
        {
            for (var v = Focused; v != null; v = v.Parent as View) if (v == root) return Focused;
            return null;
        }
    }

    public class View : Java.Lang.Object
    {
        ViewStates visibility;
        bool enabled = true;

        public View(Context context) { Context = context; }
        public View(Context context, Android.Util.IAttributeSet attrs) : this(context) { Apply(attrs); }
        public View(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        public View(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        /// <summary>Reads the attributes every view knows from its layout element.</summary>
        internal virtual void Apply(Android.Util.IAttributeSet set)
        {
            if (!(set is AttributeSet a)) return;
            Attributes = a;
            if (a["id"] != null) Id = a.Id("id");
            if (a["visibility"] != null) visibility = ParseVisibility(a["visibility"]);
            if (a["enabled"] != null) enabled = a["enabled"] != "false";
            if (a["tag"] != null) Tag = a.Text("tag");
            if (a["contentDescription"] != null) ContentDescription = a.Text("contentDescription");
        }

        internal static ViewStates ParseVisibility(string v) => v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
        internal virtual void FinishInflate() => OnFinishInflate();
        protected virtual void OnFinishInflate() { }

        internal AttributeSet Attributes;
        public Context Context { get; }
        public int Id { get; set; } = -1;
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public View RootView { get { var v = this; while (v.Parent is View p) v = p; return v; } }
        public Resources Resources => Context?.Resources ?? Resources.Instance;
        public string ContentDescription { get; set; }
        public virtual ViewStates Visibility { get => visibility; set { if (visibility != value) RequestLayout(); visibility = value; } }
        public virtual bool Enabled { get => enabled; set => enabled = value; }
        public bool Clickable { get; set; } = true;
        public bool Selected { get; set; }
        public float Alpha { get; set; } = 1f;
        public ViewGroup.LayoutParams LayoutParameters { get => layoutParameters; set { layoutParameters = value; RequestLayout(); } }
        ViewGroup.LayoutParams layoutParameters;
        public Drawable Background { get; set; }
        /// <summary>
        /// Each view gets its own new Binder here, unlike Android, where views attached to one
        /// window share that window's token and a detached view gives null.
        /// </summary>
        public IBinder WindowToken { get; } = new Binder();
        /// <summary>
        /// Only the visibility of the view and its ancestors is checked here, unlike Android, which
        /// also returns false for a view that is not attached to a window.
        /// </summary>
        public bool IsShown { get { for (View v = this; v != null; v = v.Parent as View) if (v.Visibility != ViewStates.Visible) return false; return true; } }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right => Left + Width;
        public int Bottom => Top + Height;
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        /// <summary>
        /// One device-wide flag serves every view in this stub, unlike Android, which keeps the
        /// request per view, so any view's RequestLayout makes this true on all views.
        /// </summary>
        public bool IsLayoutRequested => StandIn.Device.LayoutRequested;

        EventHandler click;
        /// <summary>The framework's own click listener (a tab's, say): the app's first Click handler replaces it, as setOnClickListener does.</summary>
        internal EventHandler OwnClick;
        public event EventHandler Click { add { OwnClick = null; click += value; } remove { click -= value; } }
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<KeyEventArgs> KeyPress;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public bool HasFocus => Focus.Focused == this;

        /// <summary>
        /// The focus moves even when the view cannot take focus or is disabled, and the call always
        /// gives true. Android checks whether the view is focusable and returns false when it is
        /// not.
        /// </summary>
        public bool RequestFocus()
        {
            if (Focus.Focused == this) return true;
            var old = Focus.Focused;
            Focus.Focused = this;
            old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void ClearFocus()
        {
            if (Focus.Focused != this) return;
            Focus.Focused = null;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        /// <summary>A tap: touch down and up, then the click (views that are disabled take none).</summary>
        public virtual bool PerformClick() => Tap(Width / 2f, Height / 2f);

        internal bool Tap(float x, float y)
        {
            if (!Enabled) return false;
            // In this stub a click first goes through the Touch handlers and OnTouchEvent, and a
            // handled Down or Up stops the Click event. A disabled view gets no click at all.
            // Android's performClick calls the click listener directly, without touch events and
            // without checking the enabled state.
            if (DispatchTouch(new MotionEvent(MotionEventActions.Down, x, y)) | DispatchTouch(new MotionEvent(MotionEventActions.Up, x, y))) return true;
            OnClickPerformed();
            (click ?? OwnClick)?.Invoke(this, EventArgs.Empty);
            return true;
        }

        internal virtual void OnClickPerformed() { }

        public virtual bool PerformLongClick()
        {
            if (!Enabled) return false;
            var args = new LongClickEventArgs(true);
            if (LongClick == null) return false;
            LongClick(this, args);
            return args.Handled;
        }

        /// <summary>Sends a touch to the Touch handlers, then to OnTouchEvent; true when handled.</summary>
        public bool DispatchTouch(MotionEvent e)
        {
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled) return true;
            }
            return OnTouchEvent(e);
        }

        public bool DispatchKey(KeyEvent e)
        {
            if (KeyPress == null) return false;
            var args = new KeyEventArgs(true, e.KeyCode, e);
            KeyPress(this, args);
            return args.Handled;
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;
        public bool HasClickHandler => click != null || OwnClick != null;
        public bool HasLongClickHandler => LongClick != null;
        public bool HasTouchHandler => Touch != null;

        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => (T)Find(id);
        internal virtual View Find(int id) => Id == id ? this : null;

        internal virtual IEnumerable<View> Walk() { yield return this; }

        public bool Post(Action action) { UiLoop.Post(action, 0); return true; }
        public bool PostDelayed(Action action, long delayMillis) { UiLoop.Post(action, delayMillis); return true; }

        public void SetBackgroundResource(int resid) => Background = new ResourceDrawable(resid);
        public void SetBackgroundDrawable(Drawable d) => Background = d;
        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; RequestLayout(); }

        public void GetLocationOnScreen(int[] location)
        {
            location[0] = location[1] = 0;
            for (var v = this; v != null; v = v.Parent as View) { location[0] += v.Left; location[1] += v.Top; }
        }

        /// <summary>
        /// This does nothing in this stub, unlike Android, which moves the view to the end of its
        /// parent's children so it is drawn, and hit by touches, on top.
        /// </summary>
        public void BringToFront() { }
        public void RequestLayout() => StandIn.Device.LayoutRequested = true;
        /// <summary>The states the view's drawables are drawn for (attribute ids, 0 for a free slot).</summary>
        public int[] DrawableState { get; private set; } = new int[0];
        public void RefreshDrawableState() => DrawableState = OnCreateDrawableState(0);
        public void CancelLongPress() { }
        /// <summary>
        /// The animation is dropped in this stub. Android runs it on the view.
        /// </summary>
        public void StartAnimation(Android.Views.Animations.Animation animation) { }
        public void ClearAnimation() { }

        // Measuring and layout: a leaf's content has a plain size; groups size and place their children.
        internal virtual int ContentWidth => 48;
        internal virtual int ContentHeight => 48;

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            => SetMeasuredDimension(MeasureSpec.Resolve(widthMeasureSpec, ContentWidth + PaddingLeft + PaddingRight), MeasureSpec.Resolve(heightMeasureSpec, ContentHeight + PaddingTop + PaddingBottom));
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }
        internal void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        /// <summary>Places the view in its parent at its measured size; a new size is told to OnSizeChanged before the children are placed.</summary>
        internal void Layout(int left, int top)
        {
            Left = left;
            Top = top;
            int oldw = Width, oldh = Height;
            Width = MeasuredWidth;
            Height = MeasuredHeight;
            if (Width != oldw || Height != oldh) OnSizeChanged(Width, Height, oldw, oldh);
            LayoutChildren();
        }

        internal virtual void LayoutChildren() { }

        /// <summary>The deepest shown view under a point given in this view's coordinates.</summary>
        internal virtual View HitTest(float x, float y) => this;
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual IParcelable OnSaveInstanceState() => null;
        protected virtual void OnRestoreInstanceState(IParcelable state) { }
        /// <summary>
        /// Here the result is only extraSpace zero slots, with no states of the view itself.
        /// Android fills in the view's current states (pressed, focused, enabled and so on) ahead
        /// of the free slots.
        /// </summary>
        public virtual int[] OnCreateDrawableState(int extraSpace) => new int[extraSpace];
        /// <summary>Copies the states into the first free slots of baseState, in place, and returns it.</summary>
        protected static int[] MergeDrawableStates(int[] baseState, int[] additionalState)
        {
            int at = Array.IndexOf(baseState, 0);
            additionalState.CopyTo(baseState, at);
            return baseState;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs) { }
        public ViewGroup(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public int ChildCount => Children.Count;
        public bool ChildrenDrawingOrderEnabled { get; set; }
        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;
        public int IndexOfChild(View child) => Children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, ViewGroup.LayoutParams lp) { child.LayoutParameters = lp; AddView(child, -1); }
        public virtual void AddView(View child, int index, ViewGroup.LayoutParams lp) { child.LayoutParameters = lp; AddView(child, index); }

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent.");
            child.Parent = this;
            if (index < 0 || index > Children.Count) Children.Add(child); else Children.Insert(index, child);
            RequestLayout();
        }

        public virtual void RemoveView(View view) { if (Children.Remove(view)) { view.Parent = null; RequestLayout(); } }
        public void RemoveViews(int start, int count) { foreach (var v in Children.Skip(start).Take(count).ToList()) RemoveView(v); }
        public virtual void RemoveAllViews() { foreach (var v in Children.ToList()) RemoveView(v); }
        public void RemoveAllViewsInLayout() => RemoveAllViews();
        protected virtual int GetChildDrawingOrder(int childCount, int i) => i;

        internal override View Find(int id)
        {
            if (Id == id) return this;
            foreach (var c in Children.ToList()) { var f = c.Find(id); if (f != null) return f; }
            return null;
        }

        internal override IEnumerable<View> Walk() => new[] { (View)this }.Concat(Children.ToList().SelectMany(c => c.Walk()));

        // Layout: by default children lie on top of each other at the padding (plus margins and a
        // relative layout's alignment rules), as in a frame; a group's content is its largest child.
        internal virtual LayoutParams DefaultParams => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        internal List<View> Laid => Children.Where(c => c.Visibility != ViewStates.Gone).ToList();
        internal LayoutParams ParamsOf(View c) => c.LayoutParameters ?? DefaultParams;
        internal static (int L, int T, int R, int B) Margins(LayoutParams lp) => lp is MarginLayoutParams m ? (m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin) : (0, 0, 0, 0);

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var (w, h) = MeasureChildren(widthMeasureSpec, heightMeasureSpec);
            SetMeasuredDimension(MeasureSpec.Resolve(widthMeasureSpec, w + PaddingLeft + PaddingRight), MeasureSpec.Resolve(heightMeasureSpec, h + PaddingTop + PaddingBottom));
        }

        /// <summary>Measures the children; gives the size of the content they make.</summary>
        internal virtual (int, int) MeasureChildren(int widthSpec, int heightSpec)
        {
            int w = 0, h = 0;
            foreach (var c in Laid)
            {
                var lp = ParamsOf(c);
                var m = Margins(lp);
                c.Measure(MeasureSpec.ForChild(widthSpec, PaddingLeft + PaddingRight + m.L + m.R, lp.Width), MeasureSpec.ForChild(heightSpec, PaddingTop + PaddingBottom + m.T + m.B, lp.Height));
                w = Math.Max(w, c.MeasuredWidth + m.L + m.R);
                h = Math.Max(h, c.MeasuredHeight + m.T + m.B);
            }
            return (w, h);
        }

        internal override void LayoutChildren()
        {
            foreach (var c in Laid)
            {
                var lp = ParamsOf(c);
                var m = Margins(lp);
                int left = PaddingLeft + m.L, top = PaddingTop + m.T;
                if (lp is Android.Widget.RelativeLayout.LayoutParams r)
                {
                    if (r.Has(Android.Widget.LayoutRules.AlignParentRight)) left = Width - PaddingRight - m.R - c.MeasuredWidth;
                    if (r.Has(Android.Widget.LayoutRules.AlignParentBottom)) top = Height - PaddingBottom - m.B - c.MeasuredHeight;
                    if (r.Has(Android.Widget.LayoutRules.CenterHorizontal) || r.Has(Android.Widget.LayoutRules.CenterInParent)) left = (Width - c.MeasuredWidth) / 2;
                    if (r.Has(Android.Widget.LayoutRules.CenterVertical) || r.Has(Android.Widget.LayoutRules.CenterInParent)) top = (Height - c.MeasuredHeight) / 2;
                }
                c.Layout(left, top);
            }
        }

        /// <summary>Children in a row or a column: weights share out what is left of a group of exact size (elsewhere a weighted child of size 0 wraps its content).</summary>
        internal (int, int) MeasureStack(int widthSpec, int heightSpec, bool vertical)
        {
            int mainSpec = vertical ? heightSpec : widthSpec, crossSpec = vertical ? widthSpec : heightSpec;
            int mainPad = vertical ? PaddingTop + PaddingBottom : PaddingLeft + PaddingRight, crossPad = vertical ? PaddingLeft + PaddingRight : PaddingTop + PaddingBottom;
            int used = 0, cross = 0;
            float weights = 0;
            var kids = Laid;
            int Main(View c) => vertical ? c.MeasuredHeight : c.MeasuredWidth;
            void Measure(View c, int mainSize, bool fixedSize)
            {
                var lp = ParamsOf(c);
                var m = Margins(lp);
                int crossChild = MeasureSpec.ForChild(crossSpec, crossPad + (vertical ? m.L + m.R : m.T + m.B), vertical ? lp.Width : lp.Height);
                int mainChild = fixedSize ? MeasureSpec.MakeMeasureSpec(Math.Max(0, mainSize), MeasureSpecMode.Exactly) : MeasureSpec.ForChild(mainSpec, mainPad + used + (vertical ? m.T + m.B : m.L + m.R), mainSize);
                if (vertical) c.Measure(crossChild, mainChild); else c.Measure(mainChild, crossChild);
            }
            bool exact = MeasureSpec.GetMode(mainSpec) == MeasureSpecMode.Exactly;
            foreach (var c in kids)
            {
                var lp = ParamsOf(c);
                var m = Margins(lp);
                weights += Weight(lp);
                int size = vertical ? lp.Height : lp.Width;
                Measure(c, size == 0 && Weight(lp) > 0 && !exact ? LayoutParams.WrapContent : size, false);
                used += Main(c) + (vertical ? m.T + m.B : m.L + m.R);
            }
            if (weights > 0 && exact)
            {
                int left = MeasureSpec.GetSize(mainSpec) - mainPad - used;
                foreach (var c in kids.Where(c => Weight(ParamsOf(c)) > 0))
                {
                    float w = Weight(ParamsOf(c));
                    int share = (int)(left * w / weights);
                    left -= share;
                    weights -= w;
                    used += share;
                    Measure(c, Main(c) + share, true);
                }
            }
            foreach (var c in kids)
            {
                var m = Margins(ParamsOf(c));
                cross = Math.Max(cross, (vertical ? c.MeasuredWidth + m.L + m.R : c.MeasuredHeight + m.T + m.B));
            }
            return vertical ? (cross, used) : (used, cross);
        }

        static float Weight(LayoutParams lp) => lp is Android.Widget.LinearLayout.LayoutParams l ? l.Weight : 0;

        internal void LayoutStack(bool vertical)
        {
            int at = vertical ? PaddingTop : PaddingLeft;
            foreach (var c in Laid)
            {
                var m = Margins(ParamsOf(c));
                at += vertical ? m.T : m.L;
                if (vertical) c.Layout(PaddingLeft + m.L, at); else c.Layout(at, PaddingTop + m.T);
                at += (vertical ? c.MeasuredHeight + m.B : c.MeasuredWidth + m.R);
            }
        }

        /// <summary>Children are asked from the one drawn on top down, as touches are dispatched.</summary>
        internal override View HitTest(float x, float y)
        {
            int n = Children.Count;
            for (int i = n - 1; i >= 0; i--)
            {
                var c = GetChildAt(ChildrenDrawingOrderEnabled ? GetChildDrawingOrder(n, i) : i);
                if (c == null || c.Visibility != ViewStates.Visible || x < c.Left || x >= c.Right || y < c.Top || y >= c.Bottom) continue;
                return c.HitTest(x - c.Left, y - c.Top);
            }
            return this;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source) { }
            public MarginLayoutParams(MarginLayoutParams source) : base(source) { LeftMargin = source.LeftMargin; TopMargin = source.TopMargin; RightMargin = source.RightMargin; BottomMargin = source.BottomMargin; }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        public LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public Context Context => context;
        public View Inflate(int resource, ViewGroup root) => Inflater.Inflate(context, resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Inflater.Inflate(context, resource, root, attachToRoot);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        int GroupId { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsChecked { get; }
        View ActionView { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool check);
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int titleRes);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetActionView(View view);
        IMenuItem SetActionView(int resId);
        IMenuItem SetShowAsAction(ShowAsAction actionEnum);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(string title);
        void RemoveItem(int id);
        void Clear();
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        readonly Context context;
        public MenuItem(Context context, int id, string title) { this.context = context; ItemId = id; TitleFormatted = title; }
        public int ItemId { get; }
        public int GroupId { get; set; }
        public string TitleFormatted { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public View ActionView { get; private set; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetChecked(bool check) { IsChecked = check; return this; }
        public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
        public IMenuItem SetTitle(int titleRes) => SetTitle(context.GetString(titleRes));
        /// <summary>
        /// The icon id is ignored in this stub. Android's item keeps the icon.
        /// </summary>
        public IMenuItem SetIcon(int iconRes) => this;
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
        public IMenuItem SetActionView(int resId) => SetActionView(Inflater.Inflate(context, resId, null, false));
        /// <summary>
        /// The show-as-action mode is ignored here, unlike Android, where it decides whether the
        /// item sits in the action bar.
        /// </summary>
        public IMenuItem SetShowAsAction(ShowAsAction actionEnum) => this;
        public override string ToString() => TitleFormatted;
    }

    public class Menu : Java.Lang.Object, IMenu
    {
        readonly Context context;
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        public Menu(Context context) { this.context = context; }
        public int Size() => Items.Count;
        public IMenuItem GetItem(int index) => Items[index];
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        /// <summary>
        /// The order argument is ignored in this stub. Items stay in the order they were added,
        /// whereas Android sorts them by order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title) { var i = new MenuItem(context, itemId, title) { GroupId = groupId }; Items.Add(i); return i; }
        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        public void RemoveItem(int id) => Items.RemoveAll(i => i.ItemId == id);
        public void Clear() => Items.Clear();
    }

    /// <summary>Fills a menu from a Resources/menu XML file.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        public MenuInflater(Context context) { this.context = context; }

        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var e in ResourceStore.Xml("menu", menuRes).Descendants().Where(x => x.Name.LocalName == "item"))
            {
                var a = new AttributeSet(e);
                // Only id, title, visible, enabled and actionLayout are read from the item.
                // Groups, checked state, icons, orderInCategory and showAsAction are ignored,
                // although Android's MenuInflater applies them. Every item gets group 0.
                var item = menu.Add(0, a.Id("id"), 0, a.Text("title"));
                if (a["visible"] == "false") item.SetVisible(false);
                if (a["enabled"] == "false") item.SetEnabled(false);
                if (a["actionLayout"] != null) item.SetActionView(ResourceStore.Resolve(a["actionLayout"]));
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    /// <summary>There is no soft keyboard; the calls do nothing.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
        public bool ShowSoftInput(View view, ShowFlags flags) => true;
        public bool ShowSoftInput(View view, int flags) => true;
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;

        public long Duration { get; set; }
        public int RepeatCount { get; set; }
    }

    public static class AnimationUtils
    {
        /// <summary>
        /// The id is ignored in this stub, and the result is a blank Animation with zero duration,
        /// unlike Android, which loads the animation resource.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id) => new Animation();
    }
}
