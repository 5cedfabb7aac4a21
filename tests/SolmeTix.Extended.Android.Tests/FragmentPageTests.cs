/*
 * Drives fragment-based pages on a simulated device. A host activity puts a first FragPageVM page
 * into its container; tests then navigate through each page's navigation manager and run pending
 * work so fragment transactions finish before asserting. The page view models record the
 * arguments, returns, saved state and pause or resume calls they receive, which the tests read
 * back. Covered are binding, recreation, view model swaps, dialogs, stacked and nested navigation,
 * plain hosts, and the calls refused inside view pagers and dialog fragments.
 */
using System;
using Android.App;
using Android.Host;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using ExampleApp;
using SolmeTix;
using SolmeTix.Extended.Android;
using SolmeTix.Extended.Core;
using Xunit;

namespace ExtendedAndroidTests;

/// <summary>
/// Page of the host activity; dialogs that go back hand their arguments to it, and they are stored
/// in Returned.
/// </summary>
public class FragHostPageVM : ExtendedPageVM
{
    public ListFrame<ExtendedPageVM> Pages { get; } = new ListFrame<ExtendedPageVM>();
    public IPageVMBundle Returned;
    public override void ReturnArguments(IPageVMBundle args) => Returned = args;
}

// Its layout page_fraghost has the container frag_container; the first page goes there.
public class FragHostActivity : BindableActivity<FragHostPageVM>
{
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // Only on first creation: after a recreate, the fragment manager restores the page itself,
        // and adding another would put a second page in the container.
        if (savedInstanceState == null)
            SupportFragmentManager.BeginTransaction().Add(FragmentPageTests.Id("frag_container"), AndroidPageHelper.InstantiatePageFragment<FragPageVM>()).Commit();
    }
}

public class FragPageVM : ExtendedPageVM
{
    public TextFrame Text { get; } = new TextFrame();
    public IPageVMBundle Passed, Returned;
    public bool PassedUnbound;
    public int Pauses, Resumes;
    /// <summary>
    /// PassedUnbound records whether the arguments arrived before a navigation manager was
    /// attached.
    /// </summary>
    public override void PassArguments(IPageVMBundle args) => (Passed, PassedUnbound) = (args, NavigationManager == null);
    public override void ReturnArguments(IPageVMBundle args) => Returned = args;
    /// <summary>
    /// Text is kept under T across a recreate and restored from there.
    /// </summary>
    public override void SaveState(IPageVMBundle state) => state.SetString("T", Text.Text);
    public override void RestoreState(IPageVMBundle state) => Text.Text = state.GetString("T");
    public override void OnPause() => Pauses++;
    public override void OnResume() => Resumes++;
}

// The app's own fragment for FragPageVM, found by name.
public class FragFragment : BindableFragment<FragPageVM> { }

public class FragmentPageTests : DeviceTest
{
    /// <summary>
    /// Looks up a resource ID by name in the id type; a name that is not found gives 0.
    /// </summary>
    public static int Id(string name) => Application.Context.Resources.GetIdentifier(name, "id", null);
    static FragHostActivity Host => (FragHostActivity)Device.TopActivity;
    static FragmentManager Fm => Host.SupportFragmentManager;
    /// <summary>
    /// The fragment now shown in the container, which is the top page of the host's stack.
    /// </summary>
    static BindableFragment Top => (BindableFragment)Fm.FindFragmentById(Id("frag_container"));

    static FragFragment Start()
    {
        StartApp(typeof(FragHostActivity));
        return Assert.IsType<FragFragment>(Top);
    }

    /// <summary>
    /// Pending work runs right after the call, so the fragment transactions it queues have finished
    /// before the caller asserts.
    /// </summary>
    static void Go(BindableFragment page, Action<INavigationManager> call)
    {
        call(page.ViewModel.NavigationManager);
        Device.RunPending();
    }

    /// <summary>
    /// Adds a fresh page into the frag_inner container of the parent page's child fragment manager,
    /// making a nested navigation level.
    /// </summary>
    static FragFragment AddChild(BindableFragment parent)
    {
        var page = (FragFragment)AndroidPageHelper.InstantiatePageFragment<FragPageVM>();
        parent.ChildFragmentManager.BeginTransaction().Add(Id("frag_inner"), page).Commit();
        Device.RunPending();
        return page;
    }

