/*
 * Shows Android alert dialogs and toasts and hands the caller an awaitable notification whose task
 * completes when the user answers, the dialog is dismissed, or the caller closes it. Each dialog
 * method creates a shell object holding a TaskCompletionSource, wires the button clicks to
 * complete it, points the shell's CloseDelegate at the dialog's Dismiss, registers the shell as
 * the dismiss listener, then shows the dialog. All completions use TrySetResult, so the first
 * event to arrive fixes the result and later ones are ignored.
 */
using System;
using Android.Support.V7.App;
using SolmeTix.Extended.Core;
using Android.Widget;
using System.TaskExtentionMethods;
using System.Threading.Tasks;
using SolmeTix.Extended.Android;

namespace SolmeTix.Extended.Extentions
{
    public class SimpleInteractionsManagerExtention : AndroidExtention, ISimpleInteractions
    {
        /// <summary>
        /// Accept completes with Ok and cancel with Cancel. Any other dismissal also yields Cancel
        /// through OnDismiss, while Close yields NotAnswered.
        /// </summary>
        public INotification<NotificationResult> AskUser(string message, string title = null, string
        cancelButtonTitle = null, string acceptButtonTitle = null)
        {
            NotificationShellWithResult notification = new NotificationShellWithResult();

            AlertDialog dialog = new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetIcon(global::Android.Resource.Drawable.IcDialogAlert)
                .SetPositiveButton(acceptButtonTitle ?? Context.Resources.GetString(global::Android.Resource.String.Yes), (s, e) => notification.Awaiter.TrySetResult(NotificationResult.Ok))
                .SetNegativeButton(cancelButtonTitle ?? Context.Resources.GetString(global::Android.Resource.String.No), (s, e) => notification.Awaiter.TrySetResult(NotificationResult.Cancel))
                .Create();

            // SUPER imoortant to make all sequence run smooth
            notification.CloseDelegate = dialog.Dismiss;

            // add more events
            dialog.SetOnDismissListener(notification);

            dialog.Show();

            return notification;
        }

        /// <summary>
        /// Has only an accept button, so awaiting callers get true on accept and null, the default
        /// for bool?, when the dialog is dismissed or closed.
        /// </summary>
        public INotification<bool?> ShowError(string message, string title = null, string acceptButtonTitle = null)
        {
            NotificationShell<bool?> notification = new NotificationShell<bool?>();

            AlertDialog dialog = new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(acceptButtonTitle ?? Context.Resources.GetString(global::Android.Resource.String.Yes), (s, e) => notification.Awaiter.TrySetResult(true))
                .SetIcon(global::Android.Resource.Drawable.IcDialogAlert)
                .Create();


            // SUPER imoortant to make all sequence run smooth
            notification.CloseDelegate = dialog.Dismiss;


            // add more events
            dialog.SetOnDismissListener(notification);

            dialog.Show();

            return notification;
        }

        /// <summary>
        /// The title is never used. The returned task is already complete, so awaiting it does not
        /// wait for the toast, and Close has no dialog to dismiss because CloseDelegate stays null.
        /// </summary>
        public INotification<Void> ShowFastNotification(string message, string title = null)
        {
            Toast.MakeText(Activity, message, ToastLength.Long).Show();

            NotificationShell<Void> s = new NotificationShell<Void>();
            // SetResult cannot throw here because the completion source was just created and
            // nothing else has completed it.
            s.Awaiter.SetResult(default(Void));
            return s;
        }

        /// <summary>
        /// Same flow as ShowError, differing only in the info icon.
        /// </summary>
        public INotification<bool?> ShowWarning(string message, string title = null, string acceptButtonTitle = null)
        {
            NotificationShell<bool?> notification = new NotificationShell<bool?>();

            AlertDialog dialog = new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetIcon(global::Android.Resource.Drawable.IcDialogInfo)
                .SetPositiveButton(acceptButtonTitle ?? Context.Resources.GetString(global::Android.Resource.String.Yes), (s, e) => notification.Awaiter.TrySetResult(true))
                .Create();


            // SUPER imoortant to make all sequence run smooth
            notification.CloseDelegate = dialog.Dismiss;


            // add more events
            dialog.SetOnDismissListener(notification);

            dialog.Show();

            return notification;
        }

        /// <summary>
        /// Derives from Java.Lang.Object so Android can call it back as the dialog's dismiss
        /// listener.
        /// </summary>
        class NotificationShellWithResult : Java.Lang.Object, INotification<NotificationResult>, global::Android.Content.IDialogInterfaceOnDismissListener
        {
            public readonly TaskCompletionSource<NotificationResult> Awaiter = new TaskCompletionSource<NotificationResult>();
            public Action CloseDelegate { get; set; }

            public void Close()
            {
                // Setting NotAnswered before dismissing matters, because the OnDismiss callback
                // that follows would otherwise record Cancel.
                Awaiter.TrySetResult(NotificationResult.NotAnswered);
                CloseDelegate?.Invoke();
            }

            public Task<NotificationResult> WaitForResult()
            {
                return Awaiter.Task;
            }

            public void OnDismiss(global::Android.Content.IDialogInterface dialog)
            {
                // Reached after a button click too, but the click's result is already set, so this
                // only takes effect for dismissals without an answer.
                Awaiter.TrySetResult(NotificationResult.Cancel);
            }
        }

        /// <summary>
        /// Close and dismissal both complete with default(T), so they cannot be told apart from
        /// each other.
        /// </summary>
        class NotificationShell<T> : Java.Lang.Object, INotification<T>, global::Android.Content.IDialogInterfaceOnDismissListener
        {
            public readonly TaskCompletionSource<T> Awaiter = new TaskCompletionSource<T>();
            public Action CloseDelegate { get; set; }

            public void Close()
            {
                Awaiter.TrySetResult(default(T));
                CloseDelegate?.Invoke();
            }

            public Task<T> WaitForResult()
            {
                return Awaiter.Task;
            }

            public void OnDismiss(global::Android.Content.IDialogInterface dialog)
            {
                Awaiter.TrySetResult(default(T));
            }
        }
    }
}
