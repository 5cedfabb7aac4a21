/*
 * Shows short user-facing messages (a yes/no question, error and warning alerts, and a toast)
 * through the extension's Context. Each method returns a NotificationShell whose Awaiter is
 * completed with the outcome. When Context is not an activity or is finishing, nothing is shown
 * and the awaiter is completed at once. Dialogs register the shell as their dismiss listener and
 * set CloseDelegate so the shell can dismiss the dialog.
 */
using Android.Views;
using Android.Widget;
using SolmeTix.Extended.Core;
using System;
using System.TaskExtensionMethods;
using System.Text;

namespace SolmeTix.Extended.Android
{
	public class SimpleInteractionsManagerExtension : AndroidExtension, ISimpleInteractions
	{
		public INotification<NotificationResult> AskUser(string message, string title = null, string cancelButtonTitle = null, string acceptButtonTitle = null)
		{
			// Canceled is the shell's starting value, and it is also what is returned when no
			// dialog can be shown.
			var notification = new NotificationShell<NotificationResult>(NotificationResult.Canceled);

			global::Android.App.Activity activity = this.Context as global::Android.App.Activity;

			if (activity == null || activity.IsFinishing)
			{
				notification.Awaiter.SetResult(NotificationResult.Canceled);

				return notification;
			}

			var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this.Context)
					.SetTitle(title)
					.SetMessage(message)
					.SetPositiveButton(acceptButtonTitle ?? this.Context.Resources?.GetString(global::Android.Resource.String.Yes), (s, e) =>
					{
						// Logs against the fragment's view model when there is one, otherwise the
						// activity's.
						Analytics.LogDialogResult(NotificationResult.Positive, this.Fragment?.ViewModel ?? this.Activity?.ViewModel, message, title);

						// TrySetResult does not throw if the awaiter has already been completed.
						notification.Awaiter.TrySetResult(NotificationResult.Positive);
					}).SetNegativeButton(cancelButtonTitle ?? this.Context.Resources?.GetString(global::Android.Resource.String.No), (s, e) =>
					{
						Analytics.LogDialogResult(NotificationResult.Negative, this.Fragment?.ViewModel ?? this.Activity?.ViewModel, message, title);

						notification.Awaiter.TrySetResult(NotificationResult.Negative);
					}).Create();

			// Lets the holder of the notification close the dialog from code.
			notification.CloseDelegate = () => { alert.Dismiss(); };

			alert.SetOnDismissListener(notification);

			alert.Show();

			return notification;
		}

		public INotification<bool?> ShowError(string message, string title = null, string acceptButtonTitle = null)
		{
			// The shell starts with a null result value.
			var notification = new NotificationShell<bool?>(null);

			global::Android.App.Activity activity = this.Context as global::Android.App.Activity;

			if (activity == null || activity.IsFinishing)
			{
				// Completes as canceled instead of with a value, unlike AskUser, which completes
				// with Canceled.
				notification.Awaiter.SetCanceled();

				return notification;
			}

			var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this.Context)
					.SetTitle(title)
					.SetMessage(message)
					.SetPositiveButton(acceptButtonTitle ?? this.Context.Resources?.GetString(global::Android.Resource.String.Yes), (s, e) =>
					{
						// Only one button, so the only explicit outcome is true.
						notification.Awaiter.TrySetResult(true);
					}).Create();

			notification.CloseDelegate = alert.Dismiss;

			alert.SetOnDismissListener(notification);

			alert.Show();

			return notification;
		}

		public INotification<Void> ShowFastNotification(string message, string title = null)
		{
			NotificationShell<Void> notification = new NotificationShell<Void>(new Void());

			global::Android.App.Activity activity = this.Context as global::Android.App.Activity;

			if (activity == null || activity.IsFinishing)
			{
				notification.Awaiter.SetResult(new Void());

				return notification;
			}

			// Shown for the long toast duration; the title is not part of the toast.
			global::Android.Widget.Toast.MakeText(Context, message, ToastLength.Long)?.Show();

			// Completes right after the toast is shown, not when it disappears.
			notification.Awaiter.SetResult(new Void());

			return notification;
		}

		public INotification<bool?> ShowWarning(string message, string title = null, string acceptButtonTitle = null)
		{
			// Same flow as ShowError: canceled when no activity can show it, true when the button
			// is pressed.
			var notification = new NotificationShell<bool?>(null);

			global::Android.App.Activity activity = this.Context as global::Android.App.Activity;

			if (activity == null || activity.IsFinishing)
			{
				notification.Awaiter.SetCanceled();

				return notification;
			}

			var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this.Context)
					.SetTitle(title)
					.SetMessage(message)
					.SetPositiveButton(acceptButtonTitle ?? this.Context.Resources?.GetString(global::Android.Resource.String.Yes), (s, e) =>
					{
						notification.Awaiter.TrySetResult(true);
					}).Create();

			notification.CloseDelegate = alert.Dismiss;

			alert.SetOnDismissListener(notification);

			alert.Show();

			return notification;
		}
	}
}