    /// <summary>
    /// Dialogs open through the global navigation manager and are tagged with the page view model
    /// name, so DetailsPageVM gives Details.
    /// </summary>
    static BindableDialogFragment ShowDialog<T>(Action<IPageVMBundle> args = null) where T : ExtendedPageVM, new()
    {
        Service<IGlobalNavigationManager>.GetInstance().ShowDialogView<T>(inflateBundle: args);
        Device.RunPending();
        return (BindableDialogFragment)Fm.FindFragmentByTag(PageHelper.GetPageViewModelName<T>());
    }

    /// <summary>
    /// Each of the six container calls must throw a plain Exception whose message is the format
    /// filled with the call's name. The ShowViews entry's name comes from the caller, because the
    /// two refusing contexts name it differently in their messages.
    /// </summary>
    static void AssertRefused(INavigationManager nav, string format, string showViews)
    {
        foreach (var (name, call) in new (string, Action)[]
        {
            ("ShowView", () => nav.ShowView<DetailsPageVM>()),
            (showViews, () => nav.ShowViews([ShowInfo.Of<DetailsPageVM>()])),
            ("GoBackToRootAndShowView", () => nav.GoBackToRootAndShowView<DetailsPageVM>(true)),
            ("GoBackAndShowView", () => nav.GoBackAndShowView<DetailsPageVM>(true)),
            ("GoBackToAndShowView", () => nav.GoBackToAndShowView<FragPageVM, DetailsPageVM>(true)),
            ("Close", () => nav.Close()),
        })
            Assert.Equal(string.Format(format, name), Assert.Throws<Exception>(call).Message);
    }

    [Fact]
    public void FragmentPageInflatesItsPageAndBindsViewsToolbarAndMenu()
    {
        var root = Start();

        var vm = root.ViewModel;
        Assert.Same(vm, FrameBinder.GetBindedFrame(root));
        // A fragment page's view model takes the host activity's view model as its parent.
        Assert.Same(Host.ViewModel, vm.WeakParent);
        Assert.Same(vm.Text, FrameBinder.GetBindedFrame(root.View.FindViewByType<TextView>()));
        Assert.Same(vm.Title, FrameBinder.GetBindedFrame(root.ToolBar));
        Go(root, n => n.ShowView<MainPageVM>());
        // After MainPageVM is shown, the first item of its toolbar menu is bound to that page's
        // OpenDetails frame.
        Assert.Same(((MainPageVM)Top.ViewModel).OpenDetails, FrameBinder.GetBindedFrame(Top.ToolBar.Menu.GetItem(0)));
    }

    [Fact]
    public void FragmentWithoutViewModelTypeThrowsItsMessage()
    {
        Start();

        // The error only surfaces when the transaction runs, so it is thrown from inside
        // RunPending.
        var e = Assert.Throws<Exception>(() => { Fm.BeginTransaction().Add(Id("frag_container"), new BindableFragment()).Commit(); Device.RunPending(); });

        Assert.Equal("No view model type in BindableFragment. You should provide ViewModel or use BindableFragment<T> or set ProvidedViewModelType by yourself.", e.Message);
    }

    [Fact]
    public void RecreatedPagesGetBackTheirViewModelTypeAndState()
    {
        var root = Start();
        root.ViewModel.Text.Text = "kept";
        Go(root, n => n.ShowView<DetailsPageVM>(inflateBundle: b => b.SetString("Message", "hi")));

        // Recreate must restore both pages: the top one rebuilds from its arguments, and the root
        // gets its text back through SaveState and RestoreState.
        Device.Recreate(Host);

        Assert.Equal("hi", Assert.IsType<DetailsPageVM>(Top.ViewModel).Message.Text);
        Assert.Equal("kept", Assert.IsType<FragFragment>(Fm.Fragments[0]).ViewModel.Text.Text);
    }

    [Fact]
    public void ViewModelSwapRebindsThePageAndPauseResumeReachIt()
    {
        var root = Start();
        var old = root.ViewModel;

        // Assigning a new view model unbinds the old one, which loses its navigation manager, and
        // binds the new one to the same views.
        var fresh = root.ViewModel = new FragPageVM();

        Assert.Null(old.NavigationManager);
        Assert.NotNull(fresh.NavigationManager);
        Assert.Same(fresh.Text, FrameBinder.GetBindedFrame(root.View.FindViewByType<TextView>()));
        Device.Pause();
        Device.Resume();
        Assert.Equal((1, 1), (fresh.Pauses, fresh.Resumes));
    }

