/*
 * Tests the bindable application on the simulated device: the order in which activities are
 * tracked, memory and terminate callbacks, the delayed hide and show of the app model, the
 * keyboard frame, and the toast service. The model's IsHidden follows pause and resume with a
 * delay of about two seconds, and SecondsUntil polls for that change with a time limit.
 * AppKeyboardActivity shows an EditText bound to Name and two EditTexts bound to Twice, so the
 * keyboard frame can be tested with a frame that has one view and with a frame that has two.
 */
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Host;
using Android.Widget;
using ExampleApp;
using SolmeTix;
using SolmeTix.Extended.Android;
using SolmeTix.Extended.Core;
using Xunit;

namespace ExtendedAndroidTests;

/// <summary>
/// page_appkeyboard: an EditText bound to Name and two bound to Twice.
/// </summary>
public class AppKeyboardPageVM : ExtendedPageVM
{
    public TextFrame Name { get; } = new TextFrame();
    public TextFrame Twice { get; } = new TextFrame();
}

public class AppKeyboardActivity : BindableActivity<AppKeyboardPageVM>
{
}

public class ApplicationTests : DeviceTest
{
    [Fact]
    public void StartBindsTheAppAndTracksActivitiesInSeenOrder()
    {
        var app = StartApp();
        var main = Device.TopActivity;
        Activity changed = null;
        // Stored in a variable so the same delegate can be removed after the second activity
        // starts.
        Action<Activity> onChanged = a => changed = a;
        BindableApplication.CurrentActivityChanged += onChanged;
        main.StartActivity(new Intent(main, typeof(MainActivity)));
        BindableApplication.CurrentActivityChanged -= onChanged;
        var second = Device.TopActivity;

        Assert.Same(app.Model, FrameBinder.GetBindedFrame(app));
        // AliveActivities lists activities in the order they started; CurrentActivity and
        // FirstAliveActivity both give the newest one.
        Assert.Equal(new[] { main, second }, BindableApplication.AliveActivities);
        Assert.Same(second, changed);
        Assert.Same(second, BindableApplication.CurrentActivity);
        Assert.Same(second, BindableApplication.FirstAliveActivity);
        Assert.Equal(new[] { second }, BindableApplication.GetActivitiesAfterOf(main));
        Device.PressBack();
        Assert.Equal(new[] { main }, BindableApplication.AliveActivities);
        Assert.Same(main, BindableApplication.CurrentActivity);
    }

    [Fact]
    public void LowMemoryWarnsTheModelAndTerminateStopsFollowingTheDevice()
    {
        var app = StartApp();

        app.OnLowMemory();
        // After OnTerminate the app no longer follows the device: turning the screen off doesn't
        // hide the model, and the new activity isn't tracked.
        app.OnTerminate();
        Device.ScreenOff();
        Device.TopActivity.StartActivity(new Intent(app, typeof(MainActivity)));

        Assert.Equal(1, app.Model.MemoryWarningsCount);
        Assert.False(app.Model.IsHidden);
        Assert.Single(BindableApplication.AliveActivities);
    }

    [Fact]
    public void ApplicationManagerGivesTheRunningApp()
    {
        var app = StartApp();

        Assert.Same(app, Service<IApplicationManager>.GetInstance().Application);
    }

    [Fact]
    public void PauseHidesAndResumeShowsTwoSecondsLaterAndAQuickResumeCancelsTheHide()
    {
        var model = StartApp().Model;
        var changes = 0;
        model.PropertyChanged += (_, _) => changes++;

        // A resume soon after a pause cancels the pending hide, so even after 2.3 seconds no
        // property has changed.
        Device.Pause();
        Device.Resume();
        Thread.Sleep(2300);
        Assert.Equal(0, changes);
        Device.Pause();
        // On its own, a pause hides the model about two seconds later, and a resume shows it again
        // after a similar delay.
        Assert.InRange(SecondsUntil(() => model.IsHidden), 1.9, 4);
        Device.Resume();
        Assert.InRange(SecondsUntil(() => !model.IsHidden), 1.9, 4);
    }

    [Fact]
    public void ScreenOffHidesAtOnce()
    {
        var model = StartApp().Model;

        Device.ScreenOff();

        Assert.True(model.IsHidden);
    }

    [Fact]
    public void MemoryTrimHidesOnlyAfterAStop()
    {
        var app = StartApp();

        // A trim while running or paused keeps the model shown; only a UiHidden trim after a stop
        // hides it.
        app.OnTrimMemory(TrimMemory.RunningLow);
        Device.Pause();
        app.OnTrimMemory(TrimMemory.RunningLow);
        Assert.False(app.Model.IsHidden);
        Device.Stop();
        app.OnTrimMemory(TrimMemory.UiHidden);
        Assert.True(app.Model.IsHidden);
    }

