using System.Linq;
using AndroidX.Fragment.App;

namespace System.ViewExtentionMethods
{
    public static class FragmentActivityExtentionMethods
    {
        /// <summary>
        /// The last added fragment that is not hidden, or null.
        /// </summary>
        public static Fragment GetTopFragment(this FragmentActivity activity) =>
            activity.SupportFragmentManager.Fragments.LastOrDefault(fragment => !fragment.IsHidden);
    }
}
