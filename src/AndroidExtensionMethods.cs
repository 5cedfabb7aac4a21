/*
 * Provides helpers for Android contexts, activities and views: resource-id lookup by name in the
 * app's own package, typed system-service casts, hiding the soft keyboard, and depth-first walks
 * over a view tree. FindViewByType is built on the generic ForAllChildren walk and keeps the first
 * match it visits.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;
using System;


namespace SolmeTix.Extended.Android
{
	public static class AndroidExtensionMethods
	{
		/// <summary>
		/// Resolves a layout name to its resource id in the context's package. GetIdentifier yields
		/// 0 for an unknown name, and this method turns that into an exception. GetDrawableId
		/// instead returns the 0 to the caller.
		/// </summary>
		public static int GetLayoutId(this Context context, string layoutName)
		{
			var id = context.Resources.GetIdentifier(layoutName, "layout", context.PackageName);
			if (id == 0)
			{
				throw new System.Exception("There is no layout file with name: " + layoutName);
			}
			return id;
		}

		public static int GetDrawableId(this Context context, string drawableName) => context.Resources.GetIdentifier(drawableName, "drawable", context.PackageName);

		/// <summary>
		/// The cast throws InvalidCastException if the returned service object is not a T.
		/// </summary>
		public static T GetSystemService<T>(this Context context, string name) where T : Java.Lang.Object => (T) context.GetSystemService(name);

		public static T GetSystemService<T>(this Context context, Class cl) where T : Java.Lang.Object => (T) context.GetSystemService(cl);

		public static void HideKeyboard(this Activity self)
		{
			if (self == null)
			{
				return;
			}
			var inputMethodManager = self.GetSystemService<InputMethodManager>(Context.InputMethodService);
			// The token exists only while the decor view is attached to a window. Without it, or
			// without the manager, the call is skipped silently.
			var windowToken = self.Window?.DecorView?.WindowToken;
            if (inputMethodManager != null && windowToken != null)
            {
                inputMethodManager.HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);
            }
        }

        public static void ForAllChildren(this ViewGroup self, Action<View> action, bool recursive = true)
        {
            for (int i = 0; i < self.ChildCount; i++)
            {
                View child = self.GetChildAt(i);
                // The action runs on a child before its own descendants, so the walk is
                // depth-first pre-order.
                action(child);

                if (recursive && child is ViewGroup groupView)
                {
                    groupView.ForAllChildren(action, recursive);
                }
            }
        }

        /// <summary>
        /// The view itself or its first descendant of type T in pre-order, or null.
        /// </summary>
        public static T FindViewByType<T>(this View self) where T : View
        {
            if (self is T found)
            {
                return found;
            }

            T result = null;
            (self as ViewGroup)?.ForAllChildren<T>(view => result ??= view);
            return result;
        }

        public static void ForAllChildren<T>(this ViewGroup self, Action<T> action, bool recursive = true)
            where T : View
        {
            for (int i = 0; i < self.ChildCount; i++)
            {
                View child = self.GetChildAt(i);

                if (child is T tChild)
                {
                    action(tChild);
                }

                // Groups are descended into even when they are not T themselves, so matches nested
                // inside other containers are still found.
                if (recursive && child is ViewGroup groupView)
                {
                    groupView.ForAllChildren(action, recursive);
                }
            }
        }
    }
}
