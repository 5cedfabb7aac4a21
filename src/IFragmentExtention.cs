/*
 * Contract for extensions hooked onto a BindableFragment and its page view model.
 */
using SolmeTix.Extended.Core;
namespace SolmeTix.Extended.Android
{
	public interface IFragmentExtention: SolmeTix.Extended.Core.IExtention
	{
		void OnExtended(BindableFragment view, ExtendedPageVM viewModel);
	}
}
