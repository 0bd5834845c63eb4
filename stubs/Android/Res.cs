// Stand-in for Android's resource system and layout inflater: reads the app's Resources/ XML
// (values, layouts, menus, xml) and maps names to the ids of the app's Resource class (found by
// its ResourceDesignerAttribute). Framework resources (Android.Resource) belong to the stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

namespace Android
{
    /// <summary>The framework's own resource ids (values chosen by the stand-in).</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Content = 0x01020002;
            public const int Text1 = 0x01020014;
            public const int Home = 0x0102002c;
            public const int TabHost = 0x01020012;
            public const int TabContent = 0x01020011;
            public const int Tabs = 0x01020013;
            public const int List = 0x0102000a;
            public const int Empty = 0x01020004;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
            public const int SimpleListItemSingleChoice = 0x01090010;
        }

        public static class Attribute
        {
            public const int ListPreferredItemHeight = 0x0101004d;
            public const int ProgressBarStyleLarge = 0x01010079;
        }
    }
}

namespace Android.StandIn
{
    public static class ResourceStore
    {
        static readonly Dictionary<int, (string Type, string Name)> byId = new Dictionary<int, (string, string)>();
        static readonly Dictionary<(string, string), int> byName = new Dictionary<(string, string), int>();
        static readonly Dictionary<(string, string), object> values = new Dictionary<(string, string), object>();
        static Type styleable;
        static int nextId = 0x7f7f0000;
        static bool loaded;

        public static string Folder { get; private set; }

        static readonly Dictionary<string, string> typeNames = new Dictionary<string, string>
        {
            ["Id"] = "id", ["Layout"] = "layout", ["String"] = "string", ["Color"] = "color", ["Dimension"] = "dimen",
            ["Boolean"] = "bool", ["Integer"] = "integer", ["Menu"] = "menu", ["Xml"] = "xml", ["Drawable"] = "drawable",
            ["Animation"] = "anim", ["Array"] = "array", ["Style"] = "style", ["Attribute"] = "attr", ["Mipmap"] = "mipmap",
        };

        /// <summary>Reads the app's Resource class and its resources folder (ANDROID_RESOURCES, else Resources/ beside the app).</summary>
        public static void Load(Assembly app)
        {
            lock (byId)
            {
                if (loaded) return;
                loaded = true;
                app = app ?? AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>() != null);
                Add(typeof(Android.Resource), "android:");
                var attr = app?.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
                var resourceClass = attr == null ? null : app.GetType(attr.FullName);
                if (resourceClass != null) Add(resourceClass, "");
                styleable = resourceClass?.GetNestedType("Styleable");
                Folder = Environment.GetEnvironmentVariable("ANDROID_RESOURCES");
                if (string.IsNullOrEmpty(Folder) && app != null) Folder = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
                // Only the plain values folder is read, so qualified folders such as values-v21 or
                // values-de are never consulted, unlike Android, which picks among them by the
                // device's configuration.
                if (Folder != null && Directory.Exists(Path.Combine(Folder, "values")))
                    foreach (var file in Directory.GetFiles(Path.Combine(Folder, "values"), "*.xml")) ReadValues(file);
            }
        }

