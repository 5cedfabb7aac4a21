/*
 * Tests the view factory and the adapters that turn frames into Android views: list cells and
 * sections, a view pager of pages, a spinner and a date picker. The helper types supply the data.
 * AdapterPagerPageVM holds three Details pages for AdapterPagerActivity, AdapterListFrame maps
 * every category to the "Adapter" style and gives category "B" a model of its own, and
 * AdapterSelector turns strings into spinner options. The layout names the factory looks up
 * combine a kind with the lowercased view name, as the error message in the first test shows.
 */
using System;
using System.Linq;
using Android.App;
using Android.Host;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;
using ExampleApp;
using SolmeTix;
using SolmeTix.Android;
using SolmeTix.Extended.Android;
using SolmeTix.Extended.Android.LayoutBinding;
using SolmeTix.Extended.Core;
using Xunit;

namespace ExtendedAndroidTests;

public class AdapterPagerPageVM : ExtendedPageVM
{
    /// <summary>
    /// Three Details pages titled One, Two and Three; the pager shows one page per item, and its
    /// page titles come from these.
    /// </summary>
    public ListFrame<ExtendedPageVM> Pages { get; } = new() { DataSource = [Page("One"), Page("Two"), Page("Three")] };

    public static DetailsPageVM Page(string title) => new() { Title = { Text = title } };
}

[Activity]
public class AdapterPagerActivity : BindableActivity<AdapterPagerPageVM>
{
}

public class AdapterPagerFragment : BindableFragment
{
}

public class AdapterCell(Java.Lang.Object pageView, Android.Content.Context context) : BindableCell(pageView, context)
{
    /// <summary>
    /// Exposes the attached linker so a test can read the ExtraParameters that the adapter sets on
    /// a cell.
    /// </summary>
    public ViewFrameLinker Linker => AttachedLinker;
}

public class AdapterItemVM : ExtendedItemVM
{
    public TextFrame Name { get; } = new();
}

// Category "B" has a model of its own; any other category is its own model.
public class AdapterListFrame : IListFrame
{
    public readonly RawBindingContext BModel = new() { Values = { ["Category"] = "Bee" } };
    public string GetCategoryStyle(string category) => "Adapter";
    /// <summary>
    /// Every category other than "B" uses its own name as the model, so header "A" binds the text
    /// "A".
    /// </summary>
    public object GetCategoryModel(string category) => category == "B" ? BModel : category;
}

public class AdapterSelector(params string[] options) : ISelectorFrame
{
    /// <summary>
    /// A null options array leaves Items null, and the spinner built on it counts 0 items.
    /// </summary>
    public System.Collections.Generic.IEnumerable<ISelectorOption> Items { get; } = options?.Select(o => new AdapterOption(o)).ToArray();
    public string DisplayText => "Chosen";
}

public record AdapterOption(string DisplayText) : ISelectorOption;

public class AdapterTests : DeviceTest
{
    /// <summary>
    /// Returns null when the view contains no TextView.
    /// </summary>
    static string Text(object view) => ((View)view).FindViewByType<TextView>()?.Text;

    [Fact]
    public void ViewFactoryCreatesPagesCellsHeadersFootersAndPrefixedViews()
    {
        StartApp();
        var factory = Service<IViewFactory>.GetInstance();

        var page = Assert.IsType<BindableFragment>(factory.CreateView("Details", "page"));
        Assert.Equal(typeof(DetailsPageVM), page.ProvidedViewModelType);
        Assert.Equal(typeof(AdapterPagerPageVM), Assert.IsType<AdapterPagerFragment>(factory.CreateView("AdapterPager", "Fragment")).ProvidedViewModelType);
        Assert.NotNull(Assert.IsType<AdapterCell>(factory.CreateView("Adapter", "cell")).FindViewByType<TextView>());
        Assert.IsType<TextView>(Assert.IsType<BindableView>(factory.CreateView("Adapter", "header")).GetChildAt(0));
        Assert.IsType<Button>(Assert.IsType<BindableView>(factory.CreateView("Adapter", "footerview")).GetChildAt(0));
        Assert.NotNull(Assert.IsType<BindableView>(factory.CreateView("EncoreDefaultSpinnerView", "Layout")).FindViewByType<TextView>());
        // A missing layout fails with a name built from the kind and the lowercased view name:
        // "footer" and "AdapterNone" give "footer_adapternone".
        var e = Assert.ThrowsAny<Exception>(() => factory.CreateView("AdapterNone", "footer"));
        Assert.Equal("There is no layout file with name: footer_adapternone", e.Message);
    }

