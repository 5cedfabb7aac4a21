using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Android.Content;
using Android.Util;
using Android.Views;

namespace SolmeTix.Extended.Android;

/// <summary>
/// Inflates layouts through the binding-aware inflater and reads the binding and custom
/// attributes of every view it creates.
/// </summary>
public static class LayoutAttributesHelper
{
    private static readonly List<Resolver> _resolvers = new List<Resolver>();

    public static void RegisterResolver(Resolver resolver) => _resolvers.Add(resolver);

    /// <summary>
    /// The linker is current while the layout inflates, so the views created meanwhile are linked
    /// to it. A layout injected through LayoutInjectingHelper is used instead of the packaged one.
    /// </summary>
    public static ViewFrameLinker BindingInflate(Context context, int layoutId, ViewGroup root, bool attachToRoot)
    {
        var linker = new ViewFrameLinker();
        using (new LinkingRegistrator.StackRegistration(linker))
        {
            var inflater = GetInflater(context);
            var injected = LayoutInjectingHelper.TryGetInjectedLayoutSource(layoutId);
            linker.View = injected == null
                ? inflater.Inflate(layoutId, root, attachToRoot)
                : inflater.Inflate(XmlReader.Create(new MemoryStream(injected)), root, attachToRoot);
        }

        return linker;
    }

    /// <summary>
    /// For a BindableActivity this is its ExtendedLayoutInflater, reached through AndroidContextWrapper.
    /// </summary>
    public static LayoutInflater GetInflater(Context context) => LayoutInflater.From(context);

    public static void ObtainBindingAttributes(View view, Context context, IAttributeSet attrs)
    {
        var linker = LinkingRegistrator.CurrentLinker;
        if (view == null || attrs == null || linker == null)
        {
            return;
        }

        string frameName;
        using (var attributes = context.ObtainStyledAttributes(attrs, Resource.Styleable.SolmeTix))
        {
            frameName = attributes.GetString(Resource.Styleable.SolmeTix_BindFrame);
            attributes.Recycle();
        }

        if (!frameName.IsNullOrWhiteSpace())
        {
            linker.Link(new BindingParameters(view) { BindingFrameNames = [frameName] });
        }
    }

    public static void ObtainCustomAttributes(View view, Context context, IAttributeSet attrs)
    {
        if (view == null || attrs == null)
        {
            return;
        }

        foreach (var resolver in _resolvers)
        {
            using (var attributes = context.ObtainStyledAttributes(attrs, resolver.Styleable))
            {
                if (attributes.HasValue(resolver.Key))
                {
                    resolver.Resolve(view, context, attributes);
                }

                attributes.Recycle();
            }
        }
    }
}
