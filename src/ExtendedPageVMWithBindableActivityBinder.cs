/*
 * Copies the page title's display text onto the activity title. It binds only when the frame has a
 * title and refreshes on each DisplayText change.
 */
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public class ExtendedPageVMWithBindableActivityBinder : BindingController<BindableActivity, ExtendedPageVM>
{
    protected override bool CanBind => Frame.Title != null;

    protected override void Bind()
    {
        SubscribeOnPropertyChanged(Frame.Title, nameof(Frame.Title.DisplayText), UpdateTitle);
        UpdateTitle();
    }

    private void UpdateTitle()
    {
        View.Title = Frame.Title?.DisplayText;
    }
}
