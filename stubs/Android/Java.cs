// Stand-in for the Java side of .NET for Android (Mono.Android): java.lang (Object, String, Integer,
// Class, the Throwable family), java.lang.reflect.Field, java.util.WeakHashMap, java.io.IOException,
// org.xmlpull.v1.XmlPullParserException and Android.Runtime's binding attributes. Plain managed
// objects, no JVM: Class resolves Java names through the [Register] attributes of loaded types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Android.Runtime
{
    /// <summary>
    /// Declares no members in this stub, unlike Mono.Android's enum, which names the handle
    /// transfer modes such as DoNotTransfer.
    /// </summary>
    public enum JniHandleOwnership { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Constructor, Inherited = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Java.Lang
{
    using Android.Runtime;

    [Register("java.lang.Object")]
    public class Object : IDisposable
    {
        public Object() { }
        /// <summary>
        /// Both arguments are ignored here. In Mono.Android this constructor wraps an existing JNI
        /// handle.
        /// </summary>
        protected Object(IntPtr javaReference, JniHandleOwnership transfer) { }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        /// <summary>
        /// Does nothing in this stub, whereas Mono.Android's Dispose releases the object's JNI
        /// handle.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        public static explicit operator Object[](Object value) => value == null ? null : ((JavaArray)value).Items;
        public static implicit operator Object(Object[] value) => value == null ? null : new JavaArray(value);
    }

    internal sealed class JavaArray : Object { public readonly Object[] Items; public JavaArray(Object[] items) { Items = items; } }

    public interface ICharSequence { }

    [Register("java.lang.String")]
    public sealed class String : Object, ICharSequence
    {
        readonly string _value;
        public String(string value) { _value = value ?? ""; }
        public override string ToString() => _value;
        public override bool Equals(object obj) => obj is String s && s._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }

    [Register("java.lang.Integer")]
    public sealed class Integer : Object
    {
        readonly int _value;
        public Integer(int value) { _value = value; }
        // Java's parse: an optional sign and decimal digits only.
        public static Integer ValueOf(string s) =>
            s != null && System.Text.RegularExpressions.Regex.IsMatch(s, @"^[+-]?[0-9]+$") && int.TryParse(s, out var v) ? new Integer(v) : throw new NumberFormatException("For input string: \"" + s + "\"");
        public static explicit operator int(Integer value) => value._value;
    }

    [Register("java.lang.Class")]
    public sealed class Class : Object
    {
        static readonly Dictionary<string, System.Type> Names = new();
        static readonly HashSet<Assembly> Scanned = new();
        internal readonly System.Type Type;
        Class(System.Type type) { Type = type; }

        public string Name => JavaName(Type);
        public static Class FromType(System.Type type) => new Class(type);
        public static Class ForName(string className) => new Class(Find(className) ?? throw new ClassNotFoundException(className));

        public Object NewInstance()
        {
            // Only public constructors are found, so a private nullary constructor gives
            // InstantiationException here, where Java's newInstance throws IllegalAccessException.
            var ctor = Type.IsAbstract ? null : Type.GetConstructor(System.Type.EmptyTypes);
            if (ctor == null) throw new InstantiationException(Name);
            try { return (Object)ctor.Invoke(null); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public Reflect.Field GetDeclaredField(string name) =>
            new Reflect.Field(Type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) ?? throw new NoSuchFieldException(name));

        /// <summary>
        /// An unregistered type gets its lower-cased namespace as its package here, whereas the
        /// .NET for Android build by default gives such types a crc64-hashed package name.
        /// </summary>
        internal static string JavaName(System.Type t) => t.GetCustomAttribute<RegisterAttribute>(false)?.Name.Replace('/', '.') ?? (t.Namespace ?? "").ToLowerInvariant() + "." + t.Name;

        // Java names from [Register] on the types of every loaded assembly; as Xamarin's build rewrites
        // managed names in layouts, also "Managed.Namespace.Type" and "lower.cased.namespace.Type".
        internal static System.Type Find(string name)
        {
            lock (Names)
            {
                if (name == null) return null;
                if (Names.TryGetValue(name, out var t)) return t;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(Scanned.Add))
                {
                    System.Type[] types;
                    try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    foreach (var type in types.Where(x => typeof(Object).IsAssignableFrom(x)))
                    {
                        if (type.GetCustomAttribute<RegisterAttribute>(false) is RegisterAttribute r) Names[r.Name.Replace('/', '.')] = type;
                        else if (type.Namespace != null && !type.IsNested) Names.TryAdd(JavaName(type), type);
                        if (type.FullName != null) Names.TryAdd(type.FullName, type);
                    }
                }
                return Names.TryGetValue(name, out t) ? t : null;
            }
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message = null, Throwable cause = null) : base(message, cause) { }
    }
    public class Error : Throwable { public Error(string m) : base(m) { } }
    public class AssertionError : Error { public AssertionError(string m) : base(m) { } }
    public class Exception : Throwable { public Exception(string m = null, Throwable cause = null) : base(m, cause) { } }
    public class RuntimeException : Exception { public RuntimeException(string m = null, Throwable cause = null) : base(m, cause) { } }
    public class ReflectiveOperationException : Exception { public ReflectiveOperationException(string m) : base(m) { } }
    public class ClassNotFoundException : ReflectiveOperationException { public ClassNotFoundException(string m) : base(m) { } }
    public class InstantiationException : ReflectiveOperationException { public InstantiationException(string m) : base(m) { } }
    public class NoSuchFieldException : ReflectiveOperationException { public NoSuchFieldException(string m) : base(m) { } }
    public class NoSuchMethodException : ReflectiveOperationException { public NoSuchMethodException(string m) : base(m) { } }
    public class IllegalArgumentException : RuntimeException { public IllegalArgumentException(string m) : base(m) { } }
    public class NumberFormatException : IllegalArgumentException { public NumberFormatException(string m) : base(m) { } }
    public class IllegalStateException : RuntimeException { public IllegalStateException(string m) : base(m) { } }
    public class NullPointerException : RuntimeException { public NullPointerException(string m) : base(m) { } }
    public class UnsupportedOperationException : RuntimeException { public UnsupportedOperationException(string m) : base(m) { } }
}

namespace Java.Lang.Reflect
{
    [Android.Runtime.Register("java.lang.reflect.Field")]
    public sealed class Field : Object
    {
        readonly FieldInfo _field;
        internal Field(FieldInfo field) { _field = field; }
        /// <summary>
        /// Has no effect in this stub: Get and Set reach private fields even when it is false,
        /// where Java throws IllegalAccessException.
        /// </summary>
        public bool Accessible { get; set; }
        public Object Get(Object obj) => _field.GetValue(obj) is var v && v is Object[] a ? a : (Object)v;
        public void Set(Object obj, Object value) => _field.SetValue(obj, _field.FieldType == typeof(Object[]) ? (Object[])value : value);
    }
}

namespace Java.Util
{
    using Java.Lang;

    // Keys are held weakly and compared by identity.
    [Android.Runtime.Register("java.util.WeakHashMap")]
    public class WeakHashMap : Object
    {
        /// <summary>
        /// Java's WeakHashMap compares keys with equals and accepts a null key; here a null key
        /// stores nothing and always reads back null.
        /// </summary>
        readonly ConditionalWeakTable<Object, Object> _table = new();
        public Object Get(Object key) => key != null && _table.TryGetValue(key, out var v) ? v : null;
        public Object Put(Object key, Object value) { var old = Get(key); if (key != null) _table.AddOrUpdate(key, value); return old; }
        public Object Remove(Object key) { var old = Get(key); if (key != null) _table.Remove(key); return old; }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception { }
}

namespace Org.XmlPull.V1
{
    public class XmlPullParserException : Java.Lang.Exception { public XmlPullParserException(string m) : base(m) { } }
}
