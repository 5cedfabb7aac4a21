/*
 * Four controllers, one each for application, activity, dialog fragment and fragment views, pass
 * the created extension to its OnExtended along with the view and the frame cast to the view model
 * type it expects. Each is marked RunsBeforeAll and forwards isLazy unchanged to the base
 * ExtendController.
 */
using SolmeTix.Extended.Core;
using AndroidX.Fragment.App;

namespace SolmeTix.Extended.Android;

[RunsBeforeAll]
public class ApplicationExtendController<T, B> : ExtendController<BindableApplication, T, B>
    where T : class
    where B : T, IApplicationExtention, new()
{
    public ApplicationExtendController(bool isLazy = false)
        : base(isLazy)
    {
    }

    protected override void OnExtended()
    {
        // The as cast yields null when the frame is not an ApplicationVM, and that null is passed
        // on to the extension.
        Extention.OnExtended(View, Frame as ApplicationVM);
    }
}


[RunsBeforeAll]
public sealed class ActivityExtendController<T, B> : ExtendController<BindableActivity, T, B>
    where T : class
    where B : T, IActivityExtention, new()
{
    public ActivityExtendController(bool isLazy = false)
        : base(isLazy)
    {
    }

    protected override void OnExtended()
    {
        // Same pattern as above, with the frame cast to ExtendedPageVM, or null if it is another
        // type.
        Extention.OnExtended(View, Frame as ExtendedPageVM);
    }
}


[RunsBeforeAll]
public sealed class DialogFragmentExtendController<T, B> : ExtendController<BindableDialogFragment, T, B>
    where T : class
    where B : T, IDialogFragmentExtension, new()
{
    public DialogFragmentExtendController(bool isLazy = false)
        : base(isLazy)
    {
    }

    protected override void OnExtended()
    {
        Extention.OnExtended(View, Frame as ExtendedPageVM);
    }
}


[RunsBeforeAll]
public sealed class FragmentExtendController<T, B> : ExtendController<BindableFragment, T, B>
    where T : class
    where B : T, IFragmentExtension, new()
{
    public FragmentExtendController(bool isLazy = false)
        : base(isLazy)
    {
    }

    protected override void OnExtended()
    {
        Extention.OnExtended(View, Frame as ExtendedPageVM);
    }
}
