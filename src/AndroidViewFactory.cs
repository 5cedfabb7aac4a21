/*
 * Turns a style name and a view-kind prefix into a platform view object by delegating to
 * AndroidPageHelper. The prefix is compared case-insensitively, and several spellings map to the
 * same factory.
 */
using Android.App;
using Android.OS;
using Android.Runtime;

namespace SolmeTix.Extended.Android
{
    public class AndroidViewFactory : IViewFactory
    {
        public object CreateView(string style, string prefix)
        {
            // Cells, headers, footers and other views are built against the current activity,
            // falling back to the first live one. Page fragments are created without an activity.
            var currentActivity = BindableApplication.CurrentActivity ?? BindableApplication.FirstAliveActivity;

            switch (prefix.ToLowerInvariant())
            {
                case "fragment":
                case "page":
                    return AndroidPageHelper.InstantiatePageFragment(style);
                case "cell":
                    return AndroidPageHelper.InstantiateItemCell(currentActivity, currentActivity, style);
                case "headerview":
                case "header":
                    return AndroidPageHelper.InstantiateHeaderView(currentActivity, currentActivity, style);
                case "footerview":
                case "footer":
                    return AndroidPageHelper.InstantiateFooterView(currentActivity, currentActivity, style);
                default:
                    return AndroidPageHelper.InstatiateViewWithPrefix(currentActivity, currentActivity, style, prefix);
            }

        }
    }
}
