// Stand-in for the SolmeTix core (not published): the registry of types reached only through
// reflection, and the attribute that keeps them through trimming.
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace SolmeTix.Trimming
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class KeepForReflectionAttribute : Attribute
    {
    }

    public static class ReflectionTypes
    {
        private static readonly List<Type> _types = new List<Type>();

        internal static Type[] Registered
        {
            get { lock (_types) return _types.ToArray(); }
        }

        public static void Register([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            lock (_types)
            {
                if (!_types.Contains(type)) _types.Add(type);
            }
        }

        // typeName is an assembly-qualified (or full) name; null when it names no known type.
        public static Type Find(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName)) return null;
            var registered = Registered.FirstOrDefault(t => t.AssemblyQualifiedName == typeName || t.FullName == typeName);
            if (registered != null) return registered;
            var type = Type.GetType(typeName, throwOnError: false);
            if (type != null) return type;
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName, throwOnError: false)).FirstOrDefault(t => t != null);
        }

        [return: DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]
        public static Type Get([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type type) => type;
    }
}
