/*
 * Registers the Android layer's binding controllers, service implementations and per-view
 * extensions into a composition batch. Each registration supplies a factory lambda rather than an
 * instance. BundleHelper builds page view model bundles either as standalone bundles, as wrappers
 * over an Intent, or as native Android Bundles, each filled through a caller-supplied callback.
 */
using System;
using Android.Content;
using SolmeTix.Extended.Core;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using IExtention = SolmeTix.Extended.Core.IExtention;

namespace SolmeTix.Extended.Android;

public class SolmeTixExtendedAndroidModule : Module
{
    public override void RegisterServices(ICompositionBatch batch)
    {
        batch.RegisterController(() => new AndroidApplicationViewLifeCycleBinder());
        batch.RegisterController(() => new ExtendedPageVMWithBindableActivityBinder());
        batch.RegisterController(() => new ListFrameWithViewPagerBinder());
        batch.RegisterController(() => new BindableViewLinkerBindingController());
        batch.RegisterController(() => new FragmentParentController());
        batch.RegisterController(() => new ViewParentController());

        // The same type is registered again below as the activity-level INavigationManager
        // extension, through its own factory.
        batch.Register<IGlobalNavigationManager>(() => new ActivityNavigationManagerExtention());
        batch.Register<INavStylizationService>(() => new EmptyNavStylizationService());
        batch.Register<IToastService>(() => new ToastService());
        batch.Register<IApplicationManager>(() => new ApplicationManager());
        batch.Register<IViewFactory>(() => new AndroidViewFactory());

        // Extensions are registered per view kind: a general one, then fragment, dialog fragment
        // and activity ones, each mapping an interface to its implementation.
        batch.RegisterExtension<ISimpleInteractions, SimpleInteractionsManagerExtension>(false);
        batch.RegisterFragmentExtension<INavigationManager, FragmentNavigationManagerExtention>(false);
        batch.RegisterDialogFragmentExtension<INavigationManager, DialogFragmentNavigationManagerExtension>(false);
        batch.RegisterActivityExtension<INavigationManager, ActivityNavigationManagerExtention>(false);
    }
}

public static class BundleHelper
{
    /// <summary>
    /// A null callback yields null rather than an empty bundle, so callers can tell that no
    /// arguments were supplied.
    /// </summary>
    public static IPageVMBundle? CreateBundle(Action<IPageVMBundle>? inflateBundle)
    {
        if (inflateBundle == null)
        {
            return null;
        }

        IPageVMBundle bundle = PageHelper.CreateBundle();
        inflateBundle?.Invoke(bundle);
        return bundle;
    }

    /// <summary>
    /// Unlike the other helpers, a null callback still returns the intent wrapper, because the
    /// intent is always wrapped.
    /// </summary>
    public static IPageVMBundle SetupIntent(Intent intent, Action<IPageVMBundle> inflateBundle)
    {
        IPageVMBundle bundle = IntentHelper.Wrap(intent);
        inflateBundle?.Invoke(bundle);
        return bundle;
    }

    /// <summary>
    /// Fills a fresh Android Bundle through the AndroidPageVMBundle adapter and returns the native
    /// Bundle, not the adapter. A null callback returns null.
    /// </summary>
    public static global::Android.OS.Bundle? CreateAndroidBundle(Action<IPageVMBundle>? inflateBundle)
    {
        if (inflateBundle == null)
        {
            return null;
        }
        
        global::Android.OS.Bundle result = new global::Android.OS.Bundle();
        AndroidPageVMBundle bundle = new AndroidPageVMBundle(result);
        inflateBundle?.Invoke(bundle);
        return result;
    }
}
