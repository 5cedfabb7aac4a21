// Stand-in for the SolmeTix core (not published): pages - naming rules, lookup of page/view types
// and view model types, the IPageVMBundle contract and an in-memory bundle.
//
// Conventions of this stand-in:
// - Page name = view model type name with "PageVM", "PageViewModel", "ViewModel" cut off in turn
//   (as AndroidPageHelper does): MainPageVM -> Main, LoginPageViewModel -> Login.
// - Item name = item view model type name with the first matching suffix of "ItemViewModel",
//   "ItemVM", "ViewModel", "VM" cut off: ProductItemVM -> Product.
// - FindPageViewType(name, kind): a concrete class carrying [PageView] (also inherited, e.g. from
//   BindableActivity<T>) named <name><kind> or <name>Page<kind>, case-insensitive (MainActivity,
//   MainPageFragment). The Type/<T> overloads first take a [PageView] class whose base is a generic
//   type closed over exactly that view model type and whose own or base class name contains the kind
//   (class Foo : BindableActivity<MainPageVM> for "activity").
// - FindItemViewType / FindHeaderViewType / FindAbstractViewType(name, prefix): a concrete class
//   carrying [ItemView] / [HeaderView] or [FooterView] / any of the view attributes, named
//   <name><prefix> case-insensitive (ProductCell, MainHeaderView).
// - Types searched: those registered in ReflectionTypes, then those of the loaded assemblies.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolmeTix.Serialization;
using SolmeTix.Trimming;

