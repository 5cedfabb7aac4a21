/*
 * Shows dialogs and toasts from an extension attached through the base class's OnExtended, so
 * Context and Activity must be set before any call. Each dialog method builds an AlertDialog and
 * wraps it in a NotificationShell, whose CloseDelegate dismisses the dialog and which also serves
 * as the dialog's dismiss listener. The method then shows the dialog and returns the shell at
 * once. The caller learns the outcome when a button handler sets the shell's awaiter result.
 */
using System;
using Android.Content;
using Android.Widget;
using SolmeTix.Extended.Core;
using Void = System.TaskExtentionMethods.Void;

namespace SolmeTix.Extended.Android
{
	public class SimpleInteractionsManagerExtention : AndroidExtention, ISimpleInteractions
	{
        public INotification<NotificationResult> AskUser(string message, 
            string title = null, 
            string cancelButtonTitle = null, 
            string acceptButtonTitle = null)
        {
            NotificationShell<NotificationResult> notification = 
                new NotificationShell<NotificationResult>(NotificationResult.Acepted);

            // The builder is built on Context rather than Activity, so it works even when the host
            // is not a BindableActivity. Null button titles fall back to the platform's Yes and No
            // strings.
            var dlg = new global::Android.Support.V7.App.AlertDialog.Builder(this.Context)
                .SetTitle(title)
                .SetMessage(message)
                .SetIcon(global::Android.Resource.Drawable.IcDialogAlert)
                .SetPositiveButton(acceptButtonTitle??Context.Resources.GetString (global::Android.Resource.String.Yes), (s, e) => {                
                    // Logs the choice against the fragment's view model, falling back to the
                    // activity's view model when there is no fragment.
                    Analytics.LogDialogResult(NotificationResult.Acepted,  this.Fragment?.ViewModel??this.Activity?.ViewModel, message, title);
                    notification.Awaiter.TrySetResult(NotificationResult.Acepted);
                })
                .SetNegativeButton (cancelButtonTitle ?? Context.Resources.GetString (global::Android.Resource.String.No), (s, e) => {
                   Analytics.LogDialogResult(NotificationResult.Denied,  this.Fragment?.ViewModel??this.Activity?.ViewModel, message, title);
                    notification.Awaiter.TrySetResult(NotificationResult.Denied);
				})
                .Create();
            // Lets whoever holds the notification close the dialog from code.
            notification.CloseDelegate = new Action(dlg.Dismiss);
            dlg.SetOnDismissListener(notification);
			dlg.Show ();           
            return notification;
		}

        public INotification<bool?> ShowError(string message, string title = null, string acceptButtonTitle = null)
        {
			NotificationShell<bool?> notification =
				new NotificationShell<bool?>(default(bool?));
            // Unlike AskUser, this uses Activity, which is null when the host is not a
            // BindableActivity.
            var dlg = new global::Android.Support.V7.App.AlertDialog.Builder(this.Activity)
                .SetTitle(title)
				.SetMessage(message)
				.SetIcon(global::Android.Resource.Drawable.IcDialogAlert)
				.SetPositiveButton(acceptButtonTitle ?? Context.Resources.GetString(global::Android.Resource.String.Yes), (s, e) =>
				{					
					// Pressing the single button completes the notification with true; no other
					// result is set here.
					notification.Awaiter.TrySetResult(true);
				})
                .Create();
            notification.CloseDelegate = new Action(dlg.Dismiss);
            dlg.SetOnDismissListener(notification);
			dlg.Show ();
            return notification;
		}

        public INotification<Void> ShowFastNotification(string message, string title = null)
        {
            // The toast needs no answer, so the notification is completed immediately with an
            // empty Void result; title is not used.
            Toast.MakeText(this.Activity, message, ToastLength.Long).Show();
			var notification = new NotificationShell<Void>(default(Void));
			notification.Awaiter.SetResult(default(Void));
			return notification;
		}

        public INotification<bool?> ShowWarning(string message, string title = null, string acceptButtonTitle = null)
		{
			NotificationShell<bool?> notification =
				new NotificationShell<bool?>(default(bool?));

			var dlg = new global::Android.Support.V7.App.AlertDialog.Builder(this.Activity)
                .SetTitle(title)
				.SetMessage(message)
				.SetIcon(global::Android.Resource.Drawable.IcDialogInfo)
				.SetPositiveButton(acceptButtonTitle ?? Context.Resources.GetString(global::Android.Resource.String.Yes), (s, e) =>
				{									
					notification.Awaiter.TrySetResult(true);
				})
                .Create();
            notification.CloseDelegate = new Action(dlg.Dismiss);
            dlg.SetOnDismissListener(notification);
			dlg.Show();
			return notification;
		}
	}
}
