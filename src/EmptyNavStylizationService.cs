/*
 * Implements the navigation stylization contract with methods that do nothing, so intents, option
 * bundles, fragment transactions and dialog fragments pass through unchanged and keep the
 * platform's default presentation.
 */
using Android.App;
using Android.Content;
using Android.OS;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public class EmptyNavStylizationService : INavStylizationService
{
    public void StylizeActivityAppearance(Activity activity, TransitionStyle style, Intent intent, Bundle options)
    {}

    public void StylizeDialogFragmentAppearance(Activity activity, TransitionStyle style, BindableDialogFragment dialogFragment)
    {}

    public void StylizeFragmentTransaction(Activity activity, TransitionStyle style, BindableFragment presented, AndroidX.Fragment.App.FragmentTransaction transaction)
    {}
}