    [Fact]
    public void ListAdapterBindsCellsAndSections()
    {
        StartApp();
        var activity = Device.TopActivity;
        var list = new RecyclerView(activity);
        list.SetLayoutManager(new LinearLayoutManager(activity, RecyclerView.Horizontal));
        var frame = new AdapterListFrame();
        var adapter = new IndependentListFrameToListViewAdapter(activity, frame, list, activity,
            new BindingParameters(list) { HeaderLayoutId = activity.GetLayoutId("header_adapter"), VirtualFooterLayoutId = activity.GetLayoutId("footer_adapter") });
        AdapterItemVM first = new(), second = new();

        // The table header is created once and then reused, each virtual footer is new, and the
        // table footer is null because no layout id was set for it.
        Assert.Same(adapter.CreateTableHeaderView(), adapter.CreateTableHeaderView());
        Assert.NotSame(adapter.CreateVirtualFooterView(), adapter.CreateVirtualFooterView());
        Assert.Null(adapter.CreateTableFooterView());

        var cell = Assert.IsType<AdapterCell>(adapter.CreateCellView("Adapter"));
        var name = cell.FindViewByType<TextView>();
        adapter.BindCellView(new CellBindingArgs { Cell = cell, Item = first, PositionInSection = ItemPositionEnum.First });
        Assert.Same(first.Name, FrameBinder.GetBindedFrame(name));
        // Under a horizontal layout manager a cell wraps its width and fills its height.
        Assert.Equal((ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent), (cell.LayoutParameters.Width, cell.LayoutParameters.Height));
        Assert.Same(list, cell.GetParentView<RecyclerView>());
        adapter.BindCellView(new CellBindingArgs { Cell = cell, Item = second, PositionInSection = ItemPositionEnum.Last });
        Assert.Same(second.Name, FrameBinder.GetBindedFrame(name));
        // Binding the cell to a second item also removes every binding to the first item's frames.
        Assert.Empty(FrameBinder.GetBindedViews(first.Name));
        Assert.Equal(ItemPositionEnum.Last, cell.Linker.ExtraParameters["ItemPosition"]);
        // An item with no Name frame leaves the TextView unbound.
        adapter.BindCellView(new CellBindingArgs { Cell = cell, Item = new ExtendedItemVM() });
        Assert.Null(FrameBinder.GetBindedFrame(name));

        var header = (BindableView)adapter.CreateSectionHeaderView("A");
        adapter.BindSectionHeaderView(header, "A");
        var context = header.AttachedLinker.Context;
        Assert.Equal("A", FrameBinder.GetBindedFrame(header.FindViewByType<TextView>()));
        adapter.BindSectionHeaderView(header, "C");
        Assert.Equal("C", FrameBinder.GetBindedFrame(header.FindViewByType<TextView>()));
        // Rebinding a header to another category keeps the same linker context.
        Assert.Same(context, header.AttachedLinker.Context);

        var footer = adapter.CreateSectionFooterView("B");
        adapter.BindSectionFooterView(footer, "B");
        // Category "B" binds the footer to BModel, and its TextView gets the "Bee" value from that
        // model.
        Assert.Same(frame.BModel, FrameBinder.GetBindedFrame(footer));
        Assert.Equal("Bee", FrameBinder.GetBindedFrame(footer.FindViewByType<TextView>()));
    }

