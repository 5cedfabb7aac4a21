/*
 * Bridges a dismissible dialog to an awaitable result through a `TaskCompletionSource`. `Close`
 * completes it with the force-close value, and a dismiss completes it with `default`.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public class NotificationShell<T> : Java.Lang.Object, INotification<T>, IDialogInterfaceOnDismissListener
{
    private readonly T _forceCloseValue;
    
    public readonly TaskCompletionSource<T> Awaiter = new TaskCompletionSource<T>();
    
    public Action CloseDelegate { get; set; }

    public NotificationShell(T forceCloseValue = default)
    {
        _forceCloseValue = forceCloseValue;
    }
    
    public void Close()
    {
        // `TrySetResult` keeps only the first completion, so a later dismiss caused by
        // `CloseDelegate` cannot overwrite it.
        Awaiter.TrySetResult(_forceCloseValue);
        CloseDelegate?.Invoke();
    }

    public Task<T> WaitForResult()
    {
        return Awaiter.Task;
    }
    
    public void OnDismiss(IDialogInterface dialog)
    {
        Awaiter.TrySetResult(default(T));
    }
}