namespace SolmeTix.Extended.Core
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class PageViewAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ItemViewAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class HeaderViewAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class FooterViewAttribute : Attribute
    {
    }

    public interface IPageVMBundle
    {
        string FullPrefix { get; }
        void PushPrefix(string prefix);
        void PopPrefix();
        bool ContainsKey(string key);
        T GetAsJson<T>(string key, T defaultValue = default);
        object GetAsJson(string key, Type type);
        bool GetBool(string key, bool defaultValue = false);
        bool[] GetBoolArray(string key);
        byte GetByte(string key, byte defaultValue = 0);
        byte[] GetByteArray(string key, byte[] defaultValue = null);
        double GetDouble(string key, double defaultValue = 0);
        double[] GetDoubleArray(string key, double[] defaultValue = null);
        float GetFloat(string key, float defaultValue = 0);
        float[] GetFloatArray(string key, float[] defaultValue = null);
        int GetInt32(string key, int defaultValue = 0);
        int[] GetInt32Array(string key, int[] defaultValue = null);
        long GetInt64(string key, long defaultValue = 0);
        long[] GetInt64Array(string key, long[] defaultValue = null);
        string GetString(string key, string defaultValue = null);
        string[] GetStringArray(string key, string[] defaultValue = null);
        T GetEnum<T>(string key, T defaultValue = default) where T : struct;
        void SetAsJson(string key, object value);
        void SetBool(string key, bool value);
        void SetBoolArray(string key, bool[] value);
        void SetByte(string key, byte value);
        void SetByteArray(string key, byte[] value);
        void SetDouble(string key, double value);
        void SetDoubleArray(string key, double[] value);
        void SetFloat(string key, float value);
        void SetFloatArray(string key, float[] value);
        void SetInt32(string key, int value);
        void SetInt32Array(string key, int[] value);
        void SetInt64(string key, long value);
        void SetInt64Array(string key, long[] value);
        void SetString(string key, string value);
        void SetStringArray(string key, string[] value);
        void SetEnum<T>(string key, T value) where T : struct;
        void Set<VALUE>(string key, VALUE value);
    }

    // In-memory bundle with AndroidPageVMBundle's rules: prefixes concatenate, keys are
    // "FullPrefix:key", a missing key (or a value of another type) gives the default, enums are
    // stored as int and other types as JSON.
    internal sealed class PageVMBundle : IPageVMBundle
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Stack<string> _prefixes = new Stack<string>();

        public string FullPrefix { get; private set; }

        private string Key(string key) => key == null ? null : string.IsNullOrEmpty(FullPrefix) ? key : $"{FullPrefix}:{key}";

        public void PushPrefix(string prefix)
        {
            if (!string.IsNullOrWhiteSpace(prefix)) FullPrefix += prefix;
            _prefixes.Push(prefix);
        }

        public void PopPrefix()
        {
            var prefix = _prefixes.Pop();
            if (!string.IsNullOrWhiteSpace(prefix)) FullPrefix = FullPrefix.Substring(0, FullPrefix.Length - prefix.Length);
        }

        public bool ContainsKey(string key) => key != null && _values.ContainsKey(Key(key));

        private T Get<T>(string key, T defaultValue) =>
            key != null && _values.TryGetValue(Key(key), out var value) && value is T typed ? typed : defaultValue;

        private void Put(string key, object value) => _values[Key(key) ?? throw new ArgumentNullException(nameof(key))] = value;

        public T GetAsJson<T>(string key, T defaultValue = default)
        {
            var json = Get<string>(key, null);
            return string.IsNullOrWhiteSpace(json) ? defaultValue : SolmeTixJson.Deserialize<T>(json);
        }

        public object GetAsJson(string key, Type type)
        {
            var json = Get<string>(key, null);
            return string.IsNullOrEmpty(json) ? null : SolmeTixJson.Deserialize(json, type);
        }

        public bool GetBool(string key, bool defaultValue = false) => Get(key, defaultValue);
        public bool[] GetBoolArray(string key) => Get<bool[]>(key, null);
        public byte GetByte(string key, byte defaultValue = 0) => Get(key, defaultValue);
        public byte[] GetByteArray(string key, byte[] defaultValue = null) => Get(key, defaultValue);
        public double GetDouble(string key, double defaultValue = 0) => Get(key, defaultValue);
        public double[] GetDoubleArray(string key, double[] defaultValue = null) => Get(key, defaultValue);
        public float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public float[] GetFloatArray(string key, float[] defaultValue = null) => Get(key, defaultValue);
        public int GetInt32(string key, int defaultValue = 0) => Get(key, defaultValue);
        public int[] GetInt32Array(string key, int[] defaultValue = null) => Get(key, defaultValue);
        public long GetInt64(string key, long defaultValue = 0) => Get(key, defaultValue);
        public long[] GetInt64Array(string key, long[] defaultValue = null) => Get(key, defaultValue);
        public string GetString(string key, string defaultValue = null) => Get(key, defaultValue);
        public string[] GetStringArray(string key, string[] defaultValue = null) => Get(key, defaultValue);
        public T GetEnum<T>(string key, T defaultValue = default) where T : struct => (T)Enum.ToObject(typeof(T), Get(key, Convert.ToInt32(defaultValue)));

        public void SetAsJson(string key, object value) => Put(key, SolmeTixJson.Serialize(value));
        public void SetBool(string key, bool value) => Put(key, value);
        public void SetBoolArray(string key, bool[] value) => Put(key, value);
        public void SetByte(string key, byte value) => Put(key, value);
        public void SetByteArray(string key, byte[] value) => Put(key, value);
        public void SetDouble(string key, double value) => Put(key, value);
        public void SetDoubleArray(string key, double[] value) => Put(key, value);
        public void SetFloat(string key, float value) => Put(key, value);
        public void SetFloatArray(string key, float[] value) => Put(key, value);
        public void SetInt32(string key, int value) => Put(key, value);
        public void SetInt32Array(string key, int[] value) => Put(key, value);
        public void SetInt64(string key, long value) => Put(key, value);
        public void SetInt64Array(string key, long[] value) => Put(key, value);
        public void SetString(string key, string value) => Put(key, value);
        public void SetStringArray(string key, string[] value) => Put(key, value);
        public void SetEnum<T>(string key, T value) where T : struct => Put(key, Convert.ToInt32(value));

        private static readonly Type[] Plain =
        {
            typeof(bool), typeof(bool[]), typeof(byte), typeof(byte[]), typeof(double), typeof(double[]), typeof(float),
            typeof(float[]), typeof(int), typeof(int[]), typeof(long), typeof(long[]), typeof(string), typeof(string[]),
        };

        public void Set<VALUE>(string key, VALUE value)
        {
            var type = typeof(VALUE);
            if (type.IsEnum) Put(key, Convert.ToInt32(value));
            else if (Array.IndexOf(Plain, type) >= 0) Put(key, value);
            else SetAsJson(key, value);
        }
    }

    public static class PageHelper
    {
        private static readonly string[] PageSuffixes = { "PageVM", "PageViewModel", "ViewModel" };
        private static readonly string[] ItemSuffixes = { "ItemViewModel", "ItemVM", "ViewModel", "VM" };

        public static IPageVMBundle CreateBundle() => new PageVMBundle();

        public static string GetPageViewModelName(ExtendedPageVM viewModel) => GetPageViewModelName(viewModel.GetType());

        public static string GetPageViewModelName<T>() where T : ExtendedPageVM => GetPageViewModelName(typeof(T));

        public static string GetPageViewModelName(Type type) =>
            PageSuffixes.Aggregate(PlainName(type), (name, suffix) => name.CutWhenEndsWith(suffix));

        public static string GetItemViewModelName<T>() where T : ExtendedItemVM => GetItemViewModelName(typeof(T));

        public static string GetItemViewModelName(Type type)
        {
            var name = PlainName(type);
            var suffix = ItemSuffixes.FirstOrDefault(s => name.CutWhenEndsWith(s) != name);
            return suffix == null ? name : name.CutWhenEndsWith(suffix);
        }

        public static Type FindPageViewModelType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var found = Types().Where(t => typeof(ExtendedPageVM).IsAssignableFrom(t)
                && string.Equals(GetPageViewModelName(t), name, StringComparison.OrdinalIgnoreCase)).ToList();
            return found.FirstOrDefault(t => GetPageViewModelName(t) == name) ?? found.FirstOrDefault();
        }

        public static Type FindPageViewType(string name, string kind) =>
            FindNamed(typeof(PageViewAttribute), name + kind, name + "Page" + kind);

        public static Type FindPageViewType<T>(string kind) where T : ExtendedPageVM => FindPageViewType(typeof(T), kind);

        public static Type FindPageViewType(Type viewModelType, string kind)
        {
            if (viewModelType == null) return null;
            return Types().FirstOrDefault(t => t.IsDefined(typeof(PageViewAttribute), true) && ClosesOver(t, viewModelType, kind))
                ?? FindPageViewType(GetPageViewModelName(viewModelType), kind);
        }

        public static Type FindItemViewType(string name, string prefix) =>
            FindNamed(typeof(ItemViewAttribute), name + prefix);

        public static Type FindHeaderViewType(string name, string prefix) =>
            FindNamed(typeof(HeaderViewAttribute), name + prefix) ?? FindNamed(typeof(FooterViewAttribute), name + prefix);

        public static Type FindAbstractViewType(string name, string prefix) =>
            FindNamed(typeof(ItemViewAttribute), name + prefix) ?? FindNamed(typeof(HeaderViewAttribute), name + prefix)
            ?? FindNamed(typeof(FooterViewAttribute), name + prefix) ?? FindNamed(typeof(PageViewAttribute), name + prefix);

        private static string PlainName(Type type)
        {
            var name = type.Name;
            var tick = name.IndexOf('`');
            return tick < 0 ? name : name.Substring(0, tick);
        }

        private static Type FindNamed(Type attribute, params string[] names) =>
            Types().FirstOrDefault(t => t.IsDefined(attribute, true)
                && names.Any(n => string.Equals(PlainName(t), n, StringComparison.OrdinalIgnoreCase)));

        private static bool ClosesOver(Type type, Type viewModelType, string kind)
        {
            var closes = false;
            var ofKind = false;
            for (var t = type; t != null; t = t.BaseType)
            {
                closes |= t.IsGenericType && t.GetGenericArguments().Contains(viewModelType);
                ofKind |= !string.IsNullOrEmpty(kind) && t.Name.IndexOf(kind, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            return closes && ofKind;
        }

        private static readonly ConcurrentDictionary<Assembly, Type[]> AssemblyTypes = new ConcurrentDictionary<Assembly, Type[]>();

        // Concrete, closed classes: the ReflectionTypes registrations first, then the loaded assemblies.
        private static IEnumerable<Type> Types()
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !IsFramework(a.GetName().Name))
                .SelectMany(a => AssemblyTypes.GetOrAdd(a, LoadTypes));
            return ReflectionTypes.Registered.Concat(loaded)
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters)
                .Distinct();
        }

        private static bool IsFramework(string name) =>
            name == null || name == "mscorlib" || name == "netstandard" || name == "System" ||
            new[] { "System.", "Microsoft.", "xunit", "testhost", "NuGet." }.Any(p => name.StartsWith(p, StringComparison.Ordinal));

        private static Type[] LoadTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
