// Stand-in for the support preference library (Android.Support.V7.Preferences): preferences read
// from Resources/xml, kept in the default SharedPreferences file, shown as rows of a list that
// can be tapped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.Preferences
{
    using View = Android.Views.View;
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferences.Open(Device.PackageName + "_preferences");

        /// <summary>Gives each preference of the XML without a saved value its default, as the preferences themselves persist it.</summary>
        public static void SetDefaultValues(Context context, int resId, bool readAgain)
        {
            var prefs = GetDefaultSharedPreferences(context);
            if (!readAgain && prefs.GetBoolean("_has_set_default_values", false)) return;
            Preference.Inflate(context, resId);
            prefs.Edit().PutBoolean("_has_set_default_values", true).Commit();
        }
    }

    public class Preference : Java.Lang.Object
    {
        string summary;

        public Preference(Context context) { Context = context; }
        public Preference(Context context, Android.Util.IAttributeSet attrs) : this(context)
        {
            if (!(attrs is AttributeSet a)) return;
            Attributes = a;
            Key = a["key"];
            Title = a.Text("title");
            summary = a.Text("summary");
            if (a["enabled"] == "false") Enabled = false;
        }
        public Preference(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        public Preference(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal AttributeSet Attributes;
        public Context Context { get; }
        public string Key { get; set; }
        public string Title { get; set; }
        /// <summary>Setting it shows it in the preference's row, as notifyChanged does.</summary>
        public virtual string Summary { get => summary; set { summary = value; Changed?.Invoke(); } }
        internal Action Changed;
        public bool Enabled { get; set; } = true;
        public bool Persistent { get; set; } = true;
        public bool Visible { get; set; } = true;
        public ISharedPreferences SharedPreferences => PreferenceManager.GetDefaultSharedPreferences(Context);

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;
        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        protected virtual void OnClick() { }
        protected virtual Java.Lang.Object OnGetDefaultValue(TypedArray a, int index) => null;
        protected virtual void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue) { }

        bool CanPersist => Persistent && Key != null;
        protected bool PersistInt(int value) { if (CanPersist) SharedPreferences.Edit().PutInt(Key, value).Commit(); return CanPersist; }
        protected int GetPersistedInt(int defaultReturnValue) => CanPersist ? SharedPreferences.GetInt(Key, defaultReturnValue) : defaultReturnValue;
        protected bool PersistBoolean(bool value) { if (CanPersist) SharedPreferences.Edit().PutBoolean(Key, value).Commit(); return CanPersist; }
        protected bool GetPersistedBoolean(bool defaultReturnValue) => CanPersist ? SharedPreferences.GetBoolean(Key, defaultReturnValue) : defaultReturnValue;

        internal bool CallChangeListener(Java.Lang.Object newValue)
        {
            if (PreferenceChange == null) return true;
            var args = new PreferenceChangeEventArgs(true, this, newValue);
            PreferenceChange(this, args);
            return args.Handled;
        }

        /// <summary>A tap on the preference's row.</summary>
        public virtual void PerformClick()
        {
            if (!Enabled) return;
            OnClick();
            PreferenceClick?.Invoke(this, new PreferenceClickEventArgs(true, this));
        }

        /// <summary>Gives the preference its first value: the saved one, else the XML default.</summary>
        internal void Initialize()
        {
            if (CanPersist && SharedPreferences.Contains(Key)) OnSetInitialValue(true, null);
            else if (Attributes?["defaultValue"] != null) OnSetInitialValue(false, OnGetDefaultValue(new TypedArray(Attributes, new[] { "defaultValue" }), 0));
        }

        /// <summary>Builds the preferences of an XML resource.</summary>
        internal static PreferenceGroup Inflate(Context context, int resId)
        {
            var root = (PreferenceGroup)Create(context, ResourceStore.Xml("xml", resId));
            return root;
        }

        static Preference Create(Context context, XElement e)
        {
            var name = e.Name.LocalName;
            var type = typeof(Preference).Assembly.GetType("Android.Support.V7.Preferences." + name)
                ?? (name == "SwitchPreference" ? typeof(SwitchPreferenceCompat) : Inflater.FindType(name, typeof(Preference)))
                ?? throw new InvalidOperationException("No preference class for <" + name + ">");
            var p = (Preference)Activator.CreateInstance(type, context, new AttributeSet(e));
            if (p is PreferenceGroup g) foreach (var child in e.Elements()) g.AddPreference(Create(context, child));
            p.Initialize();
            return p;
        }

        public class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference) { Handled = handled; Preference = preference; }
            public bool Handled { get; set; }
            public Preference Preference { get; }
        }

        public class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue) { Handled = handled; Preference = preference; NewValue = newValue; }
            public bool Handled { get; set; }
            public Preference Preference { get; }
            public Java.Lang.Object NewValue { get; }
        }
    }

    public class PreferenceGroup : Preference
    {
        internal readonly List<Preference> Items = new List<Preference>();
        public PreferenceGroup(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public bool AddPreference(Preference preference) { Items.Add(preference); return true; }
        public bool RemovePreference(Preference preference) => Items.Remove(preference) || Items.OfType<PreferenceGroup>().Any(g => g.RemovePreference(preference));
        public Preference FindPreference(string key) => Items.FirstOrDefault(p => p.Key == key) ?? Items.OfType<PreferenceGroup>().Select(g => g.FindPreference(key)).FirstOrDefault(p => p != null);
        internal IEnumerable<Preference> All() => Items.SelectMany(p => p is PreferenceGroup g ? new[] { p }.Concat(g.All()) : new[] { p });
    }

    public class PreferenceScreen : PreferenceGroup
    {
        public PreferenceScreen(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TwoStatePreference : Preference
    {
        bool isChecked;
        public TwoStatePreference(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public bool Checked
        {
            get => isChecked;
            set { isChecked = value; PersistBoolean(value); }
        }

        protected override Java.Lang.Object OnGetDefaultValue(TypedArray a, int index) => a.GetBoolean(index, false);
        protected override void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
            => Checked = restorePersistedValue ? GetPersistedBoolean(isChecked) : defaultValue is Java.Lang.JavaValue<bool> b && b.Value;

        protected override void OnClick()
        {
            if (CallChangeListener(!Checked)) Checked = !Checked;
        }
    }

    public class CheckBoxPreference : TwoStatePreference
    {
        public CheckBoxPreference(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class SwitchPreferenceCompat : TwoStatePreference
    {
        public SwitchPreferenceCompat(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>A fragment that shows a preference screen as a list of rows.</summary>
    public abstract class PreferenceFragmentCompat : Android.Support.V4.App.Fragment
    {
        public PreferenceFragmentCompat() { }
        public PreferenceFragmentCompat(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public PreferenceScreen PreferenceScreen { get; private set; }
        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public void AddPreferencesFromResource(int preferencesResId)
        {
            var group = Preference.Inflate(Activity, preferencesResId);
            if (PreferenceScreen == null) PreferenceScreen = group as PreferenceScreen ?? new PreferenceScreen(Activity, null);
            if (group != PreferenceScreen) foreach (var p in group.Items) PreferenceScreen.AddPreference(p);
        }

        public void SetPreferencesFromResource(int preferencesResId, string key) { PreferenceScreen = null; AddPreferencesFromResource(preferencesResId); }
        public Preference FindPreference(string key) => PreferenceScreen?.FindPreference(key);

        public override void OnCreate(Bundle savedInstanceState) => OnCreatePreferences(savedInstanceState, null);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var list = new PreferenceList(Activity, this);
            list.Refresh();
            return list;
        }

        /// <summary>The rows: one per visible preference, rebuilt each time the screen is shown or tapped, or a summary changes.</summary>
        internal class PreferenceList : LinearLayout
        {
            readonly PreferenceFragmentCompat owner;
            bool refreshPosted;
            public PreferenceList(Context context, PreferenceFragmentCompat owner) : base(context) { this.owner = owner; Orientation = Android.Widget.Orientation.Vertical; }

            /// <summary>Rebuilds the rows once, after what is running now.</summary>
            void RefreshSoon()
            {
                if (refreshPosted) return;
                refreshPosted = true;
                UiLoop.Post(() => { refreshPosted = false; Refresh(); }, 0);
            }

            internal void Refresh()
            {
                RemoveAllViews();
                if (owner.PreferenceScreen == null) return;
                foreach (var p in owner.PreferenceScreen.All().Where(p => p.Visible))
                {
                    View row;
                    if (p is TwoStatePreference t) row = new CheckBox(Context) { Text = p.Title, Checked = t.Checked };
                    else
                    {
                        // The title, and under it the summary, as a preference's row shows them.
                        var texts = new LinearLayout(Context) { Orientation = Android.Widget.Orientation.Vertical };
                        texts.AddView(new TextView(Context) { Text = p.Title });
                        if (!(p is PreferenceGroup) && !string.IsNullOrEmpty(p.Summary)) texts.AddView(new TextView(Context) { Text = p.Summary });
                        row = texts;
                    }
                    row.Enabled = p.Enabled;
                    row.Tag = p.Key;
                    p.Changed = RefreshSoon;
                    if (!(p is PreferenceGroup)) row.Click += (s, e) => { p.PerformClick(); RefreshSoon(); };
                    AddView(row);
                }
            }
        }
    }
}
