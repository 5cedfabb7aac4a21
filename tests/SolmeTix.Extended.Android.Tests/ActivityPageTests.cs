/*
 * Tests activity-backed pages and the global navigation manager on the simulated device from the
 * DeviceTest base. Each test starts an app, navigates through IGlobalNavigationManager, and then
 * reads back the alive activities, the top activity's view model and the probe's Calls list.
 * ActProbePageVM writes each argument and lifecycle call it receives into Calls as a string, so a
 * whole sequence of navigation effects can be compared as one list. ActProbeApp registers itself
 * through an extra module as the permission handler and the stylization service, and keeps the
 * last value each one received. ActivityNavigationTests reuses the Nav, Top, Probe and Pages
 * helpers defined in ActivityPageTests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.Widget;
using ExampleApp;
using SolmeTix;
using SolmeTix.Extended.Android;
using SolmeTix.Extended.Android.Services;
using SolmeTix.Extended.Core;
using Xunit;

namespace ExtendedAndroidTests;

/// <summary>
/// page_actprobe: the toolbar and a TextView bound to Note. Records what reaches it in Calls.
/// </summary>
public class ActProbePageVM : ExtendedPageVM
{
    public TextFrame Note { get; } = new TextFrame();
    public List<string> Calls { get; } = new();
    public bool ConsumeBack;

    public ActProbePageVM() => Title.Text = "Probe";

    public override void PassArguments(IPageVMBundle a)
    {
        // Builds one entry from "pass ", S, I, the sum of J, and " bound" when NavigationManager
        // is already set. A missing string or sum adds nothing, and a missing int shows as 0, so
        // S="hi", I=3, J=[1,2] gives "pass hi33", and an empty bundle gives "pass 0".
        Calls.Add($"pass {a.GetString("S")}{a.GetInt32("I")}{a.GetAsJson<List<int>>("J")?.Sum()}{(NavigationManager == null ? "" : " bound")}");
        // Keeps the current text when the bundle has no S, so arguments without S don't blank the
        // note.
        Note.Text = a.GetString("S") ?? Note.Text;
    }

    public override void ReturnArguments(IPageVMBundle a) => Calls.Add("return " + a.GetString("S"));
    /// <summary>
    /// The "saved " prefix lets a test tell restored text apart from text that came from the
    /// arguments.
    /// </summary>
    public override void SaveState(IPageVMBundle s) => s.SetString("N", "saved " + Note.Text);
    public override void RestoreState(IPageVMBundle s)
    {
        Calls.Add("restore");
        Note.Text = s.GetString("N");
    }
    /// <summary>
    /// Returning true keeps the page in place on both back and up, as
    /// BackAndUpGoToTheViewModelFirst checks.
    /// </summary>
    public override bool HandleBackPressed() => ConsumeBack;
    public override void OnPause() => Calls.Add("pause");
    public override void OnResume() => Calls.Add("resume");
}

/// <summary>
/// The example app plus a permission handler and a stylization service that remember their last call.
/// </summary>
public class ActProbeApp : ExampleApplication, IAndroidPermissionHandler, INavStylizationService
{
    public int Permission;
    public TransitionStyle Style;

    /// <summary>
    /// Adds the Services module after the example app's own modules.
    /// </summary>
    protected override IEnumerable<Module> CreateModules() => [.. base.CreateModules(), new Services(this)];

    private class Services(ActProbeApp app) : Module
    {
        public override void RegisterServices(ICompositionBatch batch)
        {
            // Both services resolve to this same app instance, so tests read Permission and Style
            // straight off it.
            batch.Register<IAndroidPermissionHandler>(() => app);
            batch.Register<INavStylizationService>(() => app);
        }
    }

    /// <summary>
    /// Records only the request code; the permissions and grant results are ignored.
    /// </summary>
    public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) => Permission = requestCode;
    public void StylizeActivityAppearance(Activity activity, TransitionStyle style, Intent intent, Android.OS.Bundle options) => Style = style;
    public void StylizeFragmentTransaction(Activity activity, TransitionStyle style, BindableFragment presented, AndroidX.Fragment.App.FragmentTransaction transaction) { }
    public void StylizeDialogFragmentAppearance(Activity activity, TransitionStyle style, BindableDialogFragment dialogFragment) { }
}

// Shows page_actprobe but creates no view model on create.
public class UnboundProbeActivity : BindableActivity
{
    /// <summary>
    /// With binding on create turned off, the activity is created with no view model, which the
    /// ExistingInstance test relies on.
    /// </summary>
    public UnboundProbeActivity() => ShouldBindOnCreate = false;
    public override Type ProvidedViewModelType => typeof(ActProbePageVM);
}

public class ActivityPageTests : DeviceTest
{
    internal static IGlobalNavigationManager Nav => Service<IGlobalNavigationManager>.GetInstance();
    internal static BindableActivity Top => (BindableActivity)Device.TopActivity;
    internal static ActProbePageVM Probe => (ActProbePageVM)Top.ViewModel;
    /// <summary>
    /// Joins the page view model names of all alive activities in stack order, for example "Main
    /// ActProbe".
    /// </summary>
    internal static string Pages => string.Join(" ", Device.Activities.Select(a => PageHelper.GetPageViewModelName(((BindableActivity)a).ViewModel)));

    [Fact]
    public void ShowViewStartsAPageBoundToItsViewModelAfterPassingTheArguments()
    {
        StartApp();
        // J is stored with Set and read back with GetAsJson, so its sum 3 follows I=3, giving
        // "pass hi33".
        Nav.ShowView<ActProbePageVM>(inflateBundle: b => { b.SetString("S", "hi"); b.SetInt32("I", 3); b.Set("J", new List<int> { 1, 2 }); });

        Assert.Equal("Main ActProbe", Pages);
        // The first entry has no " bound", which shows the arguments arrive before the navigation
        // manager is attached.
        Assert.Equal("pass hi33", Probe.Calls[0]);
        Assert.IsType<ExtendedLayoutInflater>(Top.LayoutInflater);
        Assert.Same(Probe.Note, FrameBinder.GetBindedFrame(Top.AttachedLinker.View.FindViewByType<TextView>()));
        Assert.IsType<ActivityNavigationManagerExtention>(Probe.NavigationManager);
        Assert.Equal("Probe", Top.Title);
        Probe.Title.Text = "Later";
        // Later changes to the view model's title reach the toolbar, so the title stays bound
        // after creation.
        Assert.Equal("Later", Top.ToolBar.Title);
    }

    [Fact]
    public void RecreatedPageRestoresItsSavedStateOverTheArguments()
    {
        StartApp();
        Nav.ShowView<ActProbePageVM>(inflateBundle: b => b.SetString("S", "arg"));
        var before = Probe;

        // Recreation builds a fresh view model; it gets the original arguments first and then the
        // saved state, so "saved arg" wins over "arg".
        Device.Recreate(Top);

        Assert.NotSame(before, Probe);
        Assert.Equal(["pass arg0", "restore"], Probe.Calls.Take(2));
        Assert.Equal("saved arg", Probe.Note.Text);
    }

    [Fact]
    public void BackAndUpGoToTheViewModelFirst()
    {
        StartApp();
        Nav.ShowView<ActProbePageVM>();
        Probe.ConsumeBack = true;

        // While ConsumeBack is true, neither back nor up leaves the page.
        Device.PressBack();
        Device.PressUp();
        Assert.Equal("Main ActProbe", Pages);
        Probe.ConsumeBack = false;
        Device.PressUp();
        Assert.Equal("Main", Pages);
    }

    [Fact]
    public void OnlyAResultWithArgumentsReachesThePreviousPageAndPauseAndResumeReachIt()
    {
        StartApp();
        Nav.ShowView<ActProbePageVM>();
        var probe = Probe;

        Nav.ShowView<DetailsPageVM>();
        Nav.GoBack(b => b.SetString("S", "back"));
        Nav.ShowView<DetailsPageVM>();
        Device.PressBack();
        Nav.ShowView<DetailsPageVM>();
        Nav.GoBack();

        // Trace: "pass 0" and "resume" on showing; Details pauses it; GoBack with S gives "return
        // back" then "resume"; the plain back press and the argument-less GoBack each give only
        // "resume", with no return entry.
        Assert.Equal(["pass 0", "resume", "pause", "return back", "resume", "pause", "resume", "pause", "resume"], probe.Calls);
    }

    [Fact]
    public void PermissionAnswersReachOnlyARegisteredHandler()
    {
        StartApp();
        // Only the plain example app is running here, so nothing records this request; Dispose
        // then ends that session before ActProbeApp is started.
        Top.OnRequestPermissionsResult(1, ["camera"], [Permission.Granted]);
        Dispose();
        var app = new ActProbeApp();
        Device.Start(app, typeof(MainActivity));

        Top.OnRequestPermissionsResult(7, ["camera"], [Permission.Denied]);

        Assert.Equal(7, app.Permission);
    }

    [Fact]
    public void RecreateContentViewRebindsAndDestroyUnbindsEverything()
    {
        StartApp();
        var main = (MainActivity)Top;
        var oldGreeting = main.AttachedLinker.View.FindViewByType<TextView>();

        // Rebuilding the content view leaves the old TextView unbound and binds the new TextView
        // and the toolbar menu item.
        main.RecreateContentView();
        var greeting = main.AttachedLinker.View.FindViewByType<TextView>();
        var item = main.ToolBar.Menu.GetItem(0);
        Assert.Null(FrameBinder.GetBindedFrame(oldGreeting));
        Assert.Same(main.ViewModel.Greeting, FrameBinder.GetBindedFrame(greeting));
        Assert.Same(main.ViewModel.OpenDetails, FrameBinder.GetBindedFrame(item));
        // After Close no activity is left and every view is unbound, so a later title change no
        // longer reaches the activity.
        Nav.Close();

        Assert.Empty(Device.Activities);
        Assert.All(new object[] { main, greeting, item, main.ToolBar }, v => Assert.Null(FrameBinder.GetBindedFrame(v)));
        main.ViewModel.Title.Text = "Gone";
        Assert.Equal("Main", main.Title);
        // GoBackToRoot with no activities alive starts MainActivity again.
        Nav.GoBackToRoot();
        Assert.IsType<MainActivity>(Top);
    }

    [Fact]
    public void MistakesTheCodeChecksForGiveTheirMessages()
    {
        // No activity type is given, so the app runs with no activity and GoBack has nothing to
        // act on.
        Device.Start(new ExampleApplication());

        Assert.False(Nav.HasAnyView);
        Assert.Equal("There is no any created Activities to ensure the navigation call", Assert.Throws<Exception>(() => Nav.GoBack()).Message);
        Assert.Equal("Using ShowViews without at least one element in viewInfos array no makes sense", Assert.Throws<Exception>(() => Nav.ShowViews([])).Message);
        // A bare BindableActivity has no view model type to create, so launching it fails with the
        // message below.
        var noType = new Intent(Application.Context, typeof(BindableActivity)).AddFlags(ActivityFlags.NewTask);
        Assert.Equal("No viewmodel type in BindableActivity. You should provide ViewModel or ViewModelType or use BindableActivity<T>.",
            Assert.Throws<Exception>(() => Application.Context.StartActivity(noType)).Message);
    }
}

public class ActivityNavigationTests : DeviceTest
{
    private static IGlobalNavigationManager Nav => ActivityPageTests.Nav;
    private static BindableActivity Top => ActivityPageTests.Top;
    private static ActProbePageVM Probe => ActivityPageTests.Probe;
    private static string Pages => ActivityPageTests.Pages;

    [Fact]
    public void WithoutAddToStackThePageLeavesNoHistory()
    {
        StartApp();
        // NavParams.None keeps Details out of the history, so the page shown next sits directly
        // above Main.
        Nav.ShowView<DetailsPageVM>(NavParams.None);
        Nav.ShowView<ActProbePageVM>();

        Assert.Equal("Main ActProbe", Pages);
    }

    [Fact]
    public void ExistingInstancePassesTheArgumentsToTheCurrentPageOfThatType()
    {
        StartApp();
        Nav.ShowView<ActProbePageVM>();

        // ExistingInstance passes the arguments to the page already on top; the " bound" suffix
        // shows its manager was attached before this call.
        Nav.ShowView<ActProbePageVM>(NavParams.ExistingInstance, inflateBundle: b => b.SetString("S", "again"));

        Assert.Equal("Main ActProbe", Pages);
        Assert.Equal("pass again0 bound", Probe.Calls.Last());
        Assert.Equal("again", Probe.Note.Text);
    }

    [Fact]
    public void ExistingInstanceStartsThePageOverOneWhoseViewModelIsNotCreatedYet()
    {
        StartApp(typeof(UnboundProbeActivity));

        // The top page has no view model yet, so a second activity is started instead of reusing
        // it.
        Nav.ShowView<ActProbePageVM>(NavParams.ExistingInstance, inflateBundle: b => b.SetString("S", "new"));

        Assert.Equal(2, Device.Activities.Count);
        Assert.Equal("new", Probe.Note.Text);
    }

    [Fact]
    public void ClearStackAndCreateLeavesOnlyTheNewPageAndTheStyleGoesToTheService()
    {
        var app = new ActProbeApp();
        Device.Start(app, typeof(MainActivity));
        var style = new TransitionStyle();

        // Every earlier page is removed, and the given style is handed to
        // StylizeActivityAppearance.
        Nav.ShowView<ActProbePageVM>(NavParams.ClearStackAndCreate, style);

        Assert.Equal("ActProbe", Pages);
        Assert.Same(style, app.Style);
    }

    [Fact]
    public void ShowViewsStartsOneActivityPerShowInfoWithItsArgumentsAlsoWithoutAnActivity()
    {
        Device.Start(new ExampleApplication());

        // One activity is started for each ShowInfo, in array order, and each gets its own
        // arguments.
        Nav.ShowViews([ShowInfo.Of<DetailsPageVM>(b => b.SetString("Message", "m")), ShowInfo.Of<ActProbePageVM>(b => b.SetString("S", "p"))]);

        Assert.Equal("Details ActProbe", Pages);
        Assert.Equal("m", ((DetailsPageVM)((BindableActivity)Device.Activities[0]).ViewModel).Message.Text);
        Assert.Equal("p", Probe.Note.Text);
    }

    [Fact]
    public void GoBackToFinishesThePagesAboveTheTaggedOneAndHandsItTheArguments()
    {
        StartApp();
        Nav.ShowView<ActProbePageVM>();
        var tagged = Probe;
        tagged.Tag = "a";
        Nav.ShowView<ActProbePageVM>();
        Nav.ShowView<DetailsPageVM>();

        // Finishes the second probe and Details, and the page tagged "a" receives the arguments
        // through ReturnArguments.
        Nav.GoBackTo<ActProbePageVM>("a", b => b.SetString("S", "to"));
        Assert.Equal("Main ActProbe", Pages);
        Assert.Same(tagged, Probe);
        Assert.Equal("return to", tagged.Calls.Last());
        // No Details page is alive at this point, yet the top afterwards is a Details page that
        // holds the arguments.
        Nav.GoBackTo<DetailsPageVM>(null, b => b.SetString("Message", "new"));
        Assert.Equal("new", ((DetailsPageVM)Top.ViewModel).Message.Text);
    }

    [Fact]
    public void GoBackAndShowViewVariantsFinishTheRightPages()
    {
        StartApp();
        Nav.ShowView<ActProbePageVM>();
        Nav.ShowView<DetailsPageVM>();

        // With true, Details is finished and a new probe is shown above the existing one.
        Nav.GoBackAndShowView<ActProbePageVM>(true);
        Assert.Equal("Main ActProbe ActProbe", Pages);
        Nav.GoBackToAndShowView<MainPageVM, DetailsPageVM>(true);
        Assert.Equal("Main Details", Pages);
        Nav.ShowView<ActProbePageVM>();
        Assert.Equal("Main Details ActProbe", Pages);
        // Returns to Main, finishing Details and the probe, and then shows a new probe.
        Nav.GoBackToRootAndShowView<ActProbePageVM>(true);
        Assert.Equal("Main ActProbe", Pages);
        Nav.ShowView<DetailsPageVM>();
        Nav.GoBackToRoot();
        Assert.Equal("Main", Pages);
    }

    [Fact]
    public void GoingBackFromAPageOfTheNewTypeWithoutTheStackShowsTheNewPageAnew()
    {
        StartApp();
        Nav.ShowView<ActProbePageVM>();
        var old = Probe;

        // With false and the same type on top, the old probe is replaced by a new instance that
        // holds the arguments.
        Nav.GoBackAndShowView<ActProbePageVM>(false, inflateBundle: b => b.SetString("S", "a"));
        Assert.Equal("Main ActProbe", Pages);
        Assert.NotSame(old, Probe);
        Assert.Equal("a", Probe.Note.Text);
        Nav.ShowView<DetailsPageVM>();
        Nav.ShowView<ActProbePageVM>();
        Nav.GoBackToAndShowView<MainPageVM, ActProbePageVM>(false, inflateBundle: b => b.SetString("S", "b"));
        Assert.Equal("Main ActProbe", Pages);
        Assert.Equal("b", Probe.Note.Text);
        // Going back to a probe while showing a probe keeps the current page; " bound" shows it
        // received the arguments as a page that was already attached.
        Nav.GoBackToAndShowView<ActProbePageVM, ActProbePageVM>(false, inflateBundle: b => b.SetString("S", "c"));
        Assert.Equal("Main ActProbe", Pages);
        Assert.Equal("pass c0 bound", Probe.Calls.Last());
    }

    [Fact]
    public void ShowDialogViewShowsTheDialogPageWithItsArgumentsInTheCurrentActivity()
    {
        StartApp();

        Nav.ShowDialogView<DetailsPageVM>(inflateBundle: b => b.SetString("Message", "dlg"));
        // Runs the pending work so the dialog fragment transaction is committed before it is
        // inspected.
        Device.RunPending();

        var dialog = Assert.IsType<BindableDialogFragment<DetailsPageVM>>(Top.SupportFragmentManager.Fragments.Single());
        Assert.Equal("dlg", dialog.ViewModel.Message.Text);
        Assert.Same(dialog.Dialog, Device.ShownDialog);
    }

    [Fact]
    public void ManagerDescribesTheAliveActivitiesAndTheTopFragmentPagesManager()
    {
        StartApp();
        var main = Top;
        Nav.ShowView<ActProbePageVM>();

        Assert.Equal((2, true, Top, Probe), (Nav.ViewsCount, Nav.HasAnyView, Nav.CurrentView, Nav.CurrentPageVM));
        Assert.Same(main, Nav.FindView<MainPageVM>());
        Assert.Null(Nav.FindView<DetailsPageVM>());
        Assert.Same(Nav, Nav.CurrentManager);
        var page = AndroidPageHelper.InstantiatePageFragment<DetailsPageVM>();
        // Once a page fragment is added to the top activity, CurrentManager becomes that
        // fragment's navigation manager instead of the global one.
        Top.SupportFragmentManager.BeginTransaction().Add(Android.Resource.Id.Content, page).Commit();
        Device.RunPending();
        Assert.Same(page.ViewModel.NavigationManager, Nav.CurrentManager);
    }
}