    [Fact]
    public void ViewPagerFollowsSelectionBothWays()
    {
        var activity = StartPager(out var pager);
        var pages = activity.ViewModel.Pages;

        Assert.Equal(3, pager.Adapter.Count);
        Assert.Equal("Two", pager.Adapter.GetPageTitleFormatted(1).ToString());

        int[] chosen = [2];
        // Setting the indexes moves the pager and keeps the same array instance; moving the pager
        // instead stores a new array, [1].
        pages.SelectedItemsIndexes = chosen;
        Assert.Equal(2, pager.CurrentItem);
        Assert.Same(chosen, pages.SelectedItemsIndexes);
        pager.CurrentItem = 1;
        Assert.Equal(new[] { 1 }, pages.SelectedItemsIndexes);

        Device.RunPending();
        Assert.All(pages.DataSource, vm => Assert.NotEmpty(FrameBinder.GetBindedViews(vm)));
        // Finishing the activity unbinds all the pages, and the pager stops writing its position
        // back to the selection.
        activity.Finish();
        Assert.All(pages.DataSource, vm => Assert.Empty(FrameBinder.GetBindedViews(vm)));
        pager.CurrentItem = 0;
        Assert.Equal(new[] { 1 }, pages.SelectedItemsIndexes);
    }

    [Fact]
    public void ViewPagerRebuildsItsFragmentsAndUnbindsTheOldOnes()
    {
        var activity = StartPager(out var pager);
        var pages = activity.ViewModel.Pages;
        var old = pages.DataSource;

        // Replacing DataSource rebuilds the adapter: two pages, new fragments bound to the new
        // view models, and the old ones unbound.
        pages.DataSource = [AdapterPagerPageVM.Page("Four"), AdapterPagerPageVM.Page("Five")];
        var adapter = (ListFrameWithViewPagerBinder.ViewPagerFrameAdapter)pager.Adapter;
        Assert.Equal(2, adapter.Count);
        Assert.Equal("Five", adapter.GetPageTitleFormatted(1).ToString());
        Assert.Same(pages.DataSource[1], ((BindableFragment)adapter.GetItem(1)).ViewModel);
        Assert.All(old, vm => Assert.Empty(FrameBinder.GetBindedViews(vm)));
        Device.RunPending();
        Assert.True(adapter.GetItem(0).IsAdded);
    }

    /// <summary>
    /// The pager is the activity's root view, and the pending run lets its fragments attach before
    /// the tests read them.
    /// </summary>
    static AdapterPagerActivity StartPager(out ViewPager pager)
    {
        StartApp(typeof(AdapterPagerActivity));
        Device.RunPending();
        var activity = (AdapterPagerActivity)Device.TopActivity;
        pager = (ViewPager)activity.AttachedLinker.View;
        return activity;
    }

    [Fact]
    public void SpinnerAndDatePickerAdaptersShowTheFrame()
    {
        StartApp();
        var activity = Device.TopActivity;
        var spinner = new ExtendedSpinnerAdapter(new AdapterSelector("Red", "Blue"), activity,
            new BindingParameters(null) { SelectorLayoutId = activity.GetLayoutId("header_adapter") });

        Assert.Equal(2, spinner.Count);
        // An index past the end gives null.
        Assert.Null(spinner[2]);
        // The closed spinner shows DisplayText, the drop-down shows the option's own text, and
        // building the drop-down item writes exactly one log line that mentions SpinnerItemLayout.
        Assert.Equal("Chosen", Text(spinner.GetView(1, null, null)));
        var before = Log.Lines.Count;
        Assert.Equal("Blue", Text(spinner.GetDropDownView(1, null, null)));
        Assert.Contains("SpinnerItemLayout", Log.Lines.Skip(before).Single());
        Assert.Equal(0, new ExtendedSpinnerAdapter(new AdapterSelector(null), activity, new BindingParameters(null)).Count);

        // The picker theme is the DateTimePickerStyle value from the binding parameters.
        Assert.Equal(7, new ExtendedDateTimePickerAdapter(new DateTimeFrame(), new BindingParameters(null) { DateTimePickerStyle = 7 }).GetPickerTheme());
    }
}
