/*
 * Device tests for the simple interactions a page view model exposes through
 * As<ISimpleInteractions>(): ask-user, error and warning dialogs, and fast notifications. Each
 * test starts an activity, gets a view model from it or from a fragment added to it, calls an
 * interaction, and reads Device.ShownDialog or the toasts. It then presses buttons or goes back
 * and checks the notification's result and the Analytics log. Two helper activities cover asking
 * while the activity finishes and hosting a fragment on an activity without a page view model.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Host;
using Android.Widget;
using ExampleApp;
using SolmeTix.Extended.Android;
using SolmeTix.Extended.Core;
using Xunit;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace ExtendedAndroidTests;

public class InteractHostPageVM : ExtendedPageVM
{
}

// page_interacthost is one container; pressing back finishes the activity and then asks.
[Activity]
public class InteractHostActivity : BindableActivity<InteractHostPageVM>
{
    /// <summary>
    /// Set in OnBackPressed after Finish(), so a test can read the notification created on an
    /// already finishing activity.
    /// </summary>
    public INotification<NotificationResult> LateAnswer;

    public override void OnBackPressed()
    {
        Finish();
        // Asking after Finish() sends the request to a finishing activity;
        // OnAFinishingOrGoneActivityNothingIsShown expects it to complete as Canceled.
        LateAnswer = ViewModel.As<ISimpleInteractions>().AskUser("late");
    }
}

// A plain host activity: one container, no page view model.
[Activity]
public class PlainHostActivity : AndroidX.AppCompat.App.AppCompatActivity
{
    protected override void OnCreate(Android.OS.Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // Id 7 is the container the plain-host test adds its fragment to, so both values must stay
        // equal.
        SetContentView(new FrameLayout(this) { Id = 7 });
    }
}

public class InteractionTests : DeviceTest
{
    /// <summary>
    /// The out view model lets a test compare it with the PageVM logged in Analytics.
    /// </summary>
    private static ISimpleInteractions OnMainPage(out ExtendedPageVM viewModel)
    {
        StartApp();
        viewModel = ((MainActivity)Device.TopActivity).ViewModel;
        return viewModel.As<ISimpleInteractions>();
    }

    // The result, once the notification has completed (never waits).
    private static T Done<T>(INotification<T> notification)
    {
        var task = notification.WaitForResult();
        // A canceled, faulted or still pending task fails here instead of blocking the test.
        Assert.True(task.IsCompletedSuccessfully);
        return task.Result;
    }

    /// <summary>
    /// The cast fails if no dialog is shown or it is not an AlertDialog; the enum value is used as
    /// the button id.
    /// </summary>
    private static void Press(DialogButtonType button) =>
        ((AlertDialog)Device.ShownDialog).GetButton((int)button).PerformClick();

    [Fact]
    public void AskUserOnAnActivityPageShowsTheDialogAndGivesThePressedAnswer()
    {
        // Arguments are message, title, negative text, positive text, as the assertions below
        // show.
        var notification = OnMainPage(out var viewModel).AskUser("Delete?", "Files", "Keep", "Delete");

        var dialog = Assert.IsType<AlertDialog>(Device.ShownDialog);
        Assert.Equal(("Files", "Delete?"), (dialog.Title, dialog.Message));
        Assert.Equal("Keep", dialog.GetButton((int)DialogButtonType.Negative).Text);
        Assert.Equal("Delete", dialog.GetButton((int)DialogButtonType.Positive).Text);
        Press(DialogButtonType.Positive);

        Assert.Equal(NotificationResult.Positive, Done(notification));
        Assert.Null(Device.ShownDialog);
        var logged = Analytics.DialogResults.Last();
        Assert.Equal((NotificationResult.Positive, viewModel, "Delete?"), (logged.Result, logged.PageVM, logged.Message));
    }

    [Fact]
    public void AskUserOnAFragmentPageUsesYesAndNoAndLogsTheFragmentsViewModel()
    {
        StartApp(typeof(InteractHostActivity));
        var host = (BindableActivity)Device.TopActivity;
        var fragment = new BindableFragment<DetailsPageVM>();
        host.SupportFragmentManager.BeginTransaction().Add(host.AttachedLinker.View.Id, fragment, "f").Commit();
        // Runs the committed transaction so the fragment is attached and its ViewModel exists
        // before asking.
        Device.RunPending();

        var notification = fragment.ViewModel.As<ISimpleInteractions>().AskUser("Sure?");
        var dialog = (AlertDialog)Device.ShownDialog;
        // With only a message given, the buttons default to Yes and No.
        Assert.Equal("Yes", dialog.GetButton((int)DialogButtonType.Positive).Text);
        Assert.Equal("No", dialog.GetButton((int)DialogButtonType.Negative).Text);
        Press(DialogButtonType.Negative);

        Assert.Equal(NotificationResult.Negative, Done(notification));
        Assert.Same(fragment.ViewModel, Analytics.DialogResults.Last().PageVM);
    }

    [Fact]
    public void AFragmentPageOnAPlainHostShowsErrorsAndToastsOnThatHost()
    {
        StartApp(typeof(PlainHostActivity));
        var host = (AndroidX.AppCompat.App.AppCompatActivity)Device.TopActivity;
        var fragment = new BindableFragment<DetailsPageVM>();
        host.SupportFragmentManager.BeginTransaction().Add(7, fragment, "f").Commit();
        Device.RunPending();
        var interactions = fragment.ViewModel.As<ISimpleInteractions>();

        interactions.ShowFastNotification("Saved");
        // The toast uses the host activity as its context.
        Assert.Same(host, Device.LastToast.Context);
        interactions.ShowWarning("Careful");
        interactions.ShowError("Failed");
        // Finishing the host while the warning and error dialogs are open must leave no dialog
        // shown after the pending work runs.
        host.Finish();
        Device.RunPending();
        Assert.Null(Device.ShownDialog);
    }

    [Fact]
    public void CloseAndDismissCompleteTheNotificationAndTheFirstCompletionWins()
    {
        var interactions = OnMainPage(out _);
        var closed = interactions.AskUser("a");
        // Closing before any answer completes with Canceled and removes the dialog.
        closed.Close();
        Assert.Null(Device.ShownDialog);
        var dismissed = interactions.AskUser("b");
        // Back dismisses dialog "b", which completes it as Canceled.
        Device.PressBack();
        var answered = interactions.ShowError("c");
        Press(DialogButtonType.Positive);
        // The positive press has already completed this notification with true, so this Close
        // leaves it unchanged.
        answered.Close();

        Assert.Null(Device.ShownDialog);
        Assert.Equal(NotificationResult.Canceled, Done(closed));
        Assert.Equal(NotificationResult.Canceled, Done(dismissed));
        Assert.True(Done(answered));
    }

    [Fact]
    public void ErrorAndWarningShowOneButtonAndAFastNotificationIsALongToast()
    {
        var interactions = OnMainPage(out _);
        var error = interactions.ShowError("Failed", "Oops", "OK");
        var dialog = (AlertDialog)Device.ShownDialog;
        // Error dialogs have no negative button.
        Assert.Null(dialog.GetButton((int)DialogButtonType.Negative));
        Press(DialogButtonType.Positive);
        var warning = interactions.ShowWarning("Careful");
        Press(DialogButtonType.Positive);
        var toast = interactions.ShowFastNotification("Saved");

        Assert.Equal(("Oops", "Failed", "OK"), (dialog.Title, dialog.Message, dialog.GetButton((int)DialogButtonType.Positive).Text));
        Assert.True(Done(error));
        Assert.True(Done(warning));
        // Only successful completion is checked; the toast notification's value is not used.
        Done(toast);
        Assert.Equal(("Saved", ToastLength.Long), (Device.LastToast.Text, Device.LastToast.Duration));
    }

    [Fact]
    public void OnAFinishingOrGoneActivityNothingIsShown()
    {
        StartApp(typeof(InteractHostActivity));
        var host = (InteractHostActivity)Device.TopActivity;
        var interactions = host.ViewModel.As<ISimpleInteractions>();
        // Triggers InteractHostActivity.OnBackPressed, which finishes the activity and then asks
        // "late".
        Device.PressBack();

        Assert.Equal(NotificationResult.Canceled, Done(host.LateAnswer));
        Assert.Equal(NotificationResult.Canceled, Done(interactions.AskUser("gone")));
        // Unlike AskUser, which completes with Canceled, error and warning on a gone activity end
        // as a canceled task.
        Assert.True(interactions.ShowError("gone").WaitForResult().IsCanceled);
        Assert.True(interactions.ShowWarning("gone").WaitForResult().IsCanceled);
        // The fast notification still completes successfully even though no toast is shown.
        Done(interactions.ShowFastNotification("gone"));
        Assert.Null(Device.ShownDialog);
        Assert.Empty(Device.Toasts);
    }
}
