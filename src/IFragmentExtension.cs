/*
 * Extension contract that receives a bindable fragment with its page view model.
 */
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public interface IFragmentExtension : IExtention
{
    void OnExtended(BindableFragment view, ExtendedPageVM viewModel);
}
