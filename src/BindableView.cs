/*
 * Provides a frame layout that serves as a header, footer or item view and is bound to a context
 * through an attached linker together with a page object. Only the first constructor stores that
 * page; with the other constructors it remains null when binding. After the linker binds,
 * OnBindContext gives subclasses a hook to react.
 */
using SolmeTix.Extended.Core;
using SolmeTix.Trimming;

namespace SolmeTix.Extended.Android;

/// <summary>
/// Provides a base for header, footer and item views that are bound to a context.
/// </summary>
[HeaderView]
[FooterView]
[ItemView]
[KeepForReflection]
[global::Android.Runtime.Register("solmetix.extended.android.BindableView")]
public class BindableView : global::Android.Widget.FrameLayout
{
	private readonly Java.Lang.Object _pageView;

	/// <summary>
	/// Must be assigned before Bind is called, because Bind uses it directly.
	/// </summary>
	public ViewFrameLinker AttachedLinker { get; internal set; }

	/// <inheritdoc/>
	public BindableView(Java.Lang.Object pageView, global::Android.Content.Context context) : base(context)
	{
		_pageView = pageView;
	}

	/// <inheritdoc/>
	public BindableView(global::Android.Content.Context context) : base(context)
	{
	}

	/// <inheritdoc/>
	public BindableView(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs)
	{
	}

	/// <inheritdoc/>
	public BindableView(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
	{
	}

	/// <inheritdoc/>
	public BindableView(global::Android.Content.Context context, global::Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
	{
	}

	/// <inheritdoc/>
	protected BindableView(nint javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
	{
	}

	/// <summary>
	/// Passes the stored page, this view and the context to the linker, and only afterwards calls
	/// OnBindContext.
	/// </summary>
	internal void Bind(IBindingContext context)
	{
		AttachedLinker.BindContext(_pageView, this, context);
		OnBindContext();
	}

	/// <inheritdoc/>
	protected virtual void OnBindContext()
    {
		
    }
}
