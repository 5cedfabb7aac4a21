// Stand-in for the SolmeTix core (not published): small types and namespaces the library's files
// import or name (Void, the string and collection helpers, placeholder namespaces).
using System.Collections.Generic;

namespace SolmeTix
{
    // The unit value of a notification that has no answer (a toast). It lives in SolmeTix, not in
    // System.TaskExtensionMethods, so that `Void` never clashes with System.Void in the library.
    public struct Void
    {
    }

    public static class StringExtensionMethods
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            if (items == null) return true;
            if (items is ICollection<T> collection) return collection.Count == 0;
            using var e = items.GetEnumerator();
            return !e.MoveNext();
        }

        // Removes the suffix once when the text ends with it (ordinal) and is longer than it.
        public static string CutWhenEndsWith(this string value, string suffix) =>
            value != null && !string.IsNullOrEmpty(suffix) && value.Length > suffix.Length && value.EndsWith(suffix, System.StringComparison.Ordinal)
                ? value.Substring(0, value.Length - suffix.Length)
                : value;
    }
}

namespace SolmeTix.UI
{
    // The library imports this namespace but uses nothing from it.
    public static class UINamespace
    {
    }
}

namespace System.TaskExtensionMethods
{
    // Imported by SimpleInteractionsManagerExtension; nothing in it is used (Void is SolmeTix.Void).
    public static class TaskExtensionMethodsNamespace
    {
    }
}