    [Fact]
    public void DialogFragmentPageBindsItsPageOnceWhenShown()
    {
        Start();

        var dialog = ShowDialog<DetailsPageVM>(b => b.SetString("Message", "hi"));

        var vm = Assert.IsType<DetailsPageVM>(dialog.ViewModel);
        Assert.Same(dialog.Dialog, Device.ShownDialog);
        Assert.Equal("hi", vm.Message.Text);
        Assert.Same(vm.Message, FrameBinder.GetBindedFrame(dialog.View.FindViewByType<TextView>()));
        Assert.Same(vm.Title, FrameBinder.GetBindedFrame(dialog.ToolBar));
        vm.Message.Text = "edited";
        // Binding again must not reapply the arguments, so the edited text survives.
        dialog.BindVM();
        Assert.Equal("edited", vm.Message.Text);

        var probe = (ActProbePageVM)ShowDialog<ActProbePageVM>(b => b.SetString("S", "hi")).ViewModel;
        // The probe page records the order of its calls; after the recreate, its note shows the
        // value it saved.
        Assert.Equal(["pass hi0", "resume"], probe.Calls);
        Device.Recreate(Host);
        Assert.Equal("saved hi", ((ActProbePageVM)((BindableDialogFragment)Fm.FindFragmentByTag("ActProbe")).ViewModel).Note.Text);
    }

    [Fact]
    public void ShowViewAddsThePageOverTheCurrentOneWithItsArguments()
    {
        var root = Start();

        Go(root, n => n.ShowView<FragPageVM>(inflateBundle: b =>
        {
            // One value of each kind, including an enum and a JSON array, to show that they all
            // reach PassArguments.
            b.SetString("S", "s"); b.SetInt32("I", 7); b.SetBool("B", true); b.SetEnum("E", DayOfWeek.Friday); b.SetAsJson("J", new[] { 1, 2 });
        }));

        var page = Assert.IsType<FragFragment>(Top);
        var args = page.ViewModel.Passed;
        // The arguments reach the new page before it is bound to a navigation manager.
        Assert.True(page.ViewModel.PassedUnbound);
        Assert.Equal(("s", 7, true, DayOfWeek.Friday), (args.GetString("S"), args.GetInt32("I"), args.GetBool("B"), args.GetEnum<DayOfWeek>("E")));
        Assert.Equal([1, 2], args.GetAsJson<int[]>("J"));
        // The root is hidden, not removed, and the view count includes only the page above it.
        Assert.True(root.IsHidden);
        Assert.Equal("Frag", page.Tag);
        Assert.Same(page.ViewModel, root.ViewModel.NavigationManager.CurrentPageVM);
        Assert.Equal(1, root.ViewModel.NavigationManager.ViewsCount);
    }

    [Fact]
    public void NotOpenTwiceKeepsThePageAndOffOnCloseCurrentReplacesItsEntry()
    {
        var root = Start();

        // The requested page type is already on top, so NotOpenTwice opens nothing and the root
        // stays.
        Go(root, n => n.ShowView<FragPageVM>(NavParams.NotOpenTwice | NavParams.OnCloseCurrent));
        Assert.Same(root, Top);
        Go(root, n => n.ShowView<DetailsPageVM>());
        // Off_OnCloseCurrent with OnCloseCurrent makes Main take over the Details entry: one back
        // stack entry remains and Details is gone.
        Go(Top, n => n.ShowView<MainPageVM>(NavParams.Off_OnCloseCurrent | NavParams.OnCloseCurrent));

        Assert.IsType<MainPageVM>(Top.ViewModel);
        Assert.Equal(1, Fm.BackStackEntryCount);
        Assert.Null(Fm.FindFragmentByTag("Details"));
    }

