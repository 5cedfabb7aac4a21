/*
 * Checks how bound layouts are inflated and what the inflation helpers do, on a test activity
 * whose application loads the library module and then a test module. The test module registers a
 * binding controller plus a common and a per-page-kind extension. Tests can therefore see that
 * extensions attach before controllers bind and that each page kind gets its own. A resolver
 * registered once for InflationBox records the BindFrame attribute it reads. Tests also cover menu
 * inflation, layouts injected over UDP, parent frames, and helpers for resources, the keyboard,
 * child walks and unit conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Host;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using SolmeTix;
using SolmeTix.Extended.Android;
using SolmeTix.Extended.Core;
using Xunit;
using Styleable = _Microsoft.Android.Resource.Designer.Resource.Styleable;

namespace ExtendedAndroidTests;

public class InflationPageVM : ExtendedPageVM
{
    public Frame Name { get; } = new Frame();
    public InflationItemVM Box { get; } = new InflationItemVM();
    /// <summary>
    /// Filled by the probe controller when it binds, so a test can see what was already attached by
    /// then.
    /// </summary>
    public object SeenAtBind;
}

public class InflationItemVM : ExtendedItemVM
{
    public Frame Name { get; } = new Frame();
}

public class InflationSubPageVM : ExtendedPageVM { }

public class InflationActivity : BindableActivity<InflationPageVM> { }

// A custom view that inflates its own layout while the page layout is inflating.
public class InflationBox : LinearLayout
{
    /// <summary>
    /// Inflates inflation_box into itself, attached, while the page layout is still inflating. The
    /// returned linker is kept so tests can see that the nested views bind through it, not through
    /// the page's linker.
    /// </summary>
    public InflationBox(Context context, IAttributeSet attrs) : base(context, attrs) =>
        Linker = LayoutAttributesHelper.BindingInflate(context, context.GetLayoutId("inflation_box"), this, true);

    public ViewFrameLinker Linker { get; }
    /// <summary>
    /// Set from the BindFrame attribute by the resolver registered in the test class; it stays null
    /// when the resolver does not run.
    /// </summary>
    public string Mark;
}

public interface IInflationExt { }

public class InflationExt : AndroidExtension, IInflationExt
{
    public bool CleanedUp;
    /// <summary>
    /// The first of Fragment, DialogFragment and Activity that is set, which shows the page the
    /// extension was attached to.
    /// </summary>
    public object Page => Fragment ?? (object)DialogFragment ?? Activity;
    public override void CleanUp() { CleanedUp = true; base.CleanUp(); }
}

// Registered before the extensions, yet it finds them: they run before all.
public class InflationProbe : BindingController<BindableActivity, InflationPageVM>
{
    protected override void Bind() => Frame.SeenAtBind = Frame.As<IInflationExt>();
}

public class InflationModule : Module
{
    public override void RegisterServices(ICompositionBatch batch)
    {
        batch.RegisterController(() => new InflationProbe());
        // The common extension is registered by its interface and each page kind's by the concrete
        // type, so a page gets two separate instances.
        batch.RegisterExtension<IInflationExt, InflationExt>();
        batch.RegisterActivityExtension<InflationExt, InflationExt>();
        batch.RegisterFragmentExtension<InflationExt, InflationExt>();
        batch.RegisterDialogFragmentExtension<InflationExt, InflationExt>();
    }
}

public class InflationApp : BindableApplication<ApplicationVM>
{
    /// <summary>
    /// Both modules are loaded, the library's first.
    /// </summary>
    protected override IEnumerable<Module> CreateModules() => [new SolmeTixExtendedAndroidModule(), new InflationModule()];
}

public class InflationTests : DeviceTest
{
    // Resolvers cannot be unregistered: one for the test views only, registered once.
    static InflationTests() => LayoutAttributesHelper.RegisterResolver(new Resolver<InflationBox>(Styleable.SolmeTix,
        Styleable.SolmeTix_BindFrame, (box, context, a) => box.Mark = "@" + a.GetString(Styleable.SolmeTix_BindFrame)));

    private static (InflationActivity, ViewGroup) Start()
    {
        Device.Start(new InflationApp(), typeof(InflationActivity));
        var activity = (InflationActivity)Device.TopActivity;
        // The root is the view the activity's linker holds after inflation.
        return (activity, (ViewGroup)activity.AttachedLinker.View);
    }

    [Fact]
    public void PageInflatesThroughTheBindingAwareInflaterAndANestedInflationLinksIntoItsOwnLinker()
    {
        var (activity, root) = Start();
        var (vm, box) = (activity.ViewModel, (InflationBox)root.GetChildAt(0));

        // The activity inflates through the library's inflater, and its base context is the
        // library's wrapper, which still returns system services.
        Assert.IsType<ExtendedLayoutInflater>(activity.LayoutInflater);
        Assert.IsType<InputMethodManager>(Assert.IsType<AndroidContextWrapper>(activity.BaseContext).GetSystemService(Context.InputMethodService));
        // Range(4, 3) gives children 4, 5 and 6.
        Assert.Equal([typeof(View), typeof(WebView), typeof(BindableView)], Enumerable.Range(4, 3).Select(i => root.GetChildAt(i).GetType()));
        Assert.Same(vm.Box, FrameBinder.GetBindedFrame(box));
        Assert.Same(vm.Name, FrameBinder.GetBindedFrame(root.GetChildAt(2)));
        Assert.Same(box, box.Linker.View);
        // The box's inner view is not bound into the page, because the box inflated it through its
        // own linker.
        Assert.False(FrameBinder.IsViewBinded(box.GetChildAt(0)));
        // Only the first box's attribute reaches the resolver, giving @Box; the second box keeps a
        // null Mark.
        Assert.Equal(("@Box", null), (box.Mark, ((InflationBox)root.GetChildAt(1)).Mark));
    }

    [Fact]
    public void MenuInflaterAddsTheItemsUnchangedAndTurnsBrokenXmlIntoInflateException()
    {
        var (activity, _) = Start();
        var menu = new Toolbar(activity).Menu;

        // The menu holds the single item of page_main, with its title and ID as the resource
        // defines them.
        new ExtendedMenuInflater(activity).Inflate(activity.Resources.GetIdentifier("page_main", "menu", activity.PackageName), menu);

        Assert.Equal((1, "Details"), (menu.Size(), menu.GetItem(0).TitleFormatted.ToString()));
        Assert.Equal(activity.Resources.GetIdentifier("open_details", "id", activity.PackageName), menu.GetItem(0).ItemId);
        var broken = Device.InjectResource("menu", "inflation_broken", "<menu><item");
        Assert.Throws<InflateException>(() => new ExtendedMenuInflater(activity).Inflate(broken, menu));
    }

    [Fact]
    public void DatagramInjectsALayoutByNameUntilTheInjectionIsRemoved()
    {
        var (activity, _) = Start();
        var id = activity.GetLayoutId("page_inflation");
        int port;
        // A free port is found by binding to port 0, reading back the assigned port and then
        // releasing it for the listener.
        using (var free = new UdpClient(0)) port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
        var injected = new List<int>();
        using var raised = new ManualResetEventSlim();
        Action<int> onInjected = i => { lock (injected) injected.Add(i); raised.Set(); };
        // Each datagram is the layout name, a hash sign and the XML source.
        const string xml = "<TextView xmlns:local=\"http://schemas.android.com/apk/res-auto\" local:BindFrame=\"Name\" />";

        LayoutInjectingHelper.LayoutInjected += onInjected;
        LayoutInjectingHelper.StartListening(port);
        using (var sender = new UdpClient())
            foreach (var datagram in new[] { "inflation_none#<View />", "page_inflation#" + xml })
                sender.Send(Encoding.UTF8.GetBytes(datagram), "127.0.0.1", port);
        // The wait ends on the first reported injection or after five seconds.
        var received = raised.Wait(5000);
        LayoutInjectingHelper.LayoutInjected -= onInjected;

        Assert.True(received);
        // Only the known layout is reported; a name with no layout does not raise the event.
        Assert.Equal([id], injected);
        Assert.Equal(xml, Encoding.UTF8.GetString(LayoutInjectingHelper.TryGetInjectedLayoutSource(id)));
        // Recreating the view now inflates the injected XML, a single TextView bound to Name; once
        // the injection is removed, it inflates the packaged layout again.
        activity.RecreateContentView();
        Assert.Same(activity.ViewModel.Name, FrameBinder.GetBindedFrame(Assert.IsType<TextView>(activity.AttachedLinker.View)));
        LayoutInjectingHelper.RemoveInjection(id);
        Assert.Null(LayoutInjectingHelper.TryGetInjectedLayoutSource(id));
        activity.RecreateContentView();
        Assert.IsType<LinearLayout>(activity.AttachedLinker.View);
    }

    [Fact]
    public void ExtensionsRunFirstOnEveryPageKindAndFragmentsGetTheirParentPageFrames()
    {
        var (activity, root) = Start();
        var (vm, fm) = (activity.ViewModel, activity.SupportFragmentManager);
        var (fragment, child, dialog) = (new BindableFragment<InflationSubPageVM>(), new BindableFragment<InflationSubPageVM>(), new BindableDialogFragment<InflationSubPageVM>());
        fm.BeginTransaction().Add(root.FindViewByType<BindableView>().Id, fragment).Commit();
        dialog.Show(fm, "dialog");
        // Transactions run now so the fragment exists, with its child fragment manager, before the
        // child is added.
        fm.ExecutePendingTransactions();
        fragment.ChildFragmentManager.BeginTransaction().Add(child, "child").Commit();
        fragment.ChildFragmentManager.ExecutePendingTransactions();

        // The controller saw the common extension at bind time, so extensions attach before
        // controllers.
        Assert.Same(vm.As<IInflationExt>(), Assert.IsType<InflationExt>(vm.SeenAtBind));
        foreach (var (page, pageVM) in new (object, ExtendedPageVM)[] { (activity, vm), (fragment, fragment.ViewModel), (child, child.ViewModel), (dialog, dialog.ViewModel) })
        {
            var (common, own) = ((InflationExt)pageVM.As<IInflationExt>(), pageVM.As<InflationExt>());
            Assert.NotSame(common, own);
            Assert.Equal((page, page), (common.Page, own.Page));
        }
        // The fragment and the dialog take the activity's view model as parent, and the nested
        // child takes the fragment's; new view models assigned later also get the activity's.
        Assert.Equal(new IFrame[] { vm, fragment.ViewModel, vm }, [fragment.ViewModel.WeakParent, child.ViewModel.WeakParent, dialog.ViewModel.WeakParent]);
        (fragment.ViewModel, dialog.ViewModel) = (new InflationSubPageVM(), new InflationSubPageVM());
        Assert.Equal(new IFrame[] { vm, vm }, [fragment.ViewModel.WeakParent, dialog.ViewModel.WeakParent]);
        var extension = vm.As<InflationExt>();
        // Finishing the activity cleans up its extension and detaches it from the view model.
        activity.Finish();
        Assert.True(extension.CleanedUp);
        Assert.Null(vm.As<InflationExt>());
    }

    [Fact]
    public void BoundViewFrameGetsTheFrameOfItsParentViewElseOfItsPage()
    {
        var (activity, root) = Start();
        var (vm, other) = (activity.ViewModel, new InflationItemVM());
        var (box, unbound) = ((InflationBox)root.GetChildAt(0), (InflationBox)root.GetChildAt(1));

        // In the first box, bound to vm.Box in the page, Name gets vm.Box as parent. The second
        // box was not bound in the page layout, so the other item's Name gets the page's view
        // model instead.
        box.Linker.BindContext(activity, box, vm.Box);
        unbound.Linker.BindContext(activity, unbound, other);

        Assert.Same(vm, vm.Name.WeakParent);
        Assert.Same(vm.Box, vm.Box.Name.WeakParent);
        Assert.Same(vm, other.Name.WeakParent);
        Assert.Same(box, box.GetChildAt(0).GetParentView<View>());
        // The nearest parent view of the box's child is the box, and its page view is the
        // activity.
        Assert.Same(activity, box.GetChildAt(0).GetPageView<Activity>());
    }

    [Fact]
    public void HelpersFindResourcesAndServicesHideTheKeyboardWalkChildrenAndConvertUnits()
    {
        var (activity, root) = Start();
        var (box, plain, text, edit) = ((ViewGroup)root.GetChildAt(0), (ViewGroup)root.GetChildAt(1), root.GetChildAt(2), (EditText)root.GetChildAt(3));
        var (all, top, texts) = (new List<View>(), new List<View>(), new List<TextView>());

        Assert.Equal(activity.Resources.GetIdentifier("inflation_box", "layout", activity.PackageName), activity.GetLayoutId("inflation_box"));
        // A missing layout throws with this message, while a missing drawable gives 0.
        Assert.Equal("There is no layout file with name: inflation_none", Assert.Throws<Exception>(() => activity.GetLayoutId("inflation_none")).Message);
        Assert.Equal(0, activity.GetDrawableId("inflation_box"));
        edit.RequestFocus();
        // The keyboard is shown for the focused field first, so HideKeyboard has something to
        // hide.
        Assert.True(activity.GetSystemService<InputMethodManager>(Java.Lang.Class.FromType(typeof(InputMethodManager))).ShowSoftInput(edit, ShowFlags.Implicit));
        activity.HideKeyboard();
        Assert.False(Device.SoftKeyboardShown);

        root.ForAllChildren(all.Add);
        root.ForAllChildren(top.Add, recursive: false);
        root.ForAllChildren<TextView>(texts.Add);
        // There are nine views in all: seven direct children plus the one inner view of each box.
        // The walk goes depth first, each parent before its children, and the TextView filter
        // keeps the EditText because it derives from TextView.
        Assert.Equal((9, 7), (all.Count, top.Count));
        Assert.Equal(new View[] { box, box.GetChildAt(0), plain, plain.GetChildAt(0), text, edit }, all.Take(6));
        Assert.Equal(new View[] { box.GetChildAt(0), plain.GetChildAt(0), text, edit }, texts);
        // The numbers imply a density of 2: 300 px is 150 dp, 3 px is 1.5 dp, and 16 dp is 32 px.
        Assert.Equal((150f, 1.5f, 32f), (AndroidLayoutHelper.PxToDp(300), AndroidLayoutHelper.PxToDp(3f), AndroidLayoutHelper.DpToPx(16f)));
    }
}
