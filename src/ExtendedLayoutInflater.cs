/*
 * Inflates layouts through a LayoutInflater that also acts as its own factory, so each inflated
 * tag goes through the OnCreateView overloads. Each overload expands the tag into a fully
 * qualified Java class name and tries to create the view. It then passes the view, context and
 * attributes to LayoutAttributesHelper for binding and custom attributes. Creation first tries
 * reflection with a no-argument constructor, then falls back to the base inflater's CreateView. On
 * API P and lower, the base CreateView is called with the private mConstructorArgs context
 * temporarily swapped.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Java.Lang;
using Java.Lang.Reflect;

namespace SolmeTix.Extended.Android;

/// <summary>
/// Provides an extended layout inflater that enables custom layout inflation features and integrates with a specific activity context.
/// </summary>
public class ExtendedLayoutInflater : LayoutInflater,
    LayoutInflater.IFactory
{
    /// <summary>
    /// Clones receive this same activity rather than the context they are cloned into.
    /// </summary>
    private readonly BindableActivity _activity;
    /// <summary>
    /// Reflected handle to LayoutInflater.mConstructorArgs, looked up lazily on the first creation
    /// that needs it on API P or lower, then reused.
    /// </summary>
    private Field? _constructorArgs;

    /// <summary>
    /// Creates a new instance for the given activity and registers itself as the view factory.
    /// </summary>
    /// <param name="activity">Specifies the activity instance that owns the layout inflater.</param>
    public ExtendedLayoutInflater(BindableActivity activity) : base(activity)
    {
        _activity = activity;
        // Registering itself as Factory routes tags through the explicit IFactory.OnCreateView at
        // the end of the class.
        Factory = this;
    }

    /// <summary>
    /// Creates a new instance from an existing one with a new Context. 
    /// This method is used when a new LayoutInflater is needed with a specific Context, such as when a new Activity or UI component is being created. 
    /// </summary>
    public ExtendedLayoutInflater(ExtendedLayoutInflater inflater, BindableActivity activity) : base(inflater, activity)
    {
        _activity = activity;
    }

    public override LayoutInflater? CloneInContext(Context? newContext)
    {
        // newContext is ignored, so the clone is always built on the stored activity.
        return new ExtendedLayoutInflater(this, _activity);
    }

    protected override View OnCreateView(View? parent, string? name, IAttributeSet? attrs)
    {
        var view = CreateCustomViewInternal(parent, null, RestoreName(name), Context!, attrs);
        LayoutAttributesHelper.ObtainBindingAttributes(view, Context!, attrs);
        LayoutAttributesHelper.ObtainCustomAttributes(view, Context!, attrs);

        return view;
    }

    protected override View OnCreateView(string? name, IAttributeSet? attrs)
    {
        var view = CreateCustomViewInternal(null, null, RestoreName(name), Context!, attrs);
        LayoutAttributesHelper.ObtainBindingAttributes(view, Context!, attrs);
        LayoutAttributesHelper.ObtainCustomAttributes(view, Context!, attrs);

        return view;
    }

    public override View? OnCreateView(Context viewContext, View? parent, string? name, IAttributeSet? attrs)
    {
        var view = CreateCustomViewInternal(parent, null, RestoreName(name), viewContext, attrs);
        LayoutAttributesHelper.ObtainBindingAttributes(view, viewContext, attrs);
        LayoutAttributesHelper.ObtainCustomAttributes(view, viewContext, attrs);

        return view;
    }

    private string RestoreName(string? name)
    {
        string fullName;
        // The View, ViewGroup and ViewStub check runs before the dot check. For example,
        // "TextView" becomes "android.widget.TextView", "WebView" becomes
        // "android.webkit.WebView", and "com.x.MyView" is kept unchanged. A null name throws here.
        if (name.Equals("View") || name.Equals("ViewGroup") || name.Equals("ViewStub"))
            fullName = "android.view." + name;
        else if (name.Contains("."))
            fullName = name;
        else if (name.Equals("WebView"))
            fullName = "android.webkit." + name;
        else
            fullName = "android.widget." + name;

        return fullName;
    }

    protected View? CreateCustomViewInternal(View? parent, View? view, string? name, Context viewContext, IAttributeSet? attrs)
    {
        // A view passed in non-null is returned untouched. Only dotted names are attempted, which
        // RestoreName always produces.
        if (view == null && name!.IndexOf('.') > -1)
        {
            // For com.android.internal classes, the reflective CreateView is skipped and view
            // stays null, so the base inflater handles them.
            if (!name!.StartsWith("com.android.internal."))
                view = CreateView(parent, name, viewContext, attrs);

            if (view == null)
            {
                Java.Lang.Object[]? constructorArgsCache = null;
                Java.Lang.Object? lastContext = null;

                // On P and lower, the base three-argument CreateView takes its context from
                // mConstructorArgs[0], so viewContext is written into that slot first.
                if (global::Android.OS.Build.VERSION.SdkInt <= global::Android.OS.BuildVersionCodes.P)
                {
                    if (_constructorArgs == null)
                    {
                        //slightly expensive
                        var layoutInflaterClassFromJava = Class.FromType(typeof(LayoutInflater));

                        _constructorArgs = layoutInflaterClassFromJava.GetDeclaredField("mConstructorArgs");
                        _constructorArgs.Accessible = true;
                    }

                    constructorArgsCache = (Java.Lang.Object[])_constructorArgs.Get(this)!;
                    lastContext = constructorArgsCache![0];
                    constructorArgsCache[0] = viewContext;

                    _constructorArgs.Set(this, constructorArgsCache);
                }

                try
                {
                    // Above P, the base overload accepts the context directly, so no field swap is
                    // needed.
                    if (global::Android.OS.Build.VERSION.SdkInt > global::Android.OS.BuildVersionCodes.P)
                        view = CreateView(viewContext, name, null, attrs);
                    else
                        view = CreateView(name, null, attrs);
                }
                catch (Java.Lang.ClassNotFoundException) { }
                finally
                {
                    // Runs even when CreateView throws, putting the previous context back so later
                    // inflations do not keep this viewContext.
                    if (global::Android.OS.Build.VERSION.SdkInt <= global::Android.OS.BuildVersionCodes.P)
                    {
                        constructorArgsCache![0] = lastContext;
                        _constructorArgs!.Set(this, constructorArgsCache);
                    }
                }
            }
        }

        return view;
    }

    public virtual View? CreateView(View? parent, string? name, Context? context, IAttributeSet? attrs)
    {
        Class c = null!;
        try
        {
            // Any failure to load the class returns null, which lets CreateCustomViewInternal fall
            // back to the base inflater.
            c = Class.ForName(name!);
        }
        catch
        {
            return null!;
        }

        if (c == null)
            return null;

        try
        {
            // Only the no-argument constructor is used, so context and attrs are not passed to the
            // view. A non-View class or a throwing constructor yields null.
            return c.NewInstance() as View;
        }
        catch (System.Threading.ThreadAbortException)
        {
            throw;
        }
        catch (System.Exception)
        {
            return null;
        }
    }

    View? LayoutInflater.IFactory.OnCreateView(string name, Context context, IAttributeSet? attrs)
    {
        // Forwards to the two-argument overload, which uses this inflater's own Context rather
        // than the context argument.
        return OnCreateView(name, attrs);
    }
}
