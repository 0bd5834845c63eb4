// Stand-in for Android.Content (Context, Intent, SharedPreferences, services), Android.Content.Res
// and Android.Content.PM: what the app calls, working against the stand-in's Device and resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.Content
{
    [Flags]
    public enum Bind { AutoCreate = 1, AboveClient = 8 }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x04000000, SingleTop = 0x20000000, ClearTask = 0x00008000, NoHistory = 0x40000000 }

    public class ActivityNotFoundException : Java.Lang.Throwable
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string WifiService = "wifi";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        public Context() { }
        public Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public virtual Resources Resources => Resources.Instance;
        public virtual Context ApplicationContext => Device.Application;
        public virtual string PackageName => Device.PackageName;
        public virtual PackageManager PackageManager => new PackageManager();
        public virtual Resources.Theme Theme => new Resources.Theme();
        public Looper MainLooper => Looper.MainLooper;

        public virtual object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return new LayoutInflater(this);
                case WifiService: return Device.Wifi;
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case NotificationService: return Device.Notifications;
            }
            return null;
        }

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public virtual void StartActivity(Intent intent) => Device.StartActivity(intent, this as Activity, -1);
        public virtual void StartActivities(Intent[] intents) => Device.StartActivities(intents, this as Activity);
        public virtual ComponentName StartService(Intent service) => Device.StartService(service);
        public virtual ComponentName StartForegroundService(Intent service) => Device.StartService(service);
        public virtual bool StopService(Intent name) => Device.StopService(name.Target);
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => Device.BindService(service, conn);
        public virtual void UnbindService(IServiceConnection conn) => Device.UnbindService(conn);

        public TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs) => new TypedArray(set as AttributeSet, ResourceStore.StyleableNames(attrs));
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
        public Context BaseContext { get; }
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    /// <summary>What an activity or service is started with: its class, flags and extras.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        internal Bundle ExtrasBundle = new Bundle();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// packageContext is unused in this stub. Android takes the package for the intent's
        /// component from it.
        /// </summary>
        public Intent(Context packageContext, Type type) { Target = type; }
        public Intent(Intent other) { Target = other.Target; Action = other.Action; Data = other.Data; Flags = other.Flags; ExtrasBundle = new Bundle(other.ExtrasBundle); }

        public Type Target { get; set; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }

        public Intent PutExtra(string name, string value) { ExtrasBundle.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { ExtrasBundle.PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { ExtrasBundle.PutLong(name, value); return this; }
        public Intent PutExtra(string name, bool value) { ExtrasBundle.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, byte[] value) { ExtrasBundle.PutByteArray(name, value); return this; }
        public Intent PutStringArrayListExtra(string name, IList<string> value) { ExtrasBundle.PutStringArrayList(name, value); return this; }

        public string GetStringExtra(string name) => ExtrasBundle.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => ExtrasBundle.GetInt(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => ExtrasBundle.GetBoolean(name, defaultValue);
        public byte[] GetByteArrayExtra(string name) => ExtrasBundle.GetByteArray(name);
        public IList<string> GetStringArrayListExtra(string name) => ExtrasBundle.GetStringArrayList(name);
        public IParcelable[] GetParcelableArrayExtra(string name) => ExtrasBundle.Map.TryGetValue(name, out var v) ? v as IParcelable[] : null;

        public override string ToString() => Target != null ? Target.Name : $"{Action} {Data}";
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        bool GetBoolean(string key, bool defValue);
        IDictionary<string, object> All { get; }
        ISharedPreferencesEditor Edit();
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    /// <summary>Preferences kept in an XML file under the data folder, so they outlive the process.</summary>
    public class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly Dictionary<string, object> map = new Dictionary<string, object>();
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();
        readonly string path;

        public static SharedPreferences Open(string name)
        {
            lock (open)
            {
                var path = Path.Combine(Device.DataDir, "shared_prefs", name + ".xml");
                if (!open.TryGetValue(path, out var p)) open[path] = p = new SharedPreferences(path);
                return p;
            }
        }

        SharedPreferences(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            foreach (var e in XDocument.Load(path).Root.Elements())
            {
                var key = (string)e.Attribute("name");
                var v = (string)e.Attribute("value");
                switch (e.Name.LocalName)
                {
                    case "string": map[key] = e.Value; break;
                    case "int": map[key] = int.Parse(v, CultureInfo.InvariantCulture); break;
                    case "long": map[key] = long.Parse(v, CultureInfo.InvariantCulture); break;
                    case "float": map[key] = float.Parse(v, CultureInfo.InvariantCulture); break;
                    case "boolean": map[key] = bool.Parse(v); break;
                }
            }
        }

        T Get<T>(string key, T def) { lock (map) return map.TryGetValue(key, out var v) ? (T)v : def; }

        public bool Contains(string key) { lock (map) return map.ContainsKey(key); }
        public string GetString(string key, string defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public float GetFloat(string key, float defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public IDictionary<string, object> All { get { lock (map) return new Dictionary<string, object>(map); } }
        public ISharedPreferencesEditor Edit() => new Editor(this);
        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { lock (listeners) listeners.Add(listener); }
        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { lock (listeners) listeners.Remove(listener); }

        void Write(Dictionary<string, object> changes, bool clear)
        {
            var changed = new List<string>();
            lock (map)
            {
                if (clear) map.Clear();
                foreach (var kv in changes)
                {
                    // Listeners hear of a key only when its value changes.
                    if (kv.Value == null ? !map.ContainsKey(kv.Key) : map.TryGetValue(kv.Key, out var old) && Equals(old, kv.Value)) continue;
                    changed.Add(kv.Key);
                    if (kv.Value == null) map.Remove(kv.Key); else map[kv.Key] = kv.Value;
                }
                var root = new XElement("map", map.Select(kv => kv.Value is string s
                    ? new XElement("string", new XAttribute("name", kv.Key), s)
                    : new XElement(kv.Value is bool ? "boolean" : kv.Value.GetType().Name == "Int32" ? "int" : kv.Value is long ? "long" : "float",
                        new XAttribute("name", kv.Key), new XAttribute("value", Convert.ToString(kv.Value, CultureInfo.InvariantCulture).ToLowerInvariant()))));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Written beside and then moved over the old file, so a process that ends mid-write leaves the old one whole.
                root.Save(path + ".new");
                File.Move(path + ".new", path, true);
            }
            ISharedPreferencesOnSharedPreferenceChangeListener[] ls;
            lock (listeners) ls = listeners.ToArray();
            foreach (var key in changed) foreach (var l in ls) UiLoop.Run(() => l.OnSharedPreferenceChanged(this, key));
        }

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            bool clear;
            public Editor(SharedPreferences prefs) { this.prefs = prefs; }
            ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { clear = true; return this; }
            /// <summary>
            /// Always returns true here, and a failed write throws out of Write instead. Android's
            /// Commit returns false when it cannot write the file.
            /// </summary>
            public bool Commit() { prefs.Write(changes, clear); return true; }
            /// <summary>
            /// Writes the file synchronously on the calling thread. Android's Apply updates memory
            /// at once and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    [Flags]
    public enum ScreenLayout { SizeMask = 0x0f, SizeSmall = 1, SizeNormal = 2, SizeLarge = 3 }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
        public Orientation Orientation { get; set; } = Orientation.Portrait;
        public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal;
    }

    public class AssetManager : Java.Lang.Object { }

    /// <summary>The app's resources: values read from Resources/values, by the ids of its Resource class.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public class Theme : Java.Lang.Object
        {
            /// <summary>
            /// Always false in this stub, and outValue is left unchanged. Android resolves the
            /// attribute from the theme and fills outValue when the theme defines it.
            /// </summary>
            public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs) => false;
        }

        public Configuration Configuration { get; } = new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public AssetManager Assets { get; } = new AssetManager();

        public string GetString(int id) => ResourceStore.String(id);
        public string GetString(int id, params Java.Lang.Object[] formatArgs) => ResourceStore.JavaFormat(ResourceStore.String(id), formatArgs);
        public bool GetBoolean(int id) => ResourceStore.Bool(id);
        public int GetInteger(int id) => ResourceStore.Integer(id);
        public int GetColor(int id) => ResourceStore.Color(id);
        public int GetColor(int id, Theme theme) => ResourceStore.Color(id);
        public float GetDimension(int id) => ResourceStore.Dimension(id) * DisplayMetrics.Density;
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.ResourceDrawable(id);
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);
    }

    /// <summary>Styled attributes read from a layout element, in the order of a styleable array.</summary>
    public class TypedArray : Java.Lang.Object
    {
        readonly AttributeSet set;
        readonly string[] names;

        public TypedArray(AttributeSet set, string[] names) { this.set = set; this.names = names; }

        string Raw(int index) => set == null || index < 0 || index >= names.Length || names[index] == null ? null : set[names[index]];

        public int GetInt(int index, int defValue) => int.TryParse(Raw(index), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defValue;
        public int GetInteger(int index, int defValue) => Raw(index) is string s && s.StartsWith("@integer/") ? ResourceStore.Integer(ResourceStore.Resolve(s)) : GetInt(index, defValue);
        public string GetString(int index) => ResourceStore.Text(Raw(index));
        public bool GetBoolean(int index, bool defValue) => bool.TryParse(Raw(index), out var v) ? v : defValue;
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, KeyboardHidden = 0x20, ScreenSize = 0x400 }

    public enum Permission { Granted = 0, Denied = -1 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, (int)flags);

        /// <summary>
        /// packageName and flags are not looked at in this stub, so any name gives this app's
        /// version. Android throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The version the app's manifest gives (Properties/ beside the resources folder), else the assembly's.
            var manifest = ResourceStore.Folder == null ? null : Path.Combine(ResourceStore.Folder, "..", "Properties", "AndroidManifest.xml");
            XNamespace a = "http://schemas.android.com/apk/res/android";
            var m = File.Exists(manifest) ? XDocument.Load(manifest).Root : null;
            if (m?.Attribute(a + "versionName") != null)
                return new PackageInfo { VersionName = (string)m.Attribute(a + "versionName"), VersionCode = (int?)m.Attribute(a + "versionCode") ?? 0 };
            var v = Device.AppAssembly?.GetName().Version ?? new Version(1, 0);
            return new PackageInfo { VersionName = $"{v.Major}.{v.Minor}", VersionCode = v.Major };
        }
    }
}
