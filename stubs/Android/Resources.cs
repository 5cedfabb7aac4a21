// Stand-in for Android's resources (.NET bindings Android.Content.Res, Android.Util, Android.Resource
// and the generated designer class _Microsoft.Android.Resource.Designer.Resource). The resource table
// is read at run time from every "Resources" folder under AppContext.BaseDirectory (Xamarin folder
// names layout/, menu/, values/, drawable*/) plus a small built-in AppCompat/framework table.
// Ids: app resource (type, name) -> 0x7f000000 | typeIndex << 16 | index, with the types in the order
// attr=1, drawable=2, layout=3, menu=4, id=5, string=6, style=7 (others after, alphabetically) and the
// names of a type sorted ordinally. Framework ids are Android's (android.R.id.home = 16908332, ...).
// GetLayout gives an XmlReader whose "@+id/x", "@id/x", "@type/x" values read "@<decimal id>", as
// compiled resource XML does. Display metrics: density 2.0 (320 dpi).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Android.Runtime;
using Android.Util;
using JObject = Java.Lang.Object;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id { public const int Home = 16908332, Content = 16908290; }
        public sealed class String { public const int Cancel = 17039360, No = 17039369, Ok = 17039370, Yes = 17039379; }
        public sealed class Drawable { public const int IcDialogAlert = 17301543, IcDialogInfo = 17301659; }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    // A snapshot of the attributes of the reader's current element (none when it is not on an element).
    internal sealed class AttributeSet : JObject, IAttributeSet
    {
        internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly List<(string ns, string local, string name, string value)> _a = new();

        public AttributeSet(XmlReader r)
        {
            PositionDescription = "Binary XML file line #" + ((r as IXmlLineInfo)?.LineNumber ?? -1);
            if (r.NodeType != XmlNodeType.Element || !r.MoveToFirstAttribute()) return;
            do { if (r.Prefix != "xmlns" && r.Name != "xmlns") _a.Add((r.NamespaceURI, r.LocalName, r.Name, r.Value)); } while (r.MoveToNextAttribute());
            r.MoveToElement();
        }

        public string PositionDescription { get; }
        public string GetAttributeValue(string namespaceURI, string name) => _a.FirstOrDefault(x => x.local == name && (namespaceURI == null ? x.ns == "" : x.ns == namespaceURI)).value;

        internal string Android(string local) => _a.FirstOrDefault(x => x.local == local && (x.ns == AndroidNs || x.ns == "")).value;
        internal string Get(string local) => GetAttributeValue(null, local) ?? ByLocal(local);
        internal string ByLocal(string local) => _a.FirstOrDefault(x => x.local == local).value;
    }

    public static class Xml
    {
        public static IAttributeSet AsAttributeSet(XmlReader parser) => new AttributeSet(parser);
    }

    public enum ComplexUnitType { Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }
    public enum DataType { Null = 0, Reference = 1, String = 3, IntDec = 16, IntBoolean = 18 }

    [Register("android.util.TypedValue")]
    public class TypedValue : JObject
    {
        public DataType Type { get; set; }
        public int Data { get; set; }
        public int ResourceId { get; set; }
        public Java.Lang.ICharSequence String { get; set; }

        /// <summary>
        /// Pt, In and Mm use DensityDpi here (320, so 1 in gives 320 px), where Android uses the
        /// metrics' Xdpi; the Px unit is absent from this enum, and any unlisted unit returns value
        /// unchanged.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            ComplexUnitType.Pt => value * metrics.DensityDpi / 72f,
            ComplexUnitType.In => value * metrics.DensityDpi,
            ComplexUnitType.Mm => value * metrics.DensityDpi / 25.4f,
            _ => value,
        };
    }

    [Register("android.util.DisplayMetrics")]
    public class DisplayMetrics : JObject
    {
        /// <summary>
        /// A new DisplayMetrics already holds the device values here, whereas Android's constructor
        /// leaves its fields zero until SetToDefaults.
        /// </summary>
        public float Density { get; set; } = Host.Device.Density;
        public int DensityDpi { get; set; } = (int)(Host.Device.Density * 160);
        public float ScaledDensity { get; set; } = Host.Device.Density;
    }
}

