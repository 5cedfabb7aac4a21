using System;
using Android.Content;

namespace SolmeTix.Extended.Android;

/// <summary>
/// Raises every activity result the page receives, cancelled ones included.
/// </summary>
public interface IActivityResultProvider
{
    event Action<int, global::Android.App.Result, Intent> ActivityResult;
}