        static void Add(Type resourceClass, string prefix)
        {
            foreach (var nested in resourceClass.GetNestedTypes())
            {
                if (!typeNames.TryGetValue(nested.Name, out var type)) continue;
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (f.FieldType != typeof(int)) continue;
                    int id = (int)f.GetValue(null);
                    var name = prefix + f.Name;
                    byId[id] = (type, name);
                    byName[(type, name)] = id;
                    byName[(type, name.ToLowerInvariant())] = id;
                }
            }
        }

        static void ReadValues(string file)
        {
            foreach (var e in XDocument.Load(file).Root.Elements())
            {
                var name = (string)e.Attribute("name");
                if (name == null) continue;
                var type = e.Name.LocalName == "item" ? (string)e.Attribute("type") ?? "string" : e.Name.LocalName;
                switch (type)
                {
                    case "string":
                    case "plurals":
                        values[("string", name)] = Unescape(e.Value);
                        break;
                    default:
                        values[(type, name)] = e.Value.Trim();
                        break;
                }
            }
        }

        static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            return s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\t", "\t");
        }

        public static string NameOf(int id) { Load(null); return byId.TryGetValue(id, out var n) ? n.Name : null; }
        public static string TypeOf(int id) { Load(null); return byId.TryGetValue(id, out var n) ? n.Type : null; }

        public static int IdOf(string type, string name)
        {
            Load(null);
            if (byName.TryGetValue((type, name), out var id) || byName.TryGetValue((type, name.ToLowerInvariant()), out id)) return id;
            return 0;
        }

        /// <summary>Resolves "@type/name", "@+id/name" and "@android:type/name"; ids not in the Resource class get a new one.</summary>
        public static int Resolve(string reference)
        {
            if (string.IsNullOrEmpty(reference) || reference[0] != '@' && reference[0] != '?') return 0;
            var s = reference.Substring(1).TrimStart('+');
            var android = s.StartsWith("android:");
            if (android) s = s.Substring(8);
            var slash = s.IndexOf('/');
            if (slash < 0) return 0;
            var type = s.Substring(0, slash);
            var name = s.Substring(slash + 1);
            if (android) name = "android:" + string.Concat(name.Split('_').Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p.Substring(1)));
            var id = IdOf(type, name);
            if (id == 0 && type == "id")
                lock (byId) { id = nextId++; byId[id] = (type, name); byName[(type, name)] = id; }
            return id;
        }

        static object Value(int id, string expected)
        {
            Load(null);
            if (!byId.TryGetValue(id, out var n)) throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            if (values.TryGetValue((n.Type, n.Name), out var v)) return v is string s && s.StartsWith("@") && Resolve(s) != 0 ? Value(Resolve(s), expected) : v;
            throw new Resources.NotFoundException($"{n.Type}/{n.Name} is in no values file");
        }

        public static string String(int id) => (string)Value(id, "string");
        public static bool Bool(int id) => bool.Parse((string)Value(id, "bool"));
        public static int Integer(int id) => int.Parse((string)Value(id, "integer"), CultureInfo.InvariantCulture);

        public static int Color(int id)
        {
            var s = ((string)Value(id, "color")).TrimStart('#');
            var argb = uint.Parse(s, NumberStyles.HexNumber);
            // A short value such as #fff is parsed here as the hex number fff and then given a
            // full alpha. Android instead doubles each digit of #RGB and #ARGB into #RRGGBB and
            // #AARRGGBB.
            if (s.Length <= 6) argb |= 0xff000000;
            return unchecked((int)argb);
        }

        public static float Dimension(int id)
        {
            // Only the leading number is kept and the unit is dropped, so "16dp", "16sp" and
            // "16px" all give 16. Android's getDimension scales dp and sp by the display's
            // density.
            var m = Regex.Match((string)Value(id, "dimen"), @"^\s*(-?[\d.]+)");
            return m.Success ? float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 0f;
        }

        /// <summary>The text an attribute value stands for: a string resource, or the literal.</summary>
        public static string Text(string value)
        {
            if (value == null) return null;
            if (value.StartsWith("@string/") || value.StartsWith("@android:string/"))
            {
                var id = Resolve(value);
                return id == 0 ? value : String(id);
            }
            return value.StartsWith("\\@") ? value.Substring(1) : value;
        }

        public static XElement Xml(string folder, int id)
        {
            Load(null);
            var name = NameOf(id) ?? throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            var path = Path.Combine(Folder ?? "Resources", folder, name + ".xml");
            if (!File.Exists(path)) path = Directory.Exists(Path.GetDirectoryName(path)) ? Directory.GetFiles(Path.GetDirectoryName(path), "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) : null;
            if (path == null) throw new Resources.NotFoundException($"{folder}/{name}.xml is not in {Folder}");
            return XDocument.Load(path).Root;
        }

        /// <summary>The attribute names a styleable array lists, by index.</summary>
        public static string[] StyleableNames(int[] styleableArray)
        {
            Load(null);
            return styleableArray.Select(a => NameOf(a) is string n ? n.Substring(n.IndexOf(':') + 1) : null).ToArray();
        }

        /// <summary>Formats a Java format string (%s, %1$d, %.1f, %%) with .NET values.</summary>
        public static string JavaFormat(string format, object[] args)
        {
            if (args == null || args.Length == 0) return format;
            int next = 0;
            return Regex.Replace(format, @"%(?:(\d+)\$)?([-#+ 0,(]*)(\d+)?(?:\.(\d+))?([sSdfxXcbn%])", m =>
            {
                var conv = m.Groups[5].Value;
                if (conv == "%") return "%";
                if (conv == "n") return "\n";
                int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
                var arg = index < args.Length ? args[index] : null;
                if (arg is Java.Lang.Object jo && !(jo is Java.Lang.JavaString)) arg = jo.GetType().GetProperty("Value")?.GetValue(jo) ?? jo;
                string s;
                if (conv == "f")
                    s = Convert.ToDouble(arg, CultureInfo.InvariantCulture).ToString("F" + (m.Groups[4].Success ? m.Groups[4].Value : "6"), CultureInfo.CurrentCulture);
                else if (conv == "x" || conv == "X")
                    s = Convert.ToInt64(arg).ToString(conv);
                else
                    s = Convert.ToString(arg, CultureInfo.CurrentCulture);
                if (m.Groups[3].Success)
                {
                    int w = int.Parse(m.Groups[3].Value);
                    s = m.Groups[2].Value.Contains("-") ? s.PadRight(w) : s.PadLeft(w, m.Groups[2].Value.Contains("0") ? '0' : ' ');
                }
                return s;
            });
        }
    }

    /// <summary>The attributes of one XML element of a layout.</summary>
    public class AttributeSet : Android.Util.IAttributeSet
    {
        readonly Dictionary<string, string> map = new Dictionary<string, string>();

        public AttributeSet(XElement e)
        {
            foreach (var a in e.Attributes()) if (!a.IsNamespaceDeclaration) map[a.Name.LocalName] = a.Value;
        }

        public string this[string name] => map.TryGetValue(name, out var v) ? v : null;
        public string Text(string name) => ResourceStore.Text(this[name]);
        public int Id(string name) => ResourceStore.Resolve(this[name]);
    }

    /// <summary>Creates view trees from layout XML.</summary>
    public static class Inflater
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static View Inflate(Context context, int layoutId, ViewGroup root, bool attach)
        {
            View view = Framework(context, layoutId);
            if (view == null)
            {
                var xml = ResourceStore.Xml("layout", layoutId);
                if (xml.Name.LocalName == "merge")
                {
                    // Android's inflater throws InflateException here and also needs attachToRoot
                    // to be true. This stub throws InvalidOperationException and ignores attach
                    // for a merge root.
                    if (root == null) throw new InvalidOperationException("<merge /> needs a root to attach to");
                    AddChildren(context, xml, root);
                    return root;
                }
                view = Create(context, xml, root);
            }
            if (root != null && attach) { root.AddView(view); return root; }
            return view;
        }

        static View Framework(Context context, int layoutId)
        {
            switch (layoutId)
            {
                case Android.Resource.Layout.SimpleListItem1:
                case Android.Resource.Layout.SimpleSpinnerItem:
                case Android.Resource.Layout.SimpleSpinnerDropDownItem:
                    return new TextView(context) { Id = Android.Resource.Id.Text1 };
                case Android.Resource.Layout.SimpleListItemSingleChoice:
                    return new CheckedTextView(context) { Id = Android.Resource.Id.Text1 };
            }
            return null;
        }

        static View Create(Context context, XElement e, ViewGroup parent)
        {
            var tag = e.Name.LocalName;
            var attrs = new AttributeSet(e);
            if (tag == "include")
            {
                var included = Inflate(context, ResourceStore.Resolve(attrs["layout"]), null, false);
                // Only id and visibility carry over from the include element. Android also lets an
                // include's layout_width and layout_height replace the included root's layout
                // parameters, and that is not done here.
                if (attrs["id"] != null) included.Id = attrs.Id("id");
                if (attrs["visibility"] != null) included.Visibility = View.ParseVisibility(attrs["visibility"]);
                return included;
            }
            if (tag == "view") tag = attrs["class"];
            if (tag == "fragment") return FragmentView(context, attrs, parent);
            var type = ViewType(tag) ?? throw new InvalidOperationException("No view class for <" + tag + ">");
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) });
            var view = ctor != null ? (View)ctor.Invoke(new object[] { context, attrs })
                : (View)Activator.CreateInstance(type, context);
            if (ctor == null) view.Apply(attrs);
            if (attrs["layout_width"] != null) view.LayoutParameters = Params(attrs, parent);
            if (view is ViewGroup group) AddChildren(context, e, group);
            view.FinishInflate();
            return view;
        }

        /// <summary>The layout size an element asks of its parent: match_parent, wrap_content, dp (1 dp is 1 px), a weight in a linear layout.</summary>
        static ViewGroup.LayoutParams Params(AttributeSet a, ViewGroup parent)
        {
            int Size(string v) => v == "match_parent" || v == "fill_parent" ? ViewGroup.LayoutParams.MatchParent : v == null || v == "wrap_content" ? ViewGroup.LayoutParams.WrapContent
                : v.StartsWith("@") ? (int)ResourceStore.Dimension(ResourceStore.Resolve(v)) : (int)float.Parse(Regex.Match(v, @"^-?[\d.]+").Value, CultureInfo.InvariantCulture);
            int w = Size(a["layout_width"]), h = Size(a["layout_height"]);
            if (parent is LinearLayout) return new LinearLayout.LayoutParams(w, h, float.Parse(a["layout_weight"] ?? "0", CultureInfo.InvariantCulture));
            return parent is RelativeLayout ? new RelativeLayout.LayoutParams(w, h) : new FrameLayout.LayoutParams(w, h);
        }

        static void AddChildren(Context context, XElement e, ViewGroup group)
        {
            foreach (var child in e.Elements())
            {
                // A requestFocus element is skipped, so no view is given focus, unlike Android,
                // which requests focus for the element's parent.
                if (child.Name.LocalName == "requestFocus") continue;
                if (child.Name.LocalName == "merge") { AddChildren(context, child, group); continue; }
                group.AddView(Create(context, child, group));
            }
        }

        /// <summary>A &lt;fragment&gt; element: the fragment is created and added at once; its view sits in a frame with the element's id.</summary>
        static View FragmentView(Context context, AttributeSet attrs, ViewGroup parent)
        {
            var frame = new FrameLayout(context) { Id = attrs.Id("id") };
            var name = attrs["name"] ?? attrs["class"];
            var type = FindType(name, typeof(Android.Support.V4.App.Fragment));
            var fragment = (Android.Support.V4.App.Fragment)Activator.CreateInstance(type);
            var activity = context as Android.Support.V4.App.FragmentActivity;
            activity?.SupportFragmentManager.AddInline(fragment, frame, attrs["tag"]);
            return frame;
        }

        public static Type ViewType(string tag)
        {
            lock (types)
            {
                if (types.TryGetValue(tag, out var t)) return t;
                if (!tag.Contains('.'))
                    t = new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => typeof(View).Assembly.GetType(ns + tag)).FirstOrDefault(x => x != null);
                t = t ?? FindType(tag, typeof(View));
                return types[tag] = t;
            }
        }

        /// <summary>Finds a class by its Java-style name: the last part names the class, the package picks among several.</summary>
        public static Type FindType(string javaName, Type baseType)
        {
            var simple = javaName.Substring(javaName.LastIndexOf('.') + 1);
            var candidates = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(x => x != null); } })
                .Where(x => x.Name == simple && baseType.IsAssignableFrom(x)).ToList();
            return candidates.FirstOrDefault(x => string.Equals(x.FullName, javaName, StringComparison.OrdinalIgnoreCase)) ?? candidates.FirstOrDefault();
        }
    }
}
