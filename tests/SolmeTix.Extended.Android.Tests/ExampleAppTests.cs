/*
 * Starts the example app and checks that its main activity is bound to its page view model, with
 * the title, the greeting text view and the first toolbar menu item each bound to the matching
 * frame.
 */
using Android.Host;
using Android.Widget;
using ExampleApp;
using SolmeTix;
using SolmeTix.Extended.Android;
using Xunit;

namespace ExtendedAndroidTests;

public class ExampleAppTests : DeviceTest
{
    [Fact]
    public void MainActivityStartsBoundToItsPageViewModel()
    {
        StartApp();

        var activity = Assert.IsType<MainActivity>(Device.TopActivity);
        var viewModel = activity.ViewModel;
        Assert.Same(viewModel, FrameBinder.GetBindedFrame(activity));
        Assert.Equal("Main", activity.Title);
        var greeting = activity.AttachedLinker.View.FindViewByType<TextView>();
        Assert.Same(viewModel.Greeting, FrameBinder.GetBindedFrame(greeting));
        Assert.Same(viewModel.OpenDetails, FrameBinder.GetBindedFrame(activity.ToolBar.Menu.GetItem(0)));
    }
}
