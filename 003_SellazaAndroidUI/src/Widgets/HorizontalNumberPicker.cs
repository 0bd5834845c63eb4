/*
 * Lets the user pick an integer between Min and Max with decrement and increment buttons around an
 * editable text field inflated from a layout resource. Every change goes through the Value setter.
 * The setter ignores equal or out-of-range values, keeps the previous value, rewrites the text
 * through update and raises ValueChanged. Typing feeds the same setter after each edit and again
 * when the field loses focus, so the buttons and the field stay in step.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Text;
using Android.Runtime;

namespace Sellaza.AndroidUI.Widgets
{
    public class HorizontalNumberPicker : LinearLayout
    {

        #region EVENTS
        /// <summary>
        /// Carries the picker and its value before and after a change.
        /// </summary>
        public class ValueChangeEventArgs : EventArgs
        {

            public ValueChangeEventArgs(HorizontalNumberPicker picker, int oldVal, int newVal)
            {
                this.Picker = picker;
                this.OldVal = oldVal;
                this.NewVal = newVal;
            }

            public int NewVal { get; private set; }

            public int OldVal { get; private set; }

            public HorizontalNumberPicker Picker { get; private set; }
        }
        #endregion

        #region MEMBERS

        Button decrementBtn;
        Button incrementBtn;
        EditText valueTxt;

        private const int defaultMin = 0;
        private const int defaultMax = 99;

        int previousValue;
        int m_value = 0;
        int min;
        int max;
        #endregion

        #region EVENT HANDLERS
        public event EventHandler<ValueChangeEventArgs> ValueChanged;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Changing Min or Max does not re-check the current value; the new bounds apply from the
        /// next assignment.
        /// </summary>
        public int Min
        {
            get { return min; }
            set { min = value; }
        }

        public int Max
        {
            get { return max; }
            set { max = value; }
        }

        public int Value
        {
            get { return m_value; }
            set
            {

                // This equality check also ends the echo when update writes the text back and
                // AfterTextChanged assigns the same number again.
                if (value == m_value)
                    return;

                // Out-of-range values are dropped silently, so a button press at a limit does
                // nothing, e.g. incrementing 99 when Max is 99.
                if (value < Min)
                    return;

                if (Max < value)
                    return;

                previousValue = m_value;
                m_value = value;
                update();
                if (ValueChanged != null)
                    ValueChanged(this, new ValueChangeEventArgs(this, previousValue, m_value));
            }
        }
        #endregion

        #region ANDROID-SPECIFIC CTORS
        public HorizontalNumberPicker(Context context) : base(context)
        {
            Initialize(null);
        }

        public HorizontalNumberPicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(attrs);
        }

        public HorizontalNumberPicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize(null);
        }
        #endregion

        #region IMPLEMENTATION

        void Initialize(IAttributeSet attrs)
        {
            //Inflate layout
            this.Orientation = Android.Widget.Orientation.Horizontal;

            var inflater = (LayoutInflater)Context.GetSystemService( Context.LayoutInflaterService );
            inflater.Inflate(Resource.Layout.horizontalnumberpicker, this, true);

            // Get references to controls.
            decrementBtn = FindViewById<Button>(Resource.Id.decrementBtn);
            incrementBtn = FindViewById<Button>(Resource.Id.incrementBtn);
            valueTxt = FindViewById<EditText>(Resource.Id.valueTxt);

            // Wire-up the events
            valueTxt.FocusChange += valueTxt_FocusChange;
            valueTxt.AfterTextChanged += valueTxt_AfterTextChanged;
            // Both buttons go through the Value setter, so they obey the same range check and
            // raise ValueChanged.
            decrementBtn.Click += (a, b) => Value--;
            incrementBtn.Click += (a, b) => Value++;

            // Bounds and start value come from the custom XML attributes, falling back to 0..99
            // when those are absent.
            TypedArray styledAttrs = Context.ObtainStyledAttributes(attrs, Resource.Styleable.horizontalnumberpicker);
            min = styledAttrs.GetInt(Resource.Styleable.horizontalnumberpicker_min, defaultMin);
            max = styledAttrs.GetInt(Resource.Styleable.horizontalnumberpicker_max, defaultMax);
            // With no current attribute the start value is the middle of the range, e.g. 49 for
            // 0..99 and 15 for 10..20.
            m_value = styledAttrs.GetInt(Resource.Styleable.horizontalnumberpicker_current, (Min + (Max - Min) / 2));
            // Limits typing to as many characters as Max has digits, e.g. 2 for 99 or 3 for 100.
            valueTxt.SetFilters(new IInputFilter[] { new InputFilterLengthFilter( (max.ToString().Length) ) });

            // previousValue starts equal to the start value so update has a value to fall back to.
            previousValue = m_value; // For implementing atBeginning.

            update();
        }

        void valueTxt_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            // Don't crash on empty string.
            if (string.IsNullOrEmpty(e.Editable.ToString()))
                return;

            // Each edit that leaves text behind is pushed through the Value setter at once.
            Value = int.Parse(valueTxt.Text);
        }

        void valueTxt_FocusChange(object sender, FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
            {
                int val;
                // On losing focus the text is read again; text that does not parse leaves Value
                // unchanged.
                if (int.TryParse(valueTxt.Text, out val))
                    Value = val;
            }
        }

        void update()
        {
            // Falls back to previousValue when m_value is outside the range.
            if (Min <= m_value && m_value <= Max)
            {
                // ok, it's allowed.
            }
            else
            {
                m_value = previousValue;
            }

            valueTxt.Text = m_value.ToString();
            // Keeps the cursor after the last digit once the text is replaced.
            valueTxt.SetSelection(valueTxt.Text.Length);
        }
        #endregion
    }
}
