/*
 * Extension contract that receives a bindable activity with its page view model.
 */
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public interface IActivityExtention : IExtention
{
    void OnExtended(BindableActivity view, ExtendedPageVM viewModel);
}
