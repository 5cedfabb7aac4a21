/*
 * Drives app-wide navigation on Android by mapping page view-model types to activities. Forward
 * navigation builds an Intent carrying the view-model type name. It starts that Intent from
 * BindableApplication.FirstAliveActivity, or from the application context with NewTask when none
 * is alive. Backward navigation looks up a target in BindableApplication.AliveActivities, finishes
 * every activity after it, and hands return arguments to the target's view model. Page arguments
 * always come from the caller's inflateBundle delegate through BundleHelper, and dialogs are shown
 * as dialog fragments on the current AppCompatActivity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using SolmeTix.Extended.Core;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ViewExtentionMethods;
using static AndroidX.Fragment.App.FragmentManager;

namespace SolmeTix.Extended.Android
{
	public class ActivityNavigationManagerExtention : ActivityExtention, IGlobalNavigationManager
	{
		public INavigationManager ExternalManager => null;

		/// <summary>
		/// Uses the navigation manager of the top fragment's view model only when the current view
		/// is a BindableActivity whose top fragment is a BindableFragment with a view model; in
		/// every other case it falls back to this instance.
		/// </summary>
		public INavigationManager CurrentManager => ((this.CurrentView as BindableActivity)?.GetTopFragment() as BindableFragment)?.ViewModel?.NavigationManager ?? this;

		/// <summary>
		/// Resolved through the service locator on each access; nothing is cached here.
		/// </summary>
		private INavStylizationService NavStylizationService => Service<INavStylizationService>.GetInstance();

		public ExtendedPageVM CurrentPageVM => (BindableApplication.FirstAliveActivity as BindableActivity)?.ViewModel;

		public object CurrentView => BindableApplication.FirstAliveActivity;

		public int ViewsCount => BindableApplication.AliveActivities.Count;

		public bool HasAnyView => CurrentView != null;

		public object FindView<T>(string vmTag = null) where T : ExtendedPageVM, new()
		{
			return this.FindActivity<T>(vmTag);
		}

		public void GoBack(Action<IPageVMBundle> inflateBundle = null, bool animated = true)
		{
			// Navigating back needs an alive activity, so with none this throws instead of doing
			// nothing.
			var activity = BindableApplication.FirstAliveActivity ?? throw new Exception("There is no any created Activities to ensure the navigation call");

			// An activity already finishing gets neither a result nor a second finish call.
			if (activity.IsFinishing)
				return;

			// Null when no inflateBundle was given, so the caller then receives no result extras
			// at all.
			var extras = this.CreateIntentBundle(inflateBundle);

			if (extras != null)
				activity.SetResult(Result.FirstUser, extras);

			activity.FinishAfterTransition();
		}

		public void GoBackTo<T>(string vmTag = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM
		{
			var target = this.FindActivity<T>(vmTag);

			// With no matching activity alive, ExistingInstance makes StartActivity reuse the
			// current activity when its view model is exactly T, and start a new T activity
			// otherwise.
			if (target == null)
			{
				this.StartActivity<T>(NavParams.ExistingInstance, null, inflateBundle, animated);

				return;
			}

			var instance = target.ViewModel as T;
			// Every activity above the target is finished, which brings the target back to the
			// top.
			var prevActivities = BindableApplication.GetActivitiesAfterOf(target);

			if (!prevActivities.IsNullOrEmpty())
			{
				for (int i = 0; i < prevActivities.Length; i++)
					prevActivities[i].FinishAfterTransition();
			}

			// A target matched only by ProvidedViewModelType may not have a T view model yet; then
			// only the activities above it are finished.
			if (instance == null)
				return;

			var destBundle = BundleHelper.CreateBundle(inflateBundle);


			// The bundle is built either way but delivered only when the caller supplied
			// arguments.
			if (inflateBundle != null)
			{
				instance.ReturnArguments(destBundle);
			}
		}

		public void GoBackToRoot(Action<IPageVMBundle> inflateBundle = null, bool animated = true)
		{
			// The root is the first entry of AliveActivities; if it is missing or not a
			// BindableActivity, the app is relaunched instead.
			var root = BindableApplication.AliveActivities.FirstOrDefault() as BindableActivity;
			if (root == null)
			{
				this.StartMainAndCloseCurrentActivity(inflateBundle, animated);

				return;
			}

			var prevActivities = BindableApplication.GetActivitiesAfterOf(root);
			var instance = root.ViewModel;

			if (!prevActivities.IsNullOrEmpty())
			{
				for (int i = 0; i < prevActivities.Length; i++)
				{
					prevActivities[i].FinishAfterTransition();
				}
			}

			if (instance == null)
				return;

			var destBundle = BundleHelper.CreateBundle(inflateBundle);

			if (inflateBundle != null)
			{
				instance.ReturnArguments(destBundle);
			}
		}

		public void GoBackToRootAndShowView<T>(bool addToBackStack, TransitionStyle transitionStyle = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true)
			where T : ExtendedPageVM, new()
		{
			var current = BindableApplication.FirstAliveActivity;
			var root = BindableApplication.AliveActivities.FirstOrDefault() as BindableActivity;

			if (root == null)
			{
				// With no bindable root, T is shown and the current activity finished, which
				// leaves T as the only screen from this flow.
				ShowView<T>(addToBackStack ? NavParams.AddToStack : default(NavParams), null, inflateBundle, animated);

				if (current != null && !current.IsFinishing)
					current.Finish();

				return;
			}

			var prevActivities = BindableApplication.GetActivitiesAfterOf(root);

			this.ShowView<T>(addToBackStack ? NavParams.AddToStack : default(NavParams), null, inflateBundle, animated);

			for (int i = 0; i < prevActivities.Length; i++)
			{
				// Activities already finishing are skipped so Finish is not called twice.
				if (!prevActivities[i].IsFinishing)
				{
					prevActivities[i].Finish();
				}
			}
		}

		void StartMainAndCloseCurrentActivity(Action<IPageVMBundle> inflateBundle = null, bool animated = true)
		{
			var current = BindableApplication.FirstAliveActivity;
			// Falls back to the application context when no activity is alive, so the launch
			// intent can still be resolved.
			var context = current ?? global::Android.App.Application.Context;
			// The package's launcher intent, so this restarts at the app's main entry activity.
			var intent = context.PackageManager.GetLaunchIntentForPackage(context.PackageName);

			BundleHelper.SetupIntent(intent, inflateBundle);

			// Clear any previous instance of this app and start a new one
			intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.ClearTask);

			if (!animated)
				intent.AddFlags(ActivityFlags.NoAnimation);

			context.StartActivity(intent);

			// Force current activity destruction if it still alive
			if (current == null)
				return;

			// Finished explicitly in addition to the ClearTask flag.
			current.Finish();
		}

		public void ShowView<T>(NavParams navParams = NavParams.AddToStack, TransitionStyle style = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true)
			where T : ExtendedPageVM, new()
		{
			this.StartActivity<T>(navParams, style, inflateBundle, animated);
		}

		void StartActivity<T>(NavParams navParams,
								TransitionStyle style,
								Action<IPageVMBundle> inflateBundle,
								bool animated = true) where T : ExtendedPageVM
		{
			var current = BindableApplication.FirstAliveActivity;
			// Resolves which activity class hosts pages of type T.
			var activityIntentType = AndroidPageHelper.FindPageActivityType<T>();
			var appContext = current ?? global::Android.App.Application.Context;

			var intent = new Intent(appContext, activityIntentType);
			var type = typeof(T);

			var bundle = BundleHelper.SetupIntent(intent, inflateBundle);

			var bindableCurrent = current as BindableActivity;
			// Reuse needs an exact type match, so a current view model of a subclass of T does not
			// count and a new activity is started.
			if (navParams.HasFlag(NavParams.ExistingInstance) && bindableCurrent != null
				&& bindableCurrent.ViewModel?.GetType() == type)
			{
				bindableCurrent.ViewModel.PassArguments(bundle);
				return;
			}

			if (navParams.HasFlag(NavParams.ClearStackAndCreate))
				intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);

			// Any flags value without AddToStack, including default(NavParams), keeps the new
			// activity out of history.
			if (!navParams.HasFlag(NavParams.AddToStack))
				intent.AddFlags(ActivityFlags.NoHistory);

			if (!animated)
				intent.AddFlags(ActivityFlags.NoAnimation);

			// The started BindableActivity can read which view model to use under
			// ProvidedViewModelTypeKey.
			intent.PutExtra(BindableActivity.ProvidedViewModelTypeKey, type.AssemblyQualifiedName);

			Bundle options = new Bundle();

			if (style != null)
				this.NavStylizationService.StylizeActivityAppearance(current, style, intent, options);

			// Starting from a non-activity context needs NewTask; StartActivityForResult is only
			// possible from an activity.
			if (current == null)
				global::Android.App.Application.Context.StartActivity(intent.AddFlags(ActivityFlags.NewTask));
			else
			{
				// Masking keeps the code non-negative and within 16 bits; for example a hash of
				// 0x12345678 gives 0x5678.
				var requestCode = typeof(T).AssemblyQualifiedName.GetHashCode() & 0xffff;

				current.StartActivityForResult(intent, requestCode, options);
			}
		}

		/// <summary>
		/// Requires an AppCompatActivity, because the dialog is shown through its
		/// SupportFragmentManager; it throws otherwise.
		/// </summary>
		public void ShowDialogView<T>(TransitionStyle transitionStyle = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true)
			where T : ExtendedPageVM, new()
		{
			var current = BindableApplication.FirstAliveActivity as AndroidX.AppCompat.App.AppCompatActivity ?? throw new Exception("There is no any created Activities (global::Android.Support.V7.App.AppCompatActivity) to ensure the navigation call");

			var dialog = (AndroidPageHelper.InstantiateDialogFragment<T>() as BindableDialogFragment<T>) ?? new BindableDialogFragment<T>();

			dialog.Arguments = BundleHelper.CreateAndroidBundle(inflateBundle);

			dialog.SetStyle(AndroidX.Fragment.App.DialogFragment.StyleNoTitle, Resource.Style.Theme_AppCompat_Dialog);
			dialog.ShowsDialog = true;
			dialog.Cancelable = true;

			if (transitionStyle != null)
				this.NavStylizationService.StylizeDialogFragmentAppearance(current, transitionStyle, dialog);

			dialog.Show(current.SupportFragmentManager, SolmeTix.Extended.Core.PageHelper.GetPageViewModelName<T>());
		}

		public void GoBackAndShowView<T>(bool addToBackStack, TransitionStyle transitionStyle = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true)
			where T : ExtendedPageVM, new()
		{
			var activity = BindableApplication.FirstAliveActivity;
			// The current screen is finished below, so it is never reused for T.
			this.ShowView<T>(addToBackStack ? NavParams.AddToStack : default(NavParams), transitionStyle, inflateBundle, animated);

			if (activity != null && activity.IsFinishing)
				return;

			activity?.Finish();
		}

		public void GoBackToAndShowView<BACK_TYPE, NEW_PAGE_TYPE>(bool addToBackStack, TransitionStyle transitionStyle = null, string vmTag = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true)
			where BACK_TYPE : ExtendedPageVM
			where NEW_PAGE_TYPE : ExtendedPageVM, new()
		{
			var current = BindableApplication.FirstAliveActivity;
			var target = this.FindActivity<BACK_TYPE>(vmTag);

			if (target == null)
			{
				// With no target alive, the new page is started and the current screen closed.
				this.StartActivity<NEW_PAGE_TYPE>(addToBackStack ? NavParams.AddToStack : default(NavParams), null, inflateBundle, animated);

				if (current != null && !current.IsFinishing)
					current.Finish();

				return;
			}

			var prevActivities = BindableApplication.GetActivitiesAfterOf(target);

			// A current screen above the target is finished below, so only the target itself may be
			// reused.
			this.StartActivity<NEW_PAGE_TYPE>(addToBackStack ? NavParams.AddToStack : prevActivities.Contains(current) ? default(NavParams) : NavParams.ExistingInstance, null, inflateBundle, animated);

			for (int i = 0; i < prevActivities.Length; i++)
			{
				// Activities already finishing are skipped so Finish is not called twice.
				if (!prevActivities[i].IsFinishing)
				{
					prevActivities[i].Finish();
				}
			}
		}

		public void Close(Action<IPageVMBundle> inflateBundle = null)
		{
			// Finishes BindableApplication.CurrentActivity and removes its task; with no current
			// activity nothing happens.
			BindableApplication.CurrentActivity?.FinishAndRemoveTask();
		}

		/// <summary>
		/// Scans from the last alive activity back to the first, so the most recent match wins.
		/// </summary>
		BindableActivity FindActivity<T>(string vmTag) where T : ExtendedPageVM
		{
			var all = BindableApplication.AliveActivities;

			var neededType = typeof(T);
			// A null, empty or whitespace tag matches any instance.
			var isAnyTag = string.IsNullOrWhiteSpace(vmTag);

			if (isAnyTag)
			{
				for (int i = all.Count - 1; i >= 0; i--)
				{
					var activity = all[i] as BindableActivity;

					if (activity == null)
						continue;

					// Untagged lookup also matches activities whose view model is not created yet,
					// through the type they were started with.
					if (activity.ViewModel is T || activity.ProvidedViewModelType == neededType)
					{
						return activity;
					}
				}

				return null;
			}
			else
			{
				for (int i = all.Count - 1; i >= 0; i--)
				{
					var activity = all[i] as BindableActivity;

					if (activity == null)
						continue;

					// Tagged lookup needs a live view model of type T, including subclasses, whose
					// Tag is equal to vmTag.
					if (activity.ViewModel is T)
					{
						if (activity.ViewModel?.Tag == vmTag)
							return activity;
					}
				}

				return null;
			}
		}

		public void ShowViews(ShowInfo[] viewInfos, NavParams navParams = NavParams.AddToStack, TransitionStyle style = null, bool animated = true)
		{
			// An empty or null array throws instead of doing nothing.
			if (viewInfos.IsNullOrEmpty())
				throw new Exception("Using ShowViews without at least one element in viewInfos array no makes sense");

			var activity = BindableApplication.FirstAliveActivity;
			// One options bundle is shared by all intents, so stylizing each intent writes into
			// the same bundle.
			var options = new Bundle();
			var intents = viewInfos.Select((x, i) =>
			{
				var action = x.InflateBundleAction;
				var type = x.ViewModelType;
				var intent = new Intent(global::Android.App.Application.Context, AndroidPageHelper.FindPageActivityType(type));
				var bundle = BundleHelper.SetupIntent(intent, action);

				// Only the first intent clears the task, so the pages after it stack above it.
				if (navParams.HasFlag(NavParams.ClearStackAndCreate) && i == 0)
					intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);

				if (!navParams.HasFlag(NavParams.AddToStack))
					intent.AddFlags(ActivityFlags.NoHistory);

				if (!animated)
					intent.AddFlags(ActivityFlags.NoAnimation);

				intent.PutExtra(BindableActivity.ProvidedViewModelTypeKey, type.AssemblyQualifiedName);

				if (style != null)
					this.NavStylizationService.StylizeActivityAppearance(activity, style, intent, options);

				return intent;
			}).ToArray();

			if (activity == null)
			{
				// Only the first intent needs NewTask when the activities are started from the
				// application context.
				intents[0].AddFlags(ActivityFlags.NewTask);
				global::Android.App.Application.Context.StartActivities(intents, options);
			}
			else
				activity.StartActivities(intents, options);
		}

		Intent CreateIntentBundle(Action<IPageVMBundle> inflateBundle)
		{
			// Returns null without a delegate, which GoBack reads as "set no result".
			if (inflateBundle == null)
				return null;

			var intent = new Intent();

			BundleHelper.SetupIntent(intent, inflateBundle);

			return intent;
		}
	}
}
