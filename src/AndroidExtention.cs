/*
 * Base for extensions attached to an Android page. The OnExtended overloads record the hosting
 * fragment, activity and context so that subclasses can use them, and CleanUp clears them.
 */
using Android.Content;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android
{
	public abstract  class AndroidExtention : IAndroidExtention
	{
		protected BindableActivity Activity { get; private set; }
		protected BindableFragment Fragment { get; private set; }
		protected global::Android.Content.Context Context { get; private set; }

		public virtual void OnExtended (BindableFragment view, SolmeTix.Extended.Core.ExtendedPageVM viewModel)
		{
			this.Fragment = view;
			// This is null when the hosting activity is not a BindableActivity, but Context is
			// still set.
			this.Activity = view.Activity as BindableActivity;
			this.Context = view.Activity;
		}
		public virtual void OnExtended (BindableActivity view, SolmeTix.Extended.Core.ExtendedPageVM viewModel)
		{
			this.Activity = view;
			this.Context = view;
		}
		public virtual void CleanUp ()
		{
			this.Activity = null;
			this.Fragment = null;
			this.Context = null;
		}
	}
}
