// Stand-in for Android.Widget: text, buttons, checks, progress, layouts, list and spinner views that
// ask their adapters for item views, tabs, popups and toasts. State is kept and events are raised;
// nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }
    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        /// <summary>
        /// Unlike Android, where the duration sets how long the toast stays up, this stub ignores
        /// both context and duration; Show only passes the text to Device.Toast.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));
        public void Show() => Device.Toast(text);
    }

    public class TextView : View
    {
        string text = "";
        IInputFilter[] filters = new IInputFilter[0];

        public TextView(Context context) : base(context) { }
        public TextView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs) { }
        public TextView(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        internal override void Apply(Android.Util.IAttributeSet set)
        {
            base.Apply(set);
            if (!(set is AttributeSet a)) return;
            if (a["text"] != null) text = a.Text("text");
            if (a["hint"] != null) Hint = a.Text("hint");
            if (a["maxLength"] != null) filters = new IInputFilter[] { new InputFilterLengthFilter(int.Parse(a["maxLength"])) };
        }

        public virtual string Text
        {
            get => text;
            set
            {
                var old = text;
                var s = value ?? "";
                foreach (var f in filters) if (f is InputFilterLengthFilter l && s.Length > l.Max) s = s.Substring(0, l.Max);
                BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, s.Length));
                text = s;
                // New text clears the field's error, as typing does.
                if (s != old) { Error = null; RequestLayout(); }
                TextChanged?.Invoke(this, new TextChangedEventArgs(s, 0, old.Length, s.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(this)));
            }
        }

        public Java.Lang.ICharSequence TextFormatted { get => new Html.Spanned(text); set => Text = value?.ToString(); }
        public string Hint { get; set; }
        public string Error { get; set; }
        public GravityFlags Gravity { get; set; }
        public float TextSize { get; set; } = 14f;
        /// <summary>The size in the given unit; TextSize keeps it in sp (1 sp is 1 dp here).</summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = unit == Android.Util.ComplexUnitType.Px ? size / Resources.DisplayMetrics.Density : size;
        public Typeface Typeface { get; private set; }
        public int CompoundDrawablePadding { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public int CurrentTextColor { get; private set; }
        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void SetText(int resid) => Text = Context.GetString(resid);
        public void SetText(string s) => Text = s;
        public void SetHint(int resid) => Hint = Context.GetString(resid);
        public void SetError(string error, Drawable icon) => Error = error;
        public void SetError(string error) => Error = error;
        public void SetFilters(IInputFilter[] filters) => this.filters = filters ?? new IInputFilter[0];
        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();
        public void SetTextColor(int color) => CurrentTextColor = color;
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf == null ? null : new Typeface(tf.Name, style);
        public void SetTypeface(Typeface tf) => Typeface = tf;
        /// <summary>
        /// This and the compound-drawable setters below have empty bodies, so they change neither
        /// state nor the plain-text metrics. Android uses them to change layout.
        /// </summary>
        public void SetMaxEms(int maxems) { }
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }
        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) { }
        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) { }
        /// <summary>
        /// An index past the end is clamped to the text length here, where Android's EditText
        /// throws IndexOutOfBoundsException. The two-argument form below stores any start and stop
        /// with no check at all.
        /// </summary>
        public void SetSelection(int index) { SelectionStart = SelectionEnd = Math.Min(index, text.Length); }
        public void SetSelection(int start, int stop) { SelectionStart = start; SelectionEnd = stop; }
        public override string ToString() => text;

        // Plain text metrics: 8 px a character, 20 px a line.
        internal override int ContentWidth => text.Split('\n').Max(l => l.Length) * 8;
        internal override int ContentHeight => (text.Count(c => c == '\n') + 1) * 20;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public EditText(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public Button(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        internal override void Apply(Android.Util.IAttributeSet set)
        {
            base.Apply(set);
            if (set is AttributeSet a && a["checked"] == "true") isChecked = true;
        }

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                (Parent as RadioGroup)?.ChildChecked(this);
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public virtual void Toggle() => Checked = !Checked;
        internal override void OnClickPerformed() => Toggle();

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public override void Toggle() { if (!Checked) Checked = true; }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context) { }
        public CheckedTextView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public bool Checked { get; set; }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs) { }
        public ImageView(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        internal override void Apply(Android.Util.IAttributeSet set)
        {
            base.Apply(set);
            if (set is AttributeSet a && a["src"] != null) ImageResource = ResourceStore.Resolve(a["src"]);
        }

        /// <summary>The resource the view shows, by name on the screen.</summary>
        public int ImageResource { get; private set; }
        public Drawable Drawable { get; private set; }
        public void SetImageResource(int resId) { ImageResource = resId; Drawable = new ResourceDrawable(resId); }
        public void SetImageDrawable(Drawable drawable) { Drawable = drawable; ImageResource = (drawable as ResourceDrawable)?.Id ?? 0; }
        public void SetScaleType(ScaleType scaleType) { }

        public sealed class ScaleType : Java.Lang.Object
        {
            ScaleType() { }
            public static ScaleType CenterInside { get; } = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public ImageButton(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class ProgressBar : View
    {
        int progress;
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

        internal override void Apply(Android.Util.IAttributeSet set)
        {
            base.Apply(set);
            if (set is AttributeSet a && a["max"] != null) Max = int.Parse(a["max"]);
        }

        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; }
        public Drawable ProgressDrawable { get; set; }
        public virtual int Progress { get => progress; set { progress = Math.Max(0, Math.Min(Max, value)); OnProgressSet(); } }
        internal virtual void OnProgressSet() { }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        internal bool FromUser;
        /// <summary>
        /// This fires on every Progress set, even when the clamped value equals the old one.
        /// Android raises ProgressChanged only when the progress actually changes. FromUser is true
        /// only inside Slide.
        /// </summary>
        internal override void OnProgressSet() => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, FromUser));
        public void SetThumb(Drawable thumb) { }

        /// <summary>Moves the thumb as a finger does.</summary>
        public void Slide(int progress) { FromUser = true; try { Progress = progress; } finally { FromUser = false; } }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs) { }
        public FrameLayout(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
        internal override ViewGroup.LayoutParams DefaultParams => new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source) { }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs) { }
        public LinearLayout(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        internal override void Apply(Android.Util.IAttributeSet set)
        {
            base.Apply(set);
            if (set is AttributeSet a && a["orientation"] == "vertical") Orientation = Orientation.Vertical;
        }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;
        internal override ViewGroup.LayoutParams DefaultParams => new LayoutParams(Orientation == Orientation.Vertical ? LayoutParams.MatchParent : LayoutParams.WrapContent, LayoutParams.WrapContent);
        internal override (int, int) MeasureChildren(int widthSpec, int heightSpec) => MeasureStack(widthSpec, heightSpec, Orientation == Orientation.Vertical);
        internal override void LayoutChildren() => LayoutStack(Orientation == Orientation.Vertical);
        public void SetGravity(GravityFlags gravity) { }
        public void SetVerticalGravity(GravityFlags gravity) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public enum LayoutRules { LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15 }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs) { }
        public RelativeLayout(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            readonly HashSet<LayoutRules> rules = new HashSet<LayoutRules>();
            public void AddRule(LayoutRules verb) => rules.Add(verb);
            /// <summary>
            /// The anchor id is dropped, so only the verb is stored for Has. Rules such as Below or
            /// LeftOf keep no reference to their anchor view, unlike Android.
            /// </summary>
            public void AddRule(LayoutRules verb, int anchor) => rules.Add(verb);
            internal bool Has(LayoutRules verb) => rules.Contains(verb);
        }
    }

    /// <summary>Rows one below the other, each as wide as the table.</summary>
    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public TableLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
        public TableLayout(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { Orientation = Orientation.Vertical; }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(MatchParent, height) { }
            public LayoutParams(int width, int height, float weight) : base(MatchParent, height, weight) { }
        }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }
        public TableRow(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height, weight) { }
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public int CheckedRadioButtonId { get; private set; } = -1;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>
        /// This works by toggling the found RadioButton. An id that is not a RadioButton child,
        /// including -1, therefore does nothing here, while Android's Check(-1) clears the
        /// selection.
        /// </summary>
        public void Check(int id) => (FindViewById(id) as RadioButton)?.Toggle();

        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            if (child is RadioButton r && r.Checked) ChildChecked(r);
        }

        internal void ChildChecked(CompoundButton button)
        {
            if (!button.Checked) return;
            foreach (var other in Children.OfType<RadioButton>()) if (other != button) other.Checked = false;
            CheckedRadioButtonId = button.Id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }
    }

    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(DataSetObserver observer);
        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter { }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<DataSetObserver> observers = new List<DataSetObserver>();

        public BaseAdapter() { }
        public BaseAdapter(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual bool HasStableIds => false;
        public virtual void RegisterDataSetObserver(DataSetObserver observer) { lock (observers) observers.Add(observer); }
        public virtual void UnregisterDataSetObserver(DataSetObserver observer) { lock (observers) observers.Remove(observer); }
        public virtual void NotifyDataSetChanged() { foreach (var o in Observers()) o.OnChanged(); }
        DataSetObserver[] Observers() { lock (observers) return observers.ToArray(); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public BaseAdapter() { }
        public BaseAdapter(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
        public abstract T this[int position] { get; }
        /// <summary>The item as Java sees it: a value type or a string comes wrapped in a Java object.</summary>
        public override Java.Lang.Object GetItem(int position)
        {
            object item = this[position];
            return item == null || item is Java.Lang.Object ? (Java.Lang.Object)item : item is string s ? new Java.Lang.JavaString(s)
                : (Java.Lang.Object)Activator.CreateInstance(typeof(Java.Lang.JavaValue<>).MakeGenericType(item.GetType()), item);
        }
    }

    public interface IExpandableListAdapter
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        public abstract int GroupCount { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract bool HasStableIds { get; }
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
        /// <summary>
        /// Unlike Android, this body is empty and there are no registered observers. An
        /// ExpandableListView refreshes only on SetAdapter, ExpandGroup or CollapseGroup, not when
        /// this is called.
        /// </summary>
        public virtual void NotifyDataSetChanged() { }
    }

    /// <summary>A view that shows an adapter's items: it asks the adapter for every item view when the data changes.</summary>
    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;

        readonly DataSetObserver watcher;
        protected IAdapter RawAdapter;

        public AdapterView(Context context) : base(context) { watcher = new Watcher(this); }
        public AdapterView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { watcher = new Watcher(this); }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public IOnItemClickListener OnItemClickListener { get; set; }
        public IOnItemSelectedListener OnItemSelectedListener { get; set; }
        public View EmptyView { get; set; }
        public int Count => RawAdapter?.Count ?? 0;
        public virtual int SelectedItemPosition { get; protected set; } = InvalidPosition;
        public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 && SelectedItemPosition < Count ? RawAdapter.GetItem(SelectedItemPosition) : null;
        public long GetItemIdAtPosition(int position) => RawAdapter?.GetItemId(position) ?? position;

        protected void SetRawAdapter(IAdapter adapter)
        {
            RawAdapter?.UnregisterDataSetObserver(watcher);
            RawAdapter = adapter;
            adapter?.RegisterDataSetObserver(watcher);
            Refresh();
        }

        /// <summary>Asks the adapter for each item view again, reusing the old ones as convert views.</summary>
        internal virtual void Refresh()
        {
            var old = Children.ToList();
            RemoveAllViews();
            int n = Count;
            for (int i = 0; i < n; i++)
            {
                var v = ItemView(i, i < old.Count ? old[i] : null);
                if (v != null) { if (v.Parent is ViewGroup p) p.RemoveView(v); AddView(v); }
            }
            if (EmptyView != null) EmptyView.Visibility = n == 0 ? ViewStates.Visible : ViewStates.Gone;
            if (SelectedItemPosition >= n) SelectedItemPosition = n - 1;
        }

        internal virtual View ItemView(int position, View convert) => RawAdapter.GetView(position, convert, this);

        /// <summary>A tap on an item.</summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            OnItemClickListener?.OnItemClick(this, view, position, id);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null || OnItemClickListener != null;
        }

        public bool PerformItemLongClick(View view, int position, long id)
        {
            var args = new ItemLongClickEventArgs(true, this, view, position, id);
            ItemLongClick?.Invoke(this, args);
            return ItemLongClick != null && args.Handled;
        }

        /// <summary>Selects an item and raises ItemSelected, as a pick by the user does.</summary>
        public virtual void SetSelection(int position)
        {
            if (position < 0 || position >= Count) return;
            bool changed = SelectedItemPosition != position;
            SelectedItemPosition = position;
            if (changed) UiLoop.Post(() => RaiseSelected(position), 0);
        }

        internal void RaiseSelected(int position)
        {
            if (position != SelectedItemPosition) return;
            var view = GetChildAt(position);
            long id = RawAdapter?.GetItemId(position) ?? position;
            OnItemSelectedListener?.OnItemSelected(this, view, position, id);
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, id));
        }

        class Watcher : DataSetObserver
        {
            readonly AdapterView owner;
            public Watcher(AdapterView owner) { this.owner = owner; }
            public override void OnChanged() => UiLoop.Run(owner.Refresh);
            public override void OnInvalidated() => UiLoop.Run(owner.Refresh);
        }

        public interface IOnItemClickListener
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        public interface IOnItemSelectedListener
        {
            void OnItemSelected(AdapterView parent, View view, int position, long id);
            void OnNothingSelected(AdapterView parent);
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }

    }

    public class AbsListView : AdapterView
    {
        readonly HashSet<int> checkedItems = new HashSet<int>();

        public AbsListView(Context context) : base(context) { }
        public AbsListView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        // Rows lie one below the other, as wide as the list.
        internal override ViewGroup.LayoutParams DefaultParams => new ViewGroup.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
        internal override (int, int) MeasureChildren(int widthSpec, int heightSpec) => MeasureStack(widthSpec, heightSpec, true);
        internal override void LayoutChildren() => LayoutStack(true);

        public ChoiceMode ChoiceMode { get; set; }
        public SparseBooleanArray CheckedItemPositions => ChoiceMode == ChoiceMode.None ? null : new SparseBooleanArray(checkedItems);
        public bool IsItemChecked(int position) => checkedItems.Contains(position);

        public void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.None) return;
            if (value && ChoiceMode == ChoiceMode.Single) checkedItems.Clear();
            if (value) checkedItems.Add(position); else checkedItems.Remove(position);
            for (int i = 0; i < ChildCount; i++) if (GetChildAt(i) is CheckedTextView c) c.Checked = checkedItems.Contains(i);
        }

        public override bool PerformItemClick(View view, int position, long id)
        {
            if (ChoiceMode == ChoiceMode.Multiple) SetItemChecked(position, !IsItemChecked(position));
            else if (ChoiceMode == ChoiceMode.Single) SetItemChecked(position, true);
            return base.PerformItemClick(view, position, id);
        }

        internal override void Refresh()
        {
            base.Refresh();
            checkedItems.RemoveWhere(p => p >= Count);
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public IListAdapter Adapter { get => (IListAdapter)RawAdapter; set => SetRawAdapter(value); }
        public Drawable Divider { get; set; }
        public int DividerHeight { get; set; }
        /// <summary>
        /// ListView overrides SetSelection to move the position without posting RaiseSelected, so
        /// ItemSelected and OnItemSelectedListener are not called from here.
        /// </summary>
        public override void SetSelection(int position) { if (position >= 0 && position < Count) SelectedItemPosition = position; }
    }

    /// <summary>A spinner: its item views are the adapter's views; picking one selects it.</summary>
    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public ISpinnerAdapter Adapter
        {
            get => (ISpinnerAdapter)RawAdapter;
            set
            {
                SelectedItemPosition = -1;
                SetRawAdapter(value);
                if (Count > 0) SetSelection(0);
            }
        }

        public void SetSelection(int position, bool animate) => SetSelection(position);

        /// <summary>A spinner that gets items while nothing is selected selects the first, as on a device.</summary>
        internal override void Refresh()
        {
            base.Refresh();
            if (SelectedItemPosition < 0 && Count > 0) SetSelection(0);
        }
    }

    public class ExpandableListView : ListView
    {
        IExpandableListAdapter adapter;
        readonly HashSet<int> expanded = new HashSet<int>();

        public ExpandableListView(Context context) : base(context) { }
        public ExpandableListView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<GroupClickEventArgs> GroupClick;
        public event EventHandler<ChildClickEventArgs> ChildClick;

        public void SetAdapter(IExpandableListAdapter adapter) { this.adapter = adapter; Refresh(); }
        public bool IsGroupExpanded(int groupPosition) => expanded.Contains(groupPosition);
        public bool ExpandGroup(int groupPosition) { var r = expanded.Add(groupPosition); Refresh(); return r; }
        public bool CollapseGroup(int groupPosition) { var r = expanded.Remove(groupPosition); Refresh(); return r; }

        /// <summary>The rows shown: each group, and the children of expanded groups.</summary>
        internal readonly List<(int Group, int Child)> Rows = new List<(int, int)>();

        internal override void Refresh()
        {
            RemoveAllViews();
            Rows.Clear();
            if (adapter == null) return;
            for (int g = 0; g < adapter.GroupCount; g++)
            {
                AddView(adapter.GetGroupView(g, expanded.Contains(g), null, this));
                Rows.Add((g, -1));
                if (!expanded.Contains(g)) continue;
                int n = adapter.GetChildrenCount(g);
                for (int c = 0; c < n; c++) { AddView(adapter.GetChildView(g, c, c == n - 1, null, this)); Rows.Add((g, c)); }
            }
        }

        /// <summary>A tap on a row: group rows raise GroupClick (or expand/collapse), child rows ChildClick.</summary>
        public override bool PerformItemClick(View view, int position, long id)
        {
            var (g, c) = Rows[position];
            if (c < 0)
            {
                var args = new GroupClickEventArgs(true, this, view, g, g);
                if (GroupClick != null) { GroupClick(this, args); if (args.Handled) return true; }
                if (expanded.Contains(g)) CollapseGroup(g); else ExpandGroup(g);
                return true;
            }
            var cargs = new ChildClickEventArgs(true, this, view, g, c, c);
            ChildClick?.Invoke(this, cargs);
            return true;
        }

        public class GroupClickEventArgs : EventArgs
        {
            public GroupClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, long id) { Handled = handled; Parent = parent; ClickedView = clickedView; GroupPosition = groupPosition; Id = id; }
            public bool Handled { get; set; }
            public ExpandableListView Parent { get; }
            public View ClickedView { get; }
            public int GroupPosition { get; }
            public long Id { get; }
        }

        public class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id) { Handled = handled; Parent = parent; ClickedView = clickedView; GroupPosition = groupPosition; ChildPosition = childPosition; Id = id; }
            public bool Handled { get; set; }
            public ExpandableListView Parent { get; }
            public View ClickedView { get; }
            public int GroupPosition { get; }
            public int ChildPosition { get; }
            public long Id { get; }
        }
    }

    public class SparseBooleanArray : Java.Lang.Object
    {
        readonly List<int> keys;
        public SparseBooleanArray(IEnumerable<int> trueKeys) { keys = trueKeys.OrderBy(k => k).ToList(); }
        public int Size() => keys.Count;
        public int KeyAt(int index) => keys[index];
        /// <summary>
        /// Only positions that are checked are ever stored, so every value here is true. Android's
        /// CheckedItemPositions can also hold positions mapped to false.
        /// </summary>
        public bool ValueAt(int index) => true;
        public bool Get(int key) => keys.Contains(key);
    }

    /// <summary>Tabs: each tab's content view is shown when the tab is current.</summary>
    public class TabHost : FrameLayout
    {
        readonly List<TabSpec> tabs = new List<TabSpec>();
        int current = -1;

        public TabHost(Context context) : base(context) { }
        public TabHost(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public TabWidget TabWidget => FindViewById<TabWidget>(Android.Resource.Id.Tabs) ?? Walk().OfType<TabWidget>().FirstOrDefault();
        public FrameLayout TabContentView => FindViewById<FrameLayout>(Android.Resource.Id.TabContent) ?? Walk().OfType<FrameLayout>().FirstOrDefault(f => f != this);
        public View CurrentTabView => current >= 0 ? TabWidget?.GetChildTabViewAt(current) : null;
        public View CurrentView => current >= 0 ? tabs[current].Content : null;
        public event EventHandler<TabChangedEventArgs> TabChanged;

        /// <summary>
        /// Setup does nothing here. TabWidget and TabContentView are instead looked up on each
        /// access, by the framework ids first and then by walking the children.
        /// </summary>
        public void Setup() { }
        public TabSpec NewTabSpec(string tag) => new TabSpec(this, tag);

        public void AddTab(TabSpec spec)
        {
            tabs.Add(spec);
            var indicator = spec.Indicator ?? new TextView(Context) { Text = spec.Label };
            TabWidget?.AddView(indicator);
            indicator.OwnClick = (s, e) => CurrentTab = tabs.IndexOf(spec);
            if (spec.Content == null && spec.ContentId != 0) spec.Content = FindViewById(spec.ContentId);
            if (current < 0) CurrentTab = 0; else if (spec.Content != null) spec.Content.Visibility = ViewStates.Gone;
        }

        public int CurrentTab
        {
            get => current;
            set
            {
                if (value < 0 || value >= tabs.Count || value == current) return;
                current = value;
                for (int i = 0; i < tabs.Count; i++) if (tabs[i].Content != null) tabs[i].Content.Visibility = i == value ? ViewStates.Visible : ViewStates.Gone;
                TabChanged?.Invoke(this, new TabChangedEventArgs(tabs[value].Tag));
            }
        }

        public class TabSpec : Java.Lang.Object
        {
            readonly TabHost host;
            internal TabSpec(TabHost host, string tag) { this.host = host; Tag = tag; }
            public string Tag { get; }
            internal string Label;
            internal View Indicator;
            internal View Content;
            internal int ContentId;
            public TabSpec SetIndicator(string label) { Label = label; return this; }
            public TabSpec SetIndicator(View view) { Indicator = view; return this; }
            public TabSpec SetContent(int viewId) { ContentId = viewId; return this; }
        }

        public class TabChangedEventArgs : EventArgs
        {
            public TabChangedEventArgs(string tabId) { TabId = tabId; }
            public string TabId { get; }
        }
    }

    public class TabWidget : LinearLayout
    {
        public TabWidget(Context context) : base(context) { }
        public TabWidget(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public int TabCount => ChildCount;
        public View GetChildTabViewAt(int index) => GetChildAt(index);
        public void SetDividerDrawable(Drawable drawable) { }
        public void SetDividerDrawable(int resId) { }
    }

    /// <summary>A popup: shown content is listed on the screen like a dialog's.</summary>
    public class PopupWindow : Java.Lang.Object
    {
        /// <summary>
        /// Width and height are ignored. ShowAsDropDown below likewise drops the anchor and
        /// offsets, and only marks the popup as showing and passes it to Device.ShowPopup.
        /// </summary>
        public PopupWindow(View contentView, int width, int height) { ContentView = contentView; }
        public View ContentView { get; set; }
        public bool IsShowing { get; private set; }
        public bool OutsideTouchable { get; set; }
        public void SetBackgroundDrawable(Drawable background) { }
        public void SetWindowLayoutMode(int widthSpec, int heightSpec) { }
        public void ShowAsDropDown(View anchor) { IsShowing = true; Device.ShowPopup(this); }
        public void ShowAsDropDown(View anchor, int xoff, int yoff) => ShowAsDropDown(anchor);
        public void Dismiss() { if (!IsShowing) return; IsShowing = false; Device.HidePopup(this); }
    }
}

namespace Android.Text
{
    public interface IEditable : Java.Lang.ICharSequence { int Length(); }

    public class Editable : Java.Lang.Object, IEditable
    {
        readonly Android.Widget.TextView view;
        public Editable(Android.Widget.TextView view) { this.view = view; }
        public int Length() => view.Text.Length;
        public override string ToString() => view.Text;
    }

    public interface IInputFilter { }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    public static class Html
    {
        public class Spanned : Java.Lang.Object, Java.Lang.ICharSequence
        {
            readonly string text;
            public Spanned(string text) { this.text = text ?? ""; }
            public override string ToString() => text;
        }

        /// <summary>The text of an HTML fragment, tags dropped and line breaks kept.</summary>
        public static Java.Lang.ICharSequence FromHtml(string source)
        {
            var s = System.Text.RegularExpressions.Regex.Replace(source ?? "", @"<br\s*/?>|</p>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            s = System.Text.RegularExpressions.Regex.Replace(s, "<[^>]+>", "");
            // Unlike Android, this stub keeps no spans: the result is plain text. Here br and
            // closing p tags become newlines, every other tag is removed, and entities are
            // decoded.
            return new Spanned(System.Net.WebUtility.HtmlDecode(s));
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }
    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod { }
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}
