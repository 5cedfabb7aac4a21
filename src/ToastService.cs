/*
 * Shows a long toast on the current activity's UI thread. If no current activity is set, the
 * message is dropped.
 */
using Android.Widget;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public class ToastService : IToastService
{
    public void ShowSimpleNotification(string message)
    {
        var context = BindableApplication.CurrentActivity;
        context?.RunOnUiThread(() =>
        {
            global::Android.Widget.Toast.MakeText(context, message, ToastLength.Long)
                .Show();
        });
    }
}