    [Fact]
    public void KeyboardFrameFollowsTheCurrentActivityFocusAndSoftKeyboard()
    {
        StartApp();
        // Initialising the keyboard frame before the keyboard page starts means it can follow that
        // page's focus.
        var keyboard = Service<IApplicationManager>.GetInstance().Application.InitializeKeyboard();
        Device.TopActivity.StartActivity(new Intent(Device.TopActivity, typeof(AppKeyboardActivity)));
        var viewModel = ((AppKeyboardActivity)Device.TopActivity).ViewModel;
        var changed = new List<string>();
        keyboard.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        keyboard.FocusedFrame = viewModel.Name;
        Device.RunPending();
        Assert.Same(viewModel.Name, keyboard.FocusedFrame);
        Assert.True(Device.SoftKeyboardShown);
        Assert.True(keyboard.Editing);
        // Compared as a set, because the test checks only which properties changed, not their
        // order or count.
        Assert.Equal(["FocusedFrame", "Editing"], new HashSet<string>(changed));
        keyboard.Editing = false;
        Device.RunPending();
        Assert.False(Device.SoftKeyboardShown);
        Assert.False(keyboard.Editing);
    }

    [Fact]
    public void SoftKeyboardAboveFifteenPercentOfTheRootViewOrAnExposedHardKeyboardCountsAsEditing()
    {
        var (keyboard, viewModel) = StartKeyboardPage();
        var activity = (AppKeyboardActivity)Device.TopActivity;
        var states = new List<KeyboardHidden>();
        activity.SoftKeyboardStateChanged += states.Add;

        // A keyboard 289 high counts as editing and one 288 high doesn't, so the 15 percent limit
        // of the root view lies between the two.
        Device.KeyboardHeight = 289;
        keyboard.FocusedFrame = viewModel.Name;
        Device.RunPending();
        Assert.True(keyboard.Editing);
        Assert.Equal(KeyboardHidden.No, states[^1]);
        keyboard.Editing = false;
        Device.KeyboardHeight = 288;
        keyboard.FocusedFrame = viewModel.Name;
        Device.RunPending();
        Assert.True(Device.SoftKeyboardShown);
        Assert.False(keyboard.Editing);
        Assert.Equal(KeyboardHidden.Yes, states[^1]);

        // An exposed hard keyboard counts as editing whatever the soft keyboard's height.
        activity.OnConfigurationChanged(new Configuration { HardKeyboardHidden = HardKeyboardHidden.No });
        Assert.True(keyboard.Editing);
        activity.OnConfigurationChanged(new Configuration { HardKeyboardHidden = HardKeyboardHidden.Yes });
        Assert.False(keyboard.Editing);
    }

    [Fact]
    public void FocusedFrameRejectsAFrameOfTwoViewsAndNullOrUnboundClearsFocus()
    {
        var (keyboard, viewModel) = StartKeyboardPage();
        keyboard.FocusedFrame = viewModel.Name;

        // Twice is bound to two views, so focusing it throws and focus stays on Name.
        var error = Assert.Throws<Exception>(() => keyboard.FocusedFrame = viewModel.Twice);
        Assert.Equal($"Set FocusedFrame for KeyboardFrame allows only one binded view for frame {viewModel.Twice}. It now has 2 views.", error.Message);
        Assert.Same(viewModel.Name, keyboard.FocusedFrame);
        keyboard.FocusedFrame = null;
        Assert.Null(keyboard.FocusedFrame);
        keyboard.FocusedFrame = viewModel.Name;
        // A frame that isn't bound to any view clears the focus, just as null does.
        keyboard.FocusedFrame = new TextFrame();
        Assert.Null(keyboard.FocusedFrame);
    }

    [Fact]
    public void ToastServiceShowsALongToastOnTheCurrentActivity()
    {
        StartApp();

        Service<IToastService>.GetInstance().ShowSimpleNotification("Saved");

        Assert.Equal("Saved", Device.LastToast.Text);
        Assert.Equal(ToastLength.Long, Device.LastToast.Duration);
        Assert.Same(Device.TopActivity, Device.LastToast.Context);
    }

    private static (IKeyboardFrame, AppKeyboardPageVM) StartKeyboardPage()
    {
        StartApp(typeof(AppKeyboardActivity));
        var keyboard = Service<IApplicationManager>.GetInstance().Application.InitializeKeyboard();
        return (keyboard, ((AppKeyboardActivity)Device.TopActivity).ViewModel);
    }

    /// <summary>
    /// Polls every 20 ms for up to 5 seconds and returns the elapsed seconds even on a timeout, so
    /// a timeout fails the 1.9 to 4 range check.
    /// </summary>
    private static double SecondsUntil(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition() && watch.ElapsedMilliseconds < 5000)
        {
            Thread.Sleep(20);
        }

        return watch.Elapsed.TotalSeconds;
    }
}
