namespace SolmeTix.Extended.Android;

/// <summary>
/// An extension that can attach to an activity, a fragment or a dialog fragment page.
/// </summary>
public interface IAndroidExtension : IActivityExtention, IFragmentExtension, IDialogFragmentExtension
{
}

/// <summary>
/// The older extension contract: fragment and activity pages only.
/// </summary>
public interface IAndroidExtention : IFragmentExtention, IActivityExtention
{
}
