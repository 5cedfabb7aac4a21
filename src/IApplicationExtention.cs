/*
 * Extension contract that receives the bindable application with its view model.
 */
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public interface IApplicationExtention : IExtention
{
    void OnExtended(BindableApplication view, ApplicationVM viewModel);
}