namespace Android.Content.Res
{
    public enum HardKeyboardHidden { No = 1, Yes = 2 }
    public enum KeyboardHidden { No = 1, Yes = 2 }

    [Register("android.content.res.Configuration")]
    public sealed class Configuration : JObject
    {
        public HardKeyboardHidden HardKeyboardHidden { get; set; }
    }

    [Register("android.content.res.Resources")]
    public class Resources : JObject
    {
        static Resources _shared;
        internal static Resources Shared => _shared ??= new Resources();
        internal static void ResetShared() { _shared = null; ResourceTable.ClearInjected(); }

        internal Resources() { }
        public DisplayMetrics DisplayMetrics { get; } = new();

        /// <summary>
        /// Any package other than "android" is looked up in the app table without checking its
        /// name, whereas Android gives 0 for a package it does not know.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            var m = Regex.Match(name, @"^(?:@?\+?(?<pkg>[\w.]+):)?(?:(?<type>\w+)/)?(?<name>.+)$");
            var pkg = m.Groups["pkg"].Success ? m.Groups["pkg"].Value : defPackage;
            var type = m.Groups["type"].Success ? m.Groups["type"].Value : defType;
            return type == null ? 0 : pkg == "android" ? ResourceTable.Framework(type, m.Groups["name"].Value) : ResourceTable.Lookup(type, m.Groups["name"].Value);
        }

        public XmlReader GetLayout(int id)
        {
            var xml = ResourceTable.XmlText(id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return XmlReader.Create(new StringReader(ResourceTable.Compile(xml)), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
        }

        public string GetString(int id) => ResourceTable.String(id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));

        public TypedArray ObtainAttributes(IAttributeSet set, int[] attrs)
        {
            var a = set as AttributeSet;
            return new TypedArray(attrs.Select(id => a == null || ResourceTable.AttrName(id) is not string n ? null : a.ByLocal(n)).ToArray());
        }

        // "@123", "@+id/x", "@id/x", "@android:id/x" -> the id; anything else -> View.NoId.
        internal int ResolveId(string value)
        {
            if (value == null || !value.StartsWith('@')) return -1;
            if (int.TryParse(value.AsSpan(1), out var n)) return n;
            var m = Regex.Match(value, @"^@(\+)?(android:)?id/([\w.]+)$");
            if (!m.Success) return -1;
            if (m.Groups[2].Success) return ResourceTable.Framework("id", m.Groups[3].Value) is var f && f != 0 ? f : -1;
            return m.Groups[1].Success ? ResourceTable.EnsureId(m.Groups[3].Value) : ResourceTable.Lookup("id", m.Groups[3].Value) is var i && i != 0 ? i : -1;
        }

        internal int ResolveReference(string value, string defType)
        {
            if (value == null || !value.StartsWith('@')) return 0;
            if (int.TryParse(value.AsSpan(1), out var n)) return n;
            return value.StartsWith("@+id/") ? ResourceTable.EnsureId(value[5..]) : GetIdentifier(value[1..], defType, null);
        }

        // A string reference ("@123", "@string/x") gives the string, anything else itself.
        internal string ResolveText(string value)
        {
            if (value == null || !value.StartsWith('@')) return value;
            var id = ResolveReference(value, "string");
            return id != 0 && ResourceTable.String(id) is string s ? s : value;
        }

        public class NotFoundException : Java.Lang.RuntimeException { public NotFoundException(string m) : base(m) { } }
    }

    // The values of one element's attributes for the attr ids asked for (by attr name, any namespace).
    [Register("android.content.res.TypedArray")]
    public class TypedArray : JObject
    {
        readonly string[] _v;
        bool _recycled;
        internal TypedArray(string[] values) { _v = values; }

        public bool HasValue(int index) => _v[index] != null;
        public string GetString(int index) => _v[index] == null ? null : Resources.Shared.ResolveText(_v[index]);

