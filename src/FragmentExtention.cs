/*
 * Fragment-only counterpart of AndroidExtention: OnExtended stores the fragment, its activity and
 * its context for subclasses, and CleanUp releases them.
 */
using Android.Content;
using SolmeTix.Extended.Core;
namespace SolmeTix.Extended.Android
{
	public abstract class FragmentExtention : IFragmentExtention
	{
		protected BindableActivity Activity { get; private set; }
		protected BindableFragment Fragment { get; private set; }
		protected global::Android.Content.Context Context { get; private set; }
		public virtual void OnExtended (BindableFragment view, SolmeTix.Extended.Core.ExtendedPageVM viewModel)
		{
			this.Fragment = view;
			// This stays null when the host activity is not a BindableActivity.
			this.Activity = view.Activity as BindableActivity;
			this.Context = view.Activity;
		}
		public virtual void CleanUp ()
		{
			this.Activity = null;
			this.Fragment = null;
			this.Context = null;
		}
	}
}