    [Fact]
    public void GoBackHandsArgumentsToThePreviousPageAndUnbindsThePoppedOne()
    {
        var root = Start();
        Go(root, n => n.ShowView<DetailsPageVM>());
        var details = Top.ViewModel;

        Go(Top, n => n.GoBack(b => b.SetString("R", "back")));

        Assert.Same(root, Top);
        Assert.False(root.IsHidden);
        Assert.Equal("back", root.ViewModel.Returned.GetString("R"));
        // The popped page's view model is unbound; setting DoesNotNeedUnbind on the next page
        // keeps its navigation manager after going back.
        Assert.Null(details.NavigationManager);
        Go(root, n => n.ShowView<DetailsPageVM>());
        Top.DoesNotNeedUnbind = true;
        details = Top.ViewModel;
        Go(Top, n => n.GoBack());
        Assert.NotNull(details.NavigationManager);
    }

    [Fact]
    public void ShowViewsStacksEachPageAndGoBackToFindsThemByName()
    {
        var root = Start();
        Go(root, n => n.ShowViews([ShowInfo.Of<FragPageVM>(), ShowInfo.Of<DetailsPageVM>()]));
        var nav = Top.ViewModel.NavigationManager;
        Assert.Equal(2, nav.ViewsCount);
        Assert.Same(Top, nav.FindView<DetailsPageVM>());
        // FindView returns the fragment holding that page type, here the first of the two pages
        // shown.
        var second = Assert.IsType<FragFragment>(nav.FindView<FragPageVM>());

        // GoBackTo hands its arguments to the page it stops at; GoBackToRoot then clears the whole
        // back stack and hands N = 2 to the root.
        Go(Top, n => n.GoBackTo<FragPageVM>(inflateBundle: b => b.SetInt32("N", 1)));
        Assert.Same(second, Top);
        Assert.Equal(1, second.ViewModel.Returned.GetInt32("N"));
        Go(second, n => n.GoBackToRoot(b => b.SetInt32("N", 2)));
        Assert.Same(root, Top);
        Assert.Equal(0, Fm.BackStackEntryCount);
        Assert.Equal(2, root.ViewModel.Returned.GetInt32("N"));
    }

    [Fact]
    public void GoBackAndShowVariantsReplacePagesBeforeShowingTheNewOne()
    {
        Start();
        Go(Top, n => n.ShowView<DetailsPageVM>());

        // Expected counts after each step: first Main replaces Details with two back stack
        // entries, then there are two fragments and one entry, then Details is on top with two
        // fragments and no entries.
        Go(Top, n => n.GoBackAndShowView<MainPageVM>(true));
        Assert.IsType<MainPageVM>(Top.ViewModel);
        Assert.DoesNotContain(Fm.Fragments, f => f.Tag == "Details");
        Assert.Equal(2, Fm.BackStackEntryCount);
        Go(Top, n => n.GoBackToAndShowView<DetailsPageVM, FragPageVM>(true));
        Assert.Equal(2, Fm.Fragments.Count);
        Assert.Equal(1, Fm.BackStackEntryCount);
        Go(Top, n => n.GoBackToRootAndShowView<DetailsPageVM>(false));
        Assert.IsType<DetailsPageVM>(Top.ViewModel);
        Assert.Equal((2, 0), (Fm.Fragments.Count, Fm.BackStackEntryCount));
    }

    [Fact]
    public void CloseInANestedPageClosesItsParentPage()
    {
        var root = Start();
        var page = AddChild(root);
        // The root's manager defers to the global one, and a nested page's manager defers to the
        // root's.
        Assert.Same(Service<IGlobalNavigationManager>.GetInstance(), root.ViewModel.NavigationManager.ExternalManager);
        Assert.Same(root.ViewModel.NavigationManager, page.ViewModel.NavigationManager.ExternalManager);
        Assert.Same(root.ViewModel, page.ViewModel.WeakParent);
        Go(page, n => n.ShowView<FragPageVM>());
        var parent = (FragFragment)root.ChildFragmentManager.FindFragmentById(Id("frag_inner"));

        // Close from a page inside parent closes parent itself. The root's child back stack
        // empties, page is on top again with N = 5, and parent is unbound.
        Go(AddChild(parent), n => n.Close(b => b.SetInt32("N", 5)));

        Assert.Equal(0, root.ChildFragmentManager.BackStackEntryCount);
        Assert.Same(page, root.ChildFragmentManager.FindFragmentById(Id("frag_inner")));
        Assert.Null(parent.ViewModel.NavigationManager);
        Assert.Equal(5, page.ViewModel.Returned.GetInt32("N"));
    }

