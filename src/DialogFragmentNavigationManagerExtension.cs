/*
 * Serves as the navigation manager for a dialog fragment, limited to going back and looking up
 * views. It works on the parent fragment's child fragment manager when the dialog is nested, and
 * otherwise on the activity's support fragment manager. The presented fragment is the one found
 * under the dialog's own id. Each back method dismisses that fragment, pops the back stack if it
 * needs to, and then hands a result bundle to the activity's view model. Every method that opens a
 * view throws and points the caller to the global manager.
 */
using System;
using AndroidX.Fragment.App;
using SolmeTix.Extended.Core;
using PopBackStackFlags = global::Android.App.PopBackStackFlags;

namespace SolmeTix.Extended.Android
{
	public class DialogFragmentNavigationManagerExtension : DialogFragmentExtension, INavigationManager
	{
		/// <summary>
		/// Because of the null-conditional, the activity's manager is used whenever the dialog has
		/// no parent fragment.
		/// </summary>
		private FragmentManager FragmentManager
			=> DialogFragment.ParentFragment?.ChildFragmentManager ?? DialogFragment.Activity.SupportFragmentManager;

        private BindableDialogFragment PresentedFragment
        {
            get
            {
				// The as-cast gives null when the fragment under this id is not a
				// BindableDialogFragment.
				return FragmentManager.FindFragmentById(DialogFragment.Id) as BindableDialogFragment;
            }
        }

        #region INavigationManager

        public INavigationManager ExternalManager
        {
            get
            {
                // This also matches when there is no parent at all, so any dialog without a
                // bindable parent falls back to the global navigation manager service.
                if (DialogFragment.ParentFragment is not BindableDialogFragment parentFragment)
                {
                    return Service<IGlobalNavigationManager>.GetInstance();
                }

                return parentFragment.ViewModel.As<INavigationManager>();
            }
        }

		public ExtendedPageVM? CurrentPageVM => PresentedFragment?.ViewModel;

        public object? CurrentView => PresentedFragment;
       
		/// <summary>
		/// This counts back stack entries, not fragments, so it can be zero while HasAnyView is
		/// true.
		/// </summary>
		public int ViewsCount => FragmentManager.BackStackEntryCount;

		/// <summary>
		/// This is true only when the id lookup finds a BindableDialogFragment.
		/// </summary>
		public bool HasAnyView => CurrentView != null;

		public void ShowView<T>(NavParams navParams = NavParams.SetAndPreserve, TransitionStyle? style = null, Action<IPageVMBundle>? inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new()
		{
            throw new Exception("You can not call ShowView in DialogFragment. Use GlobalNavigationManager");
        }

		public void GoBack(Action<IPageVMBundle>? inflateBundle = null, bool animated = true)
        {
            // The guard checks the fragment list, not the back stack. When it is empty, nothing is
            // dismissed and no bundle is returned.
            if (FragmentManager.Fragments.Count > 0)
            {
                PresentedFragment.Dismiss();
                // This runs after the dismiss, so the bundle reaches the activity's view model
                // once the dialog is closing.
                ReturnBundleToCurrentActivity(inflateBundle);
            }
        }

        public void GoBackTo<T>(string? vmTag = null, Action<IPageVMBundle>? inflateBundle = null, bool animated = true) where T : ExtendedPageVM
		{
			var fragmentManager = FragmentManager;
            if (fragmentManager.BackStackEntryCount > 0)
            {
                PresentedFragment.Dismiss();
                // The inclusive flag also pops the matched entry itself. With a null vmTag, the
                // entry name comes from PageHelper for T.
                fragmentManager.PopBackStack(vmTag ?? PageHelper.GetPageViewModelName<T>(), (int)PopBackStackFlags.Inclusive);
                ReturnBundleToCurrentActivity(inflateBundle);
            }
        }

		public object? FindView<T>(string? tag = null) where T : ExtendedPageVM, new()
		{
			// A null, empty or whitespace tag falls back to T's page view model name.
			if (tag.IsNullOrWhiteSpace())
			{
				return FragmentManager.FindFragmentByTag(PageHelper.GetPageViewModelName<T>());
			}

			return FragmentManager.FindFragmentByTag(tag);
		}

		public void GoBackToRoot(Action<IPageVMBundle>? inflateBundle = null, bool animated = true)
		{
			var fragmentManager = FragmentManager;
			if (fragmentManager.BackStackEntryCount > 0)
			{
				PresentedFragment.Dismiss();
                // A null name together with the inclusive flag pops every entry on the back stack.
                fragmentManager.PopBackStack(null, (int)PopBackStackFlags.Inclusive);
                ReturnBundleToCurrentActivity(inflateBundle);
            }
		}

		public void GoBackToRootAndShowView<T>(bool addToBackStack, TransitionStyle? transitionStyle = null, Action<IPageVMBundle>? inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new()
		{
			throw new Exception("You can not call GoBackToRootAndShowView in DialogFragment. Use GlobalNavigationManager");
		}

		public void GoBackAndShowView<T>(bool addToBackStack, TransitionStyle? style = null, Action<IPageVMBundle>? inflateBundle = null, bool animated = true) where T : ExtendedPageVM, new()
		{
			throw new Exception("You can not call GoBackAndShowView in DialogFragment. Use GlobalNavigationManager");
		}

		public void GoBackToAndShowView<BACK_TYPE, NEW_PAGE_TYPE>(bool addToBackStack, TransitionStyle? style = null, string? vmTag = null, Action<IPageVMBundle>? inflateBundle = null, bool animated = true) where BACK_TYPE : ExtendedPageVM where NEW_PAGE_TYPE : ExtendedPageVM, new()
		{
			throw new Exception("You can not call GoBackToAndShowView in DialogFragment. Use GlobalNavigationManager");
        }

		public void Close(Action<IPageVMBundle>? inflateBundle = null)
		{
            throw new Exception("You can not call Close in DialogFragment. Use GlobalNavigationManager");
        }

        private void ReturnBundleToCurrentActivity(Action<IPageVMBundle>? inflateBundle)
        {
			// This returns quietly when there is no activity or view model, so a back call still
			// succeeds without delivering results.
			var activity = Activity;
			if (activity is null)
            {
                return;
            }

			var viewModel = activity.ViewModel;
			if (viewModel is null)
			{
				return;
			}
			
			// The bundle is built even when inflateBundle is null, but it is only passed to
			// ReturnArguments when a callback was given.
			var bundle = BundleHelper.CreateBundle(inflateBundle);
            if (inflateBundle != null)
            {
                viewModel.ReturnArguments(bundle);
            }
        }

        public void ShowViews(ShowInfo[] viewInfos, NavParams navParams = NavParams.SetAndPreserve, TransitionStyle? style = null, bool animated = true)
        {
            throw new Exception("You can not call ShowViews in DialogFragment. Use GlobalNavigationManager");
        }

        #endregion

        /// <summary>
        /// The service is looked up again on every access rather than cached.
        /// </summary>
        private INavStylizationService NavStylizationService => Service<INavStylizationService>.GetInstance();
    }
}