        public bool GetValue(int index, TypedValue outValue)
        {
            var s = _v[index];
            outValue.String = null; outValue.Data = 0; outValue.ResourceId = 0;
            if (s == null) { outValue.Type = DataType.Null; return false; }
            var res = Resources.Shared;
            // Only references, booleans, decimal integers and plain strings are told apart, so
            // values such as "16dp" or "#ff0000" come back as strings rather than as the dimension
            // or color types that compiled XML gives.
            if (s.StartsWith('@') && res.ResolveReference(s, null) is var id && id != 0)
            {
                outValue.ResourceId = id;
                if (ResourceTable.String(id) is string str) { outValue.Type = DataType.String; outValue.String = new Java.Lang.String(str); }
                else { outValue.Type = DataType.Reference; outValue.Data = id; }
            }
            else if (bool.TryParse(s, out var b)) { outValue.Type = DataType.IntBoolean; outValue.Data = b ? -1 : 0; }
            else if (int.TryParse(s, out var i)) { outValue.Type = DataType.IntDec; outValue.Data = i; }
            else { outValue.Type = DataType.String; outValue.String = new Java.Lang.String(s); }
            return true;
        }

        public void Recycle()
        {
            if (_recycled) throw new Java.Lang.RuntimeException(ToString() + " recycled twice!");
            // Getters keep working after Recycle here, unlike Android, where a recycled TypedArray
            // throws on use.
            _recycled = true;
        }
    }

    internal static class ResourceTable
    {
        static readonly string[] TypeOrder = { "attr", "drawable", "layout", "menu", "id", "string", "style" };
        static readonly Dictionary<string, int> FrameworkIds = new()
        {
            ["id/home"] = global::Android.Resource.Id.Home, ["id/content"] = global::Android.Resource.Id.Content,
            ["string/yes"] = global::Android.Resource.String.Yes, ["string/no"] = global::Android.Resource.String.No,
            ["string/ok"] = global::Android.Resource.String.Ok, ["string/cancel"] = global::Android.Resource.String.Cancel,
            ["drawable/ic_dialog_alert"] = global::Android.Resource.Drawable.IcDialogAlert, ["drawable/ic_dialog_info"] = global::Android.Resource.Drawable.IcDialogInfo,
            ["attr/icon"] = 16842754, ["attr/enabled"] = 16842766, ["attr/id"] = 16842960, ["attr/text"] = 16843087, ["attr/visible"] = 16843156,
            ["attr/title"] = 16843233, ["attr/orderInCategory"] = 16843242,
        };
        static readonly Dictionary<int, string> FrameworkStrings = new()
        {
            [global::Android.Resource.String.Yes] = "Yes", [global::Android.Resource.String.No] = "No",
            [global::Android.Resource.String.Ok] = "OK", [global::Android.Resource.String.Cancel] = "Cancel",
        };
        // AppCompat's resources that the code names (they live in the app package on a real build).
        static readonly string[] BuiltInStyles = { "Theme_AppCompat", "Theme_AppCompat_Dialog", "Theme_AppCompat_Light", "Theme_AppCompat_Light_DarkActionBar", "Theme_AppCompat_Light_Dialog", "Theme_AppCompat_Light_NoActionBar" };
        static readonly string[] MenuItemAttrs = { "android:enabled", "android:id", "android:visible", "android:orderInCategory", "android:title", "android:icon", "showAsAction" };

        static readonly object Gate = new();
        static bool _loaded;
        static readonly Dictionary<string, Dictionary<string, int>> Ids = new();
        static readonly Dictionary<int, (string type, string name)> Names = new();
        static readonly Dictionary<int, string> Files = new(), Strings = new(), Injected = new();
        static readonly Dictionary<string, List<string>> Styleables = new();
        static readonly Dictionary<string, int> TypeIndex = new();
        static readonly HashSet<int> InjectedOnly = new();

