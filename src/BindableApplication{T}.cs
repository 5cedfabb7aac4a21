using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

/// <summary>
/// Provides a base for applications that use an MVVM application context VM.
/// </summary>
/// <typeparam name="T">The type of the application context VM.</typeparam>
public abstract class BindableApplication<T> : BindableApplication
where T : ApplicationVM, new()
{
	/// <summary>
	/// Gets the application VM.
	/// </summary>
	public new T Model => (T)base.Model;

	/// <inheritdoc/>
	public BindableApplication()
	{
	}
	/// <inheritdoc/>
	protected BindableApplication(nint javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
	{
	}


	/// <inheritdoc/>
	protected override ApplicationVM ProvideApplicationVM()
	{
		// Each call returns a fresh instance; the base decides when and how often this is called.
		return new T();
	}
}
