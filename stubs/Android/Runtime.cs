// Stand-in for the Xamarin.Android runtime (Android.Runtime, Java.Lang, Java.Util), Android.OS and
// Android.Util: plain .NET types with the members the app calls. Java objects are plain objects;
// the (IntPtr, JniHandleOwnership) constructors exist and do nothing else.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.StandIn;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    /// <summary>Names the app's Resource class; the stand-in finds the app's resource ids by it.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class RegisterAttribute : Attribute
    {
        /// <summary>
        /// The name is ignored, so the attribute registers nothing, unlike Xamarin.Android, where
        /// it ties the type or member to its Java name.
        /// </summary>
        public RegisterAttribute(string name) { }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
        internal static bool Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    public class JavaList<T> : List<T> { }

    public class JavaDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }
}

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        /// <summary>
        /// Always IntPtr.Zero in this stub, whatever constructor was used, unlike Xamarin.Android,
        /// where it is the JNI reference of the Java peer.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
        public static implicit operator Object(string s) => new JavaString(s);
        public static implicit operator Object(int i) => new JavaValue<int>(i);
        public static implicit operator Object(bool b) => new JavaValue<bool>(b);
        public static implicit operator Object(long l) => new JavaValue<long>(l);
        public static explicit operator string(Object o) => o?.ToString();
        public static explicit operator int(Object o) => ((JavaValue<int>)o).Value;
    }

    /// <summary>A .NET value carried where Java wants an object.</summary>
    public class JavaValue<T> : Object
    {
        public JavaValue(T value) { Value = value; }
        public T Value { get; }
        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is JavaValue<T> v && Equals(v.Value, Value);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }

    public class JavaString : JavaValue<string>
    {
        public JavaString(string s) : base(s) { }
    }

    public interface ICharSequence
    {
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception cause) : base(message, cause) { }
        /// <summary>A managed exception as Java sees it.</summary>
        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.Message, e);
    }

    public class OutOfMemoryError : Throwable { }

    public class IllegalStateException : Throwable
    {
        public IllegalStateException(string message, Throwable cause) : base(message, cause) { }
    }

    public class ClassCastException : Throwable { }

    public static class Math
    {
        public static int Round(float a) => (int)System.Math.Floor(a + 0.5f);
        public static long Round(double a) => (long)System.Math.Floor(a + 0.5d);
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language) { Language = language; }
        public string Language { get; }
        public static Locale Default => new Locale(CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Base = 1, Honeycomb = 11, HoneycombMr1 = 12, IceCreamSandwich = 14, JellyBean = 16, Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in answers as a device on Android 9.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public interface IParcelable { }

    public interface IBinder { }

    public class Binder : Java.Lang.Object, IBinder
    {
        public Binder() { }
    }

    /// <summary>Key/value store handed between activities and fragments.</summary>
    public class Bundle : Java.Lang.Object, IParcelable
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.Map) Map[kv.Key] = kv.Value; }

        T Get<T>(string key, T def) => Map.TryGetValue(key, out var v) && v is T t ? t : def;

        public bool ContainsKey(string key) => Map.ContainsKey(key);
        public void PutInt(string key, int value) => Map[key] = value;
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public void PutLong(string key, long value) => Map[key] = value;
        public long GetLong(string key, long defaultValue = 0) => Get(key, defaultValue);
        public void PutBoolean(string key, bool value) => Map[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);
        public void PutString(string key, string value) => Map[key] = value;
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public void PutByteArray(string key, byte[] value) => Map[key] = value;
        public byte[] GetByteArray(string key) => Get<byte[]>(key, null);
        public void PutParcelable(string key, IParcelable value) => Map[key] = value;
        public Java.Lang.Object GetParcelable(string key) => Get<Java.Lang.Object>(key, null);
        public void PutStringArrayList(string key, IList<string> value) => Map[key] = value == null ? null : new List<string>(value);
        public IList<string> GetStringArrayList(string key) => Get<IList<string>>(key, null);
    }

    /// <summary>Posts work to the UI thread's message loop.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        /// <summary>
        /// The looper is ignored: every post goes to UiLoop, whatever looper is passed.
        /// </summary>
        public Handler(Looper looper) { }
        public bool Post(Action action) { UiLoop.Post(action, 0); return true; }
        public bool PostDelayed(Action action, long delayMillis) { UiLoop.Post(action, delayMillis); return true; }
    }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    public static class Log
    {
        /// <summary>
        /// Lines go to the console with a level letter instead of to logcat. The result is always
        /// 0, whereas Android returns the number of bytes written.
        /// </summary>
        static int Write(string level, string tag, string msg) { Console.WriteLine($"{level}/{tag}: {msg}"); return 0; }
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Info(string tag, string format, params object[] args) => Write("I", tag, string.Format(format, args));
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Debug(string tag, string format, params object[] args) => Write("D", tag, string.Format(format, args));
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        public static int Error(string tag, string format, params object[] args) => Write("E", tag, string.Format(format, args));
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1f;
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public enum DataType { Null = 0, String = 3, Float = 4, Dimension = 5, IntDec = 16 }

    public class TypedValue : Java.Lang.Object
    {
        public DataType Type { get; set; }
        public int Data { get; set; }
        /// <summary>
        /// Returns Data as it stands, with metrics ignored. Android decodes the complex unit in
        /// Data and scales dp and sp by the display metrics.
        /// </summary>
        public float GetDimension(DisplayMetrics metrics) => Data;
    }

    [Flags]
    public enum Base64Flags { Default = 0, NoPadding = 1, NoWrap = 2 }

    public static class Base64
    {
        /// <summary>
        /// The flags are ignored, so the output is always padded and never wrapped. In Android,
        /// Default breaks lines every 76 characters and NoPadding drops the trailing '='.
        /// </summary>
        public static string EncodeToString(byte[] input, Base64Flags flags) => Convert.ToBase64String(input);
        public static byte[] Decode(string str, Base64Flags flags) => Convert.FromBase64String(str);
    }
}

// Namespaces the app imports (or aliases) without calling anything in them.
namespace Android.Provider { internal static class Imported { } }
namespace Android.Media { internal static class Imported { } }
namespace Android.Animation { internal static class Imported { } }
namespace Android.Graphics.Drawables.Shapes { internal static class Imported { } }
namespace Android.Support.V7.Widget { internal static class Imported { } }
namespace Android.Support.V4.Content { internal static class Imported { } }
namespace Android.Preferences { internal static class Imported { } }
