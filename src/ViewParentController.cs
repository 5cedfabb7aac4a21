/*
 * Sets a frame's WeakParent to the frame bound to the view's parent view. If there is none, it
 * falls back to the frame bound to the view's page view.
 */
using SolmeTix.Extended.Core;
using Android.Content;
using AndroidX.Fragment.App;
using View = Android.Views.View;

namespace SolmeTix.Extended.Android;

[RunsBeforeAll]
public class ViewParentController : BindingController<View, IFrame>
{
    protected override bool NeedUnbind => false;

    protected override void Bind()
    {
        var parentView = View.GetParentView<Java.Lang.Object>();
        if (parentView != null)
        {
            var parentFrame = FrameBinder.GetBindedFrame(parentView) as IFrame;
            if (parentFrame != null)
            {
                // A parent view with a bound IFrame takes precedence, and the page view is then
                // not consulted.
                Frame.WeakParent = parentFrame;
                return;
            }
        }

        var pageView = View.GetPageView<Java.Lang.Object>();
        if (pageView == null)
        {
            return;
        }

        // If the page view has no bound frame, or that frame is not an IFrame, WeakParent becomes
        // null.
        Frame.WeakParent = FrameBinder.GetBindedFrame(pageView) as IFrame;
    }
}
