/*
 * Extension contract that receives a bindable dialog fragment with its view model.
 */
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public interface IDialogFragmentExtension : IExtention
{
    void OnExtended(BindableDialogFragment view, ExtendedPageVM viewModel);
}
