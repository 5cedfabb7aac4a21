/*
 * Connects the view's attached linker to its page view, the view and the frame on bind, and
 * disconnects it on unbind.
 */
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public class BindableViewLinkerBindingController : BindingController<BindableView, IBindingContext>
{
    protected override void Bind()
    {
        View.AttachedLinker.BindContext(View.GetPageView<Java.Lang.Object>(), View, Frame);
    }

    protected override void Unbind()
    {
        View.AttachedLinker.UnbindContext();

        base.Unbind();
    }
}
