using SolmeTix.Extended.Core;
using SolmeTix.Trimming;

namespace SolmeTix.Extended.Android;

/// <summary>
/// Provides a base for list cells that are bound to an item viewmodel.
/// </summary>
[ItemView]
[KeepForReflection]
[global::Android.Runtime.Register("solmetix.extended.android.BindableCell")]
public class BindableCell : global::Android.Widget.FrameLayout, IBindableCell, IUnbindable
{
	/// <summary>
	/// The page that owns the list, passed to every binding so cell bindings resolve against that
	/// page.
	/// </summary>
	private readonly Java.Lang.Object _pageView;

	/// <summary>
	/// Must be set before BindItem or Unbind runs, since both use it without a null check.
	/// </summary>
	internal protected ViewFrameLinker AttachedLinker { get; internal set; }


	/// <inheritdoc/>
	public BindableCell(Java.Lang.Object pageView, global::Android.Content.Context context) : base(context)
	{
		_pageView = pageView;
	}

	/// <summary>
	/// The viewmodel that is bound to the attached page.
	/// </summary>
	protected object? ViewModel { get; set; }
	
	/// <inheritdoc/>
	public void BindItem(object viewModel, ItemPositionEnum itemPosition)
	{
		// A reused cell still holds its previous item, so it is unbound before the new one is
		// attached.
		if(ViewModel is not null)
		{
			FrameBinder.Unbind(this);
		}
		
		ViewModel = viewModel;
		// Stored before BindContext so the binding can read the position of the item it is
		// binding.
		AttachedLinker.ExtraParameters["ItemPosition"] = itemPosition;
		// viewModel must implement IBindingContext; any other item throws an InvalidCastException
		// here.
		AttachedLinker.BindContext(_pageView, this, (IBindingContext)viewModel);
		// The hook runs after binding, so overrides see the cell already attached to the new item.
		OnBindedContext(viewModel, itemPosition);
    }
	/// <inheritdoc/>
	protected virtual void OnBindedContext(object viewModel, ItemPositionEnum itemPosition)
	{
		
	}
	/// <inheritdoc/>
	public void Unbind()
	{
		AttachedLinker.UnbindContext();
		// Calling Unbind on a cell with no item passes null to the hook, and the typed subclass
		// then receives null.
		OnUnBindedContext(ViewModel!);
		// Cleared so the next BindItem does not unbind again.
		ViewModel = null;

	}
   
	/// <inheritdoc/>
	protected virtual void OnUnBindedContext(object viewModel)
	{
		
	}
}

/// <summary>
/// Provides a base for list cells that are bound to an item viewmodel of a known type.
/// </summary>
/// <typeparam name="T">The type of the item viewmodel.</typeparam>
[ItemView]
[KeepForReflection]
public class BindableCell<T> : BindableCell
	where T : ExtendedItemVM
{
	/// <summary>
	/// The viewmodel that is bound to the attached page.
	/// </summary>
	protected new T ViewModel { get => (T)base.ViewModel!; set => base.ViewModel = value; }

	/// <inheritdoc/>
	public BindableCell(Java.Lang.Object pageView, global::Android.Content.Context context) : base(pageView, context)
	{
	}

	/// <inheritdoc/>
	protected sealed override void OnBindedContext(object viewModel, ItemPositionEnum itemPosition)
	{
		// Sealed so subclasses only override the typed overload; a mismatched item type throws
		// here.
		OnBindedContext((T)viewModel, itemPosition);
	}

	/// <inheritdoc/>
	protected virtual void OnBindedContext(T viewModel, ItemPositionEnum itemPosition)
	{

	}

	/// <inheritdoc/>
	protected sealed override void OnUnBindedContext(object viewModel)
	{
		// A null viewModel casts to null rather than throwing, so typed overrides must allow null.
		OnUnBindedContext((T)viewModel);
	}

    /// <inheritdoc/>
    protected virtual void OnUnBindedContext(T viewModel)
	{

	}
}
