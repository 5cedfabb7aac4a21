/*
 * Attaches a page view and a parent view to any Android View through two static Java WeakHashMaps
 * keyed by the view. An entry lasts only while the view itself is still referenced.
 */
namespace SolmeTix.Extended.Android
{
	using global::Android.Views;
	using Java.Lang;
	using Java.Util;

	public static class ObjectExtensionMethods
	{
		#region Private Fields

        private static WeakHashMap _pageViewsHashMap = new WeakHashMap();
		private static WeakHashMap _parentViewsHashMap = new WeakHashMap();

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Returns null when nothing is stored for the view or when the stored object is not a T.
		/// </summary>
		public static T GetParentView<T>(this View view) where T : Object => _parentViewsHashMap.Get(view) as T;

		public static void SetParentView(this View view, Object pageView)
		{
			_parentViewsHashMap.Remove(view);
			_parentViewsHashMap.Put(view, pageView);
		}

		public static T GetPageView<T>(this View view) where T : Object => _pageViewsHashMap.Get(view) as T;

		public static void SetPageView(this View view, Object pageView)
		{
			_pageViewsHashMap.Remove(view);
			_pageViewsHashMap.Put(view, pageView);
		}

		#endregion
	}
}
