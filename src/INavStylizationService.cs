/*
 * Contract for styling Android navigation, with one method per presentation kind. Each method gets
 * the current activity and a transition style, plus either the intent and options bundle, the
 * fragment transaction with the fragment being presented, or the dialog fragment.
 */
using AndroidX.Fragment.App;
using SolmeTix.Extended.Core;
using Intent = global::Android.Content.Intent;
using Bundle = global::Android.OS.Bundle;
using Activity = global::Android.App.Activity;

namespace SolmeTix.Extended.Android;

public interface INavStylizationService
{
    void StylizeActivityAppearance(Activity activity, TransitionStyle style, Intent intent, Bundle options);
    void StylizeFragmentTransaction(Activity activity, TransitionStyle style, BindableFragment presented, FragmentTransaction transaction);
    void StylizeDialogFragmentAppearance(Activity activity, TransitionStyle style, BindableDialogFragment dialogFragment);
}