    [Fact]
    public void ShowViewOverAPlainFragmentInTheContainerAddsThePage()
    {
        var root = Start();
        // A fragment that is not a page sits in the container with no back stack entry; ShowView
        // still adds the page over it with one entry.
        Fm.BeginTransaction().Add(Id("frag_container"), new Fragment()).Commit();
        Device.RunPending();

        Go(root, n => n.ShowView<DetailsPageVM>(NavParams.NotOpenTwice | NavParams.OnCloseCurrent));

        Assert.IsType<DetailsPageVM>(Top.ViewModel);
        Assert.Equal(1, Fm.BackStackEntryCount);
    }

    [Fact]
    public void PagesOnAPlainHostNavigateInItsFragmentManager()
    {
        StartApp(typeof(PlainHostActivity));
        var host = (AndroidX.AppCompat.App.AppCompatActivity)Device.TopActivity;
        var page = new BindableFragment<FragPageVM>();
        var dialog = new BindableDialogFragment<MainPageVM>();
        // The host is a plain AppCompat activity, not a bindable one; the page goes into container
        // 7 and the dialog is shown with the tag Main.
        host.SupportFragmentManager.BeginTransaction().Add(7, page, "f").Commit();
        dialog.Show(host.SupportFragmentManager, "Main");
        Device.RunPending();

        Go(page, n => n.ShowView<DetailsPageVM>());
        var nav = dialog.ViewModel.NavigationManager;
        // A dialog's navigation manager counts only itself and finds itself by its page type.
        Assert.Equal((1, dialog), (nav.ViewsCount, nav.FindView<MainPageVM>()));
        // Going back dismisses the dialog, while the page shown from the fragment stays in
        // container 7.
        nav.GoBack();
        Device.RunPending();

        Assert.Null(Device.ShownDialog);
        Assert.IsType<DetailsPageVM>(((BindableFragment)host.SupportFragmentManager.FindFragmentById(7)).ViewModel);
    }

    [Fact]
    public void PagesInAViewPagerRefuseContainerNavigation()
    {
        Start();
        var page = new FragPageVM();
        // Adding a view model to Pages makes the view pager give it a page and a navigation
        // manager, which then refuses every container call.
        Host.ViewModel.Pages.DataSource.Add(page);
        Device.RunPending();

        AssertRefused(page.NavigationManager, "You can not call {0} in Fragment based on ViewPager. Use GlobalNavigationManager or create Fragment internal navigation by attribute local:NavigationManager.", "ShowView");
    }

    [Fact]
    public void DialogGoBackDismissesItAndOpeningPagesIsRefused()
    {
        Start();
        var dialog = ShowDialog<DetailsPageVM>();
        var nav = dialog.ViewModel.NavigationManager;
        Assert.Same(dialog, nav.FindView<DetailsPageVM>());
        AssertRefused(nav, "You can not call {0} in DialogFragment. Use GlobalNavigationManager", "ShowViews");

        // Going back dismisses the dialog and hands N = 3 to the host activity's page.
        nav.GoBack(b => b.SetInt32("N", 3));
        Device.RunPending();

        Assert.Null(Device.ShownDialog);
        Assert.Equal(3, Host.ViewModel.Returned.GetInt32("N"));
    }

    [Fact]
    public void DialogGoBackToPopsTheBackStackOnlyWhenItHasEntries()
    {
        var root = Start();
        var nav = ShowDialog<MainPageVM>().ViewModel.NavigationManager;
        // With an empty back stack, GoBackTo from the dialog leaves it shown.
        nav.GoBackTo<DetailsPageVM>();
        Device.RunPending();
        Assert.NotNull(Device.ShownDialog);
        Go(root, n => n.ShowView<DetailsPageVM>());
        Go(Top, n => n.ShowView<FragPageVM>());

        // With Details and Frag stacked, the same call dismisses the dialog, pops one entry so
        // Details is on top, and hands N = 4 to the host activity's page.
        nav.GoBackTo<FragPageVM>(inflateBundle: b => b.SetInt32("N", 4));
        Device.RunPending();

        Assert.Null(Device.ShownDialog);
        Assert.IsType<DetailsPageVM>(Top.ViewModel);
        Assert.Equal(1, Fm.BackStackEntryCount);
        Assert.Equal(4, Host.ViewModel.Returned.GetInt32("N"));
    }
}
