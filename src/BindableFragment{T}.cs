using SolmeTix.Extended.Core;
using SolmeTix.Trimming;

namespace SolmeTix.Extended.Android;

/// <summary>
/// Provides a base for fragments that are bound to a page viewmodel.
/// </summary>
/// <typeparam name="T">The type of the page viewmodel.</typeparam>
[PageView]
[KeepForReflection]
public class BindableFragment<T> : BindableFragment
	where T : ExtendedPageVM, new()
{
	/// <inheritdoc/>
	public BindableFragment()
	{
	}

	/// <inheritdoc/>
	protected BindableFragment(nint javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
	{
	}

	/// <inheritdoc/>
	protected override void Bind(ExtendedPageVM viewModel)
	{
		// The frame is bound before the typed hook so controls bind against an attached fragment.
		FrameBinder.Bind(this, viewModel);
		// The typed getter casts base.ViewModel to T and throws if the setter stored another type.
		BindViewModel(ViewModel);
	}

	/// <inheritdoc/>
	public new T ViewModel { get => (T)base.ViewModel; set => base.ViewModel = value; }

	/// <inheritdoc/>
	protected override ExtendedPageVM CreateViewModel()
	{
		// Relies on the new() constraint so no reflection is needed to build the viewmodel.
		return new T();
	}

	/// <inheritdoc/>
	protected virtual void BindViewModel(T viewModel)
	{
		this.BindControls(viewModel);
	}

	/// <inheritdoc/>
	public override System.Type ProvidedViewModelType => typeof(T);

}
