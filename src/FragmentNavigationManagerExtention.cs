/*
 * Navigates between pages inside a fragment's container by running `FragmentManager` transactions.
 * Each page is a `BindableFragment` created for a view-model type and tagged with that type's
 * view-model name. The same name labels its back stack entry, which is how `GoBackTo`,
 * `GoBackToAndShowView` and `FindView` locate pages. Forward methods flush pending transactions,
 * build one transaction that adds the new fragment, optionally hides or removes the current one,
 * records a back stack entry, applies an optional transition style and commits allowing state
 * loss. Back methods pop entries and then pass a result bundle to the page that ends up shown.
 * Every method that adds pages throws when the container is a `ViewPager`.
 */
using System;
using System.Linq;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public class FragmentNavigationManagerExtention : FragmentExtension, INavigationManager
{
    /// <summary>
    /// Nested fragments navigate inside the parent's child manager; a top-level fragment falls back
    /// to its host activity's manager, bindable or not.
    /// </summary>
    private FragmentManager FragmentManager => Fragment.ParentFragment?.ChildFragmentManager
        ?? Fragment.Activity.SupportFragmentManager;

    /// <summary>
    /// The fragment now occupying this fragment's container, or null when the container is empty or
    /// holds a non-bindable fragment.
    /// </summary>
    private BindableFragment PresentedFragment
    {
        get
        {
            var containerId = Fragment.Container.Id;

            var fragmentManager = FragmentManager;

            return fragmentManager.FindFragmentById(containerId) as BindableFragment;
        }
    }

    private INavStylizationService NavStylizationService => Service<INavStylizationService>.GetInstance();

    /// <summary>
    /// Delegates outward: to the parent bindable fragment's view model seen as a navigation
    /// manager, or to the global manager for a fragment with no bindable parent.
    /// </summary>
    public INavigationManager ExternalManager
    {
        get
        {
            if (!(Fragment.ParentFragment is BindableFragment fragment))
            {
                return Service<IGlobalNavigationManager>.GetInstance();
            }

            return fragment.ViewModel.As<INavigationManager>();
        }
    }

    public ExtendedPageVM CurrentPageVM => PresentedFragment?.ViewModel;

    public object CurrentView => PresentedFragment;

    /// <summary>
    /// Counts back stack entries only, so a root page added without an entry is not counted.
    /// </summary>
    public int ViewsCount => FragmentManager.BackStackEntryCount;

    public bool HasAnyView => CurrentView != null;

    public void ShowView<T>(
        NavParams navParams = NavParams.OnCloseCurrent,
        TransitionStyle style = null,
        Action<IPageVMBundle> inflateBundle = null,
        bool animated = true)
        where T : ExtendedPageVM, new()
    {
        var containerId = Fragment.Container.Id;

        if (Fragment.Container is ViewPager)
        {
            throw new Exception(
                "You can not call ShowView in Fragment based on ViewPager. Use GlobalNavigationManager or create Fragment internal navigation by attribute local:NavigationManager.");
        }

        var fragmentManager = FragmentManager;
        var fragment = fragmentManager.FindFragmentById(containerId) as BindableFragment;

        // fragment is null when the container is empty or holds a non-bindable fragment.
        if (navParams.HasFlag(NavParams.NotOpenTwice) &&
            fragment?.ViewModel.GetType() == typeof(T))
        {
            return;
        }
        
        // Applies any queued transactions first, so this transaction is built on an up-to-date
        // fragment list.
        fragmentManager.ExecutePendingTransactions();

        var transaction = fragmentManager.BeginTransaction();

        var newFragment = AndroidPageHelper.InstantiatePageFragment<T>();
        newFragment.Arguments = BundleHelper.CreateAndroidBundle(inflateBundle);
        
        var vmName = PageHelper.GetPageViewModelName<T>();
        // The tag is the view-model name, which `FindView` and `GoBackTo` later search for.
        transaction.Add(containerId, newFragment, vmName);
        
        if (fragment != null)
        {
            // The old page is hidden, not removed, so popping this entry shows it again with its
            // state intact.
            transaction.Hide(fragment);
        }
        
        if (navParams.HasFlag(NavParams.Off_OnCloseCurrent))
        {
            // The pop is queued before this transaction's commit, so it runs first and drops the
            // current entry before the new page is added.
            fragmentManager.PopBackStack();
        }

        if (navParams.HasFlag(NavParams.OnCloseCurrent))
        {
            // The back stack entry is named with the view-model name, which `GoBackTo` pops by.
            transaction.AddToBackStack(vmName);
        }
                
        if (style != null)
        {
            NavStylizationService.StylizeFragmentTransaction(Activity, style, fragment, transaction);
        }

        // Commits even after the activity has saved its state; such a commit is not kept in the
        // saved state.
        transaction.CommitAllowingStateLoss();
    }

    public void GoBack(Action<IPageVMBundle> inflateBundle = null, bool animated = true)
    {
        var fragmentManager = FragmentManager;
        
        // With no back stack entries there is nothing to pop, so no bundle is returned either.
        if (fragmentManager.BackStackEntryCount <= 0)
        {
            return;
        }
        
        var currentFragment = PresentedFragment;

        // The page below the current one is its predecessor in the manager's fragment list; for
        // fragments [A, B, C] with C shown, index 2 gives B.
        var currentFragmentIndex = FragmentManager.Fragments.IndexOf(currentFragment);

        // Index 0 means no page is below the current one, and -1 means it is not in the list; both
        // cases stop here.
        if (currentFragmentIndex <= 0)
        {
            return;
        }

        // The cast throws if the previous fragment is not bindable.
        var previousFragment = (BindableFragment)FragmentManager.Fragments[currentFragmentIndex - 1];
        
        fragmentManager.PopBackStack();

        // The pop is only queued, so the revealed fragment is passed explicitly rather than looked
        // up again.
        ReturnBundleToCurrentFragment(inflateBundle, previousFragment);
    }

    public void GoBackTo<T>(string vmTag = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true)
        where T : ExtendedPageVM
    {
        var fragmentManager = FragmentManager;
        
        if (fragmentManager.BackStackEntryCount <= 0)
        {
            return;
        }
        
        var vmName = vmTag ?? PageHelper.GetPageViewModelName<T>();

        // The cast throws for a tagged fragment that is not bindable; a missing tag gives null and
        // stops below.
        var fragment = (BindableFragment)fragmentManager.FindFragmentByTag(vmName);

        if (fragment == null)
        {
            return;
        }

        // Flag 0 pops every entry above the named one and leaves that entry on top; for A, B, C
        // going back to A leaves A.
        fragmentManager.PopBackStack(vmName, 0);

        ReturnBundleToCurrentFragment(inflateBundle, fragment);
    }
    
    public object FindView<T>(string tag = null) where T : ExtendedPageVM, new()
    {
        // Without a tag, the page is looked up by its type's view-model name, the default tag
        // `ShowView` uses.
        if (tag.IsNullOrWhiteSpace())
        {
            return FragmentManager.FindFragmentByTag(PageHelper.GetPageViewModelName<T>());
        }

        return FragmentManager.FindFragmentByTag(tag);
    }

    public void GoBackToRoot(Action<IPageVMBundle> inflateBundle = null, bool animated = true)
    {
        var fragmentManager = FragmentManager;
        
        if (fragmentManager.BackStackEntryCount <= 0)
        {
            return;
        }

        // A null name with the inclusive flag pops every entry, leaving only pages added without
        // one.
        fragmentManager.PopBackStack(null, FragmentManager.PopBackStackInclusive);

        // The root is taken as the first fragment in the manager's list; the cast throws if it is
        // not bindable.
        var rootFragment = (BindableFragment)fragmentManager.Fragments.FirstOrDefault();

        ReturnBundleToCurrentFragment(inflateBundle, rootFragment);
    }

    public void GoBackToRootAndShowView<T>(
        bool addToBackStack, 
        TransitionStyle transitionStyle = null,
        Action<IPageVMBundle> inflateBundle = null, 
        bool animated = true) where T : ExtendedPageVM, new()
    {
        var containerId = Fragment.Container.Id;

        if (Fragment.Container is ViewPager)
        {
            throw new Exception(
                "You can not call GoBackToRootAndShowView in Fragment based on ViewPager. Use GlobalNavigationManager or create Fragment internal navigation by attribute local:NavigationManager.");
        }

        var manager = FragmentManager;

        manager.ExecutePendingTransactions();

        // The immediate pop empties the back stack before the new transaction is built.
        manager.PopBackStackImmediate(null, FragmentManager.PopBackStackInclusive);
        
        var transaction = manager.BeginTransaction();
        
        var newFragment = AndroidPageHelper.InstantiatePageFragment<T>();
        newFragment.Arguments = BundleHelper.CreateAndroidBundle(inflateBundle);

        var vmName = PageHelper.GetPageViewModelName<T>();
        transaction.Add(containerId, newFragment, vmName);
        
        if (addToBackStack)
        {
            transaction.AddToBackStack(vmName);
        }

        if (transitionStyle != null)
        {
            // Read after the pop, so the style sees the fragment left in the container, not the
            // one that was on top.
            NavStylizationService.StylizeFragmentTransaction(Activity, transitionStyle, PresentedFragment, transaction);
        }

        transaction.CommitAllowingStateLoss();
    }

    public void GoBackAndShowView<T>(
        bool addToBackStack,
        TransitionStyle style = null,
        Action<IPageVMBundle> inflateBundle = null, 
        bool animated = true) where T : ExtendedPageVM, new()
    {
        var containerId = Fragment.Container.Id;

        if (Fragment.Container is ViewPager)
        {
            throw new Exception(
                "You can not call GoBackAndShowView in Fragment based on ViewPager. Use GlobalNavigationManager or create Fragment internal navigation by attribute local:NavigationManager.");
        }
        
        var manager = FragmentManager;

        // Found before flushing pending transactions, like `ShowView` does.
        var currentFragment = manager.FindFragmentById(containerId) as BindableFragment;

        FragmentManager.ExecutePendingTransactions();

        var transaction = manager.BeginTransaction();

        if (currentFragment != null) 
        {
            // Removed inside the same transaction as the add, so the swap happens in one commit
            // and no back stack entry is popped.
            transaction.Remove(currentFragment);
        }

        var newFragment = AndroidPageHelper.InstantiatePageFragment<T>();
        newFragment.Arguments = BundleHelper.CreateAndroidBundle(inflateBundle);

        var vmName = PageHelper.GetPageViewModelName<T>();
        transaction.Add(containerId, newFragment, vmName);
        
        if (addToBackStack)
        {
            transaction.AddToBackStack(vmName);
        }

        if (style != null)
        {
            NavStylizationService.StylizeFragmentTransaction(Activity, style, currentFragment, transaction);
        }

        transaction.CommitAllowingStateLoss();
    }

    public void GoBackToAndShowView<BACK_TYPE, NEW_PAGE_TYPE>(
        bool addToBackStack, 
        TransitionStyle style = null,
        string vmTag = null, 
        Action<IPageVMBundle> inflateBundle = null, 
        bool animated = true)
        where BACK_TYPE : ExtendedPageVM
        where NEW_PAGE_TYPE : ExtendedPageVM, new()
    {
        var containerId = Fragment.Container.Id;

        if (Fragment.Container is ViewPager)
        {
            throw new Exception(
                "You can not call GoBackToAndShowView in Fragment based on ViewPager. Use GlobalNavigationManager or create Fragment internal navigation by attribute local:NavigationManager.");
        }

        var manager = FragmentManager;

        manager.ExecutePendingTransactions();

        var tag = vmTag ?? PageHelper.GetPageViewModelName<BACK_TYPE>();

        // Inclusive pop also removes the named entry; for A, B, C going back to B leaves A, and
        // the new page goes on top of it.
        manager.PopBackStackImmediate(tag, FragmentManager.PopBackStackInclusive);

        var transaction = manager.BeginTransaction();
        
        var newFragment = AndroidPageHelper.InstantiatePageFragment<NEW_PAGE_TYPE>();
        newFragment.Arguments = BundleHelper.CreateAndroidBundle(inflateBundle);

        var vmName = PageHelper.GetPageViewModelName<NEW_PAGE_TYPE>();
        transaction.Add(containerId, newFragment, vmName);
        
        if (addToBackStack)
        {
            transaction.AddToBackStack(vmName);
        }

        if (style != null)
        {
            NavStylizationService.StylizeFragmentTransaction(Activity, style, PresentedFragment, transaction);
        }

        transaction.CommitAllowingStateLoss();
    }

    public void Close(Action<IPageVMBundle> inflateBundle = null)
    {
        if (Fragment.Container is ViewPager)
        {
            throw new Exception(
                "You can not call Close in Fragment based on ViewPager. Use GlobalNavigationManager or create Fragment internal navigation by attribute local:NavigationManager.");
        }

        // Close works one level up: it pops in the child manager of the parent's parent, which
        // holds this fragment's parent page.
        var fragment = Fragment.ParentFragment as BindableFragment;

        var parent = fragment?.ParentFragment?.ChildFragmentManager;

        if (parent == null)
        {
            return;
        }

        if (parent.BackStackEntryCount > 0)
        {
            // The pop runs at once, so the lookup below finds the page revealed rather than the one
            // being closed.
            parent.PopBackStackImmediate();
        }

        // `fragment` is non-null here, because a null parent already ended the method through a
        // null `parent`.
        var id = fragment.Container.Id;

        var parentFragment = parent.FindFragmentById(id) as BindableFragment;

        // With no page left in the container or no result to build, nothing is returned.
        if (parentFragment == null || inflateBundle == null)
        {
            return;
        }

        var bundle = PageHelper.CreateBundle();
        inflateBundle(bundle);
        parentFragment.ViewModel?.ReturnArguments(bundle);
    }
    
    private void ReturnBundleToCurrentFragment(
        Action<IPageVMBundle> inflateBundle, 
        BindableFragment fragment)
    {
        // An explicit fragment wins; otherwise the page currently in the container receives the
        // result.
        var presentedFragment = fragment ?? PresentedFragment;
        
        if (presentedFragment == null)
        {
            return;
        }

        var vm = presentedFragment.ViewModel;
        
        if (vm == null)
        {
            return;
        }

        var bundle = BundleHelper.CreateBundle(inflateBundle);

        // A null `inflateBundle` means there is no result, so the view model is not told anything.
        if (inflateBundle != null)
        {
            vm.ReturnArguments(bundle);
        }
    }
    
    public void ShowViews(ShowInfo[] viewInfos, NavParams navParams = NavParams.OnCloseCurrent, TransitionStyle style = null, bool animated = true)
    {
        // An empty or null list is an error rather than a no-op.
        if (viewInfos.IsNullOrEmpty())
        {
            throw new Exception("Using ShowViews without at least one element in viewInfos array no makes sense");
        }
        
        var containerId = Fragment.Container.Id;

        if (Fragment.Container is ViewPager)
        {
            throw new Exception(
                "You can not call ShowView in Fragment based on ViewPager. Use GlobalNavigationManager or create Fragment internal navigation by attribute local:NavigationManager.");
        }
        
        var fragmentManager = FragmentManager;
        var currentFragment = fragmentManager.FindFragmentById(containerId) as BindableFragment;

        fragmentManager.ExecutePendingTransactions();

        var transaction = fragmentManager.BeginTransaction();

        // Queued before any of the commits below, so the current entry is dropped before the new
        // pages are added.
        if (navParams.HasFlag(NavParams.Off_OnCloseCurrent))
        {
            fragmentManager.PopBackStack();
        }
        
        // Each page goes into a transaction of its own (one transaction makes one back stack
        // entry), so each gets its own entry and going back pops them one by one in reverse order.
        for (int i = 0; i < viewInfos.Length; i++)
        {
            var viewModelType = viewInfos[i].ViewModelType;
            var inflateAction = viewInfos[i].InflateBundleAction;
            
            var newFragment = AndroidPageHelper.InstantiatePageFragment(viewModelType);
            newFragment.Arguments = BundleHelper.CreateAndroidBundle(inflateAction);

            var vmName = PageHelper.GetPageViewModelName(viewModelType);
            transaction.Add(containerId, newFragment, vmName);

            if (navParams.HasFlag(NavParams.OnCloseCurrent))
            {
                transaction.AddToBackStack(vmName);
            }

            // Every page but the last is committed here, and a fresh transaction is started for
            // the next page.
            if (i < viewInfos.Length - 1)
            {
                transaction.CommitAllowingStateLoss();
                transaction = fragmentManager.BeginTransaction();
            }
        }
        
        // Only the last page's transaction gets the transition style; earlier pages appear without
        // it.
        if (style != null)
        {
            NavStylizationService.StylizeFragmentTransaction(Activity, style, currentFragment, transaction);
        }

        transaction.CommitAllowingStateLoss();
    }
}