        static void Load()
        {
            lock (Gate)
            {
                if (_loaded) return;
                _loaded = true;
                var names = new Dictionary<string, SortedSet<string>>();
                var files = new Dictionary<(string, string), string>();
                var strings = new Dictionary<string, string>();
                void Add(string type, string name) { if (!names.TryGetValue(type, out var set)) names[type] = set = new SortedSet<string>(StringComparer.Ordinal); set.Add(name); }
                foreach (var s in BuiltInStyles) Add("style", s);
                Styleables["MenuItem"] = MenuItemAttrs.ToList();

                var baseDir = AppContext.BaseDirectory;
                var dirs = Directory.Exists(baseDir) ? Directory.EnumerateDirectories(baseDir, "Resources", SearchOption.AllDirectories).OrderBy(d => d.Length).ToList() : new List<string>();
                foreach (var dir in dirs)
                    foreach (var sub in Directory.GetDirectories(dir))
                    {
                        var folder = Path.GetFileName(sub);
                        var type = folder.Split('-')[0];
                        // Only the unqualified layout, menu, xml and values folders are read, so
                        // qualified folders such as layout-land are never chosen, unlike Android's
                        // configuration matching. Drawable and mipmap folders of every qualifier
                        // are merged, and the first file found for a name keeps its path.
                        if ((type == "layout" || type == "menu" || type == "xml") && folder == type)
                            foreach (var f in Directory.GetFiles(sub, "*.xml"))
                            {
                                var n = Path.GetFileNameWithoutExtension(f);
                                Add(type, n); files[(type, n)] = f;
                                foreach (Match m in Regex.Matches(File.ReadAllText(f), @"@\+id/([\w.]+)")) Add("id", m.Groups[1].Value);
                            }
                        else if (type == "drawable" || type == "mipmap")
                            foreach (var f in Directory.GetFiles(sub))
                            {
                                var n = Path.GetFileName(f).Split('.')[0];
                                Add(type, n); files.TryAdd((type, n), f);
                            }
                        else if (type == "values" && folder == type)
                            foreach (var f in Directory.GetFiles(sub, "*.xml")) ReadValues(f, Add, strings);
                    }

                foreach (var t in Styleables.Values.SelectMany(v => v).Where(a => !a.StartsWith("android:"))) Add("attr", t);
                var order = TypeOrder.Concat(names.Keys.Except(TypeOrder).OrderBy(k => k, StringComparer.Ordinal)).ToList();
                for (var t = 0; t < order.Count; t++) TypeIndex[order[t]] = t + 1;
                foreach (var (type, set) in names)
                    foreach (var n in set) Allocate(type, n);
                foreach (var ((type, n), path) in files) Files[Ids[type][n]] = path;
                foreach (var (n, v) in strings) Strings[Ids["string"][n]] = v;
            }
        }

        static void ReadValues(string path, Action<string, string> add, Dictionary<string, string> strings)
        {
            XElement root;
            // A values file that is not well-formed XML is skipped silently, where the Android
            // build would fail.
            try { root = XDocument.Load(path).Root; } catch (XmlException) { return; }
            foreach (var e in root.Elements())
            {
                var name = (string)e.Attribute("name");
                if (name == null) continue;
                switch (e.Name.LocalName)
                {
                    case "declare-styleable":
                        Styleables[name] = e.Elements("attr").Select(a => (string)a.Attribute("name")).Where(a => a != null).ToList();
                        break;
                    case "string": add("string", name); strings[name] = e.Value; break;
                    case "style": add("style", name.Replace('.', '_')); break;
                    case "item": add((string)e.Attribute("type") ?? "id", name); break;
                    case "string-array": case "integer-array": case "array": add("array", name); break;
                    default: if (!name.StartsWith("android:")) add(e.Name.LocalName, name); break;
                }
            }
        }

        internal static int Lookup(string type, string name)
        {
            Load();
            lock (Gate)
            {
                if (type == "style") name = name.Replace('.', '_');
                return Ids.TryGetValue(type, out var map) && map.TryGetValue(name, out var id) && (!InjectedOnly.Contains(id) || Injected.ContainsKey(id)) ? id : 0;
            }
        }

        internal static int Framework(string type, string name) => FrameworkIds.TryGetValue(type + "/" + name, out var id) ? id : 0;

        static int Allocate(string type, string name)
        {
            if (!Ids.TryGetValue(type, out var map)) Ids[type] = map = new Dictionary<string, int>();
            if (map.TryGetValue(name, out var id)) return id;
            if (!TypeIndex.TryGetValue(type, out var ti)) TypeIndex[type] = ti = TypeIndex.Count + 1;
            id = 0x7f000000 | ti << 16 | map.Count;
            map[name] = id; Names[id] = (type, name);
            return id;
        }

        internal static int EnsureId(string name) { Load(); lock (Gate) return Allocate("id", name); }

