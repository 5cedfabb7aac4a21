/*
 * Extension methods on ICompositionBatch that register factory lambdas for the Android extend
 * controllers, each capturing the caller's isLazy flag. RegisterExtension registers all three
 * controller kinds for one type pair.
 */
using SolmeTix;
using SolmeTix.Extended.Android;


namespace System;

public static class AndroidCompositionExtentionMethods
{
    /// <summary>
    /// B must derive from or implement T, implement IActivityExtention and have a parameterless
    /// constructor; T must be a reference type.
    /// </summary>
    public static void RegisterActivityExtension<T, B>(this ICompositionBatch batch, bool isLazy = false)
        where B : T, IActivityExtention, new()
        where T : class
    {
        // The lambda captures isLazy, so every controller it builds gets the same flag.
        batch.RegisterController(() => new ActivityExtendController<T, B>(isLazy));
    }

    public static void RegisterFragmentExtension<T, B>(this ICompositionBatch batch, bool isLazy = false)
        where B : T, IFragmentExtension, new()
        where T : class
    {
        batch.RegisterController<FragmentExtendController<T, B>>(() => new FragmentExtendController<T, B>(isLazy));
    }

    public static void RegisterDialogFragmentExtension<T, B>(this ICompositionBatch batch, bool isLazy = false)
        where B : T, IDialogFragmentExtension, new()
        where T : class
    {
        batch.RegisterController<DialogFragmentExtendController<T, B>>(() => new DialogFragmentExtendController<T, B>(isLazy));
    }

    /// <summary>
    /// B must implement IAndroidExtension, so one pair gets an activity, fragment and
    /// dialog-fragment controller.
    /// </summary>
    public static void RegisterExtension<T, B>(this ICompositionBatch batch, bool isLazy = false)
        where B : T, IAndroidExtension, new()
        where T : class
    {
        batch.RegisterController<ActivityExtendController<T, B>>(() => new ActivityExtendController<T, B>(isLazy));
        batch.RegisterController<FragmentExtendController<T, B>>(() => new FragmentExtendController<T, B>(isLazy));
        batch.RegisterController<DialogFragmentExtendController<T, B>>(() => new DialogFragmentExtendController<T, B>(isLazy));
    }
}
