using System.Collections.Generic;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

/// <summary>
/// Made by one binding-aware inflation: holds the inflated view and every view in it that carries
/// a BindFrame attribute, and binds those views to the frames of a context.
/// </summary>
public class ViewFrameLinker
{
    private readonly List<BindingParameters> _links = new List<BindingParameters>();
    private Java.Lang.Object _pageView;
    private Java.Lang.Object _parentView;

    public global::Android.Views.View View { get; internal set; }

    /// <summary>
    /// Null before the first bind; kept after an unbind so RebindCurrentContext can reuse it.
    /// </summary>
    public IBindingContext Context { get; private set; }

    public IDictionary<string, object> ExtraParameters { get; } = new Dictionary<string, object>();

    internal void Link(BindingParameters parameters) => _links.Add(parameters);

    /// <summary>
    /// Each linked view is bound to the context's sub-frame named by its BindFrame attribute; a
    /// name the context does not know leaves that view unbound.
    /// </summary>
    public void BindContext(Java.Lang.Object pageView, Java.Lang.Object view, IBindingContext context)
    {
        _pageView = pageView;
        _parentView = view;
        Context = context;

        foreach (var link in _links)
        {
            link.View.SetPageView(pageView);
            link.View.SetParentView(view);
            FrameBinder.Bind(link.View, context?.GetSubFrameByName(link.BindingFrameNames[0]));
        }
    }

    public void UnbindContext()
    {
        foreach (var link in _links)
        {
            FrameBinder.Unbind(link.View);
            link.View.SetPageView(null);
            link.View.SetParentView(null);
        }
    }

    public void RebindCurrentContext()
    {
        UnbindContext();
        BindContext(_pageView, _parentView, Context);
    }
}