        internal static int Inject(string type, string name, string content)
        {
            Load();
            lock (Gate)
            {
                if (type == "style") name = name.Replace('.', '_');
                var isNew = !(Ids.TryGetValue(type, out var map) && map.ContainsKey(name));
                var id = Allocate(type, name);
                if (isNew) InjectedOnly.Add(id);
                Injected[id] = content;
                if (type != "string") foreach (Match m in Regex.Matches(content, @"@\+id/([\w.]+)")) Allocate("id", m.Groups[1].Value);
                return id;
            }
        }

        internal static void ClearInjected() { lock (Gate) Injected.Clear(); }

        internal static string XmlText(int id)
        {
            Load();
            lock (Gate)
            {
                if (Injected.TryGetValue(id, out var c) && Names[id].type != "string") return c;
                return Files.TryGetValue(id, out var f) && f.EndsWith(".xml") ? File.ReadAllText(f) : null;
            }
        }

        internal static string String(int id)
        {
            if (FrameworkStrings.TryGetValue(id, out var fs)) return fs;
            Load();
            lock (Gate) return Injected.TryGetValue(id, out var c) && Names[id].type == "string" ? c : Strings.TryGetValue(id, out var s) ? s : null;
        }

        internal static string AttrName(int id)
        {
            var fw = FrameworkIds.FirstOrDefault(kv => kv.Value == id && kv.Key.StartsWith("attr/")).Key;
            if (fw != null) return fw[5..];
            Load();
            lock (Gate) return Names.TryGetValue(id, out var n) && n.type == "attr" ? n.name : null;
        }

        internal static int[] Styleable(string name)
        {
            Load();
            if (!Styleables.TryGetValue(name, out var attrs)) return Array.Empty<int>();
            // android: attributes outside the small built-in framework table resolve to 0 and are
            // dropped from the array, which shifts the indexes, whereas the real framework defines
            // them all.
            return attrs.Select(a => a.StartsWith("android:") ? Framework("attr", a[8..]) : Lookup("attr", a)).Where(i => i != 0).OrderBy(i => (uint)i).ToArray();
        }

        internal static int StyleableIndex(string styleable, string attr) => Array.IndexOf(Styleable(styleable), attr.StartsWith("android:") ? Framework("attr", attr[8..]) : Lookup("attr", attr));

        // Compiled resource XML: references become "@<decimal id>".
        internal static string Compile(string xml) => Regex.Replace(xml, @"(?<q>[""'])@(?<plus>\+)?(?<pkg>android:)?(?<type>[A-Za-z]+)/(?<name>[\w.]+)\k<q>", m =>
        {
            var type = m.Groups["type"].Value; var name = m.Groups["name"].Value;
            // A reference that resolves to nothing keeps its original text, where the resource
            // compiler would fail the build.
            var id = m.Groups["pkg"].Success ? Framework(type, name) : m.Groups["plus"].Success && type == "id" ? EnsureId(name) : Lookup(type, name);
            return id == 0 ? m.Value : m.Groups["q"].Value + "@" + id + m.Groups["q"].Value;
        });
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    using T = global::Android.Content.Res.ResourceTable;

    /// <summary>
    /// The generated designer class holds fixed ids. Here each property looks its resource up at
    /// run time instead, giving 0 when the resource is absent, and an empty array or -1 for the
    /// styleables.
    /// </summary>
    public class Resource
    {
        public Resource() { }
        public class Id { public static int Toolbar => T.Lookup("id", "Toolbar"); }
        public class Layout
        {
            public static int layout_encoredefaultspinneritemview => T.Lookup("layout", "layout_encoredefaultspinneritemview");
            public static int layout_encoredefaultspinnerview => T.Lookup("layout", "layout_encoredefaultspinnerview");
        }
        public class Style { public static int Theme_AppCompat_Dialog => T.Lookup("style", "Theme_AppCompat_Dialog"); }
        public class Styleable
        {
            public static int[] MenuItem => T.Styleable("MenuItem");
            public static int[] SolmeTix => T.Styleable("SolmeTix");
            public static int SolmeTix_BindFrame => T.StyleableIndex("SolmeTix", "BindFrame");
        }
    }
}
