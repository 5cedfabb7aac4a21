using SolmeTix.Extended.Core;
using SolmeTix.Trimming;

namespace SolmeTix.Extended.Android;

/// <summary>
/// Provides a base for activities that are bound to a page viewmodel.
/// </summary>
/// <typeparam name="T">The type of the page viewmodel.</typeparam>
[PageView]
[KeepForReflection]
public abstract class BindableActivity<T> : BindableActivity
	where T : ExtendedPageVM, new()
{
	/// <inheritdoc/>
	public BindableActivity()
	{
	}

	/// <inheritdoc/>
	protected BindableActivity(nint javaReference, global::Android.Runtime.JniHandleOwnership transfer)
		: base(javaReference, transfer)
	{
	}
	/// <inheritdoc/>
	public override ExtendedPageVM CreateViewModel()
	{
		// The new() constraint on T lets the base create the page viewmodel without reflection;
		// ProvidedViewModelType reports the same type.
		return new T();
	}

	/// <inheritdoc/>
	protected override void Bind(ExtendedPageVM viewModel)
	{
		// Frame binding runs first so that the typed hook below sees a page already attached to
		// its viewmodel.
		FrameBinder.Bind(this, viewModel);
		// Reads the typed ViewModel property, which casts base.ViewModel to T and throws if it
		// holds another type.
		BindViewModel(ViewModel);
	}

	/// <summary>
	/// When overridden, binds the page to the viewmodel.
	/// </summary>
	/// <param name="viewModel">Viewmodel to be bound.</param>
	protected virtual void BindViewModel(T viewModel)
	{
		this.BindControls(viewModel);
	}

	/// <summary>
	/// Gets the page ViewModel
	/// </summary>
	public new T ViewModel => (T)base.ViewModel;

	/// <inheritdoc/>
	public override System.Type ProvidedViewModelType => typeof(T);
}
