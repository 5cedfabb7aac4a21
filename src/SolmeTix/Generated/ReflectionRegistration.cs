/*
 * Makes sure the Android binding types in the SolmeTix.Extended.Android assembly, and named
 * members on several of them, remain in the app after IL trimming, and hands each of those types
 * to Trimming.ReflectionTypes.Register. The attributes on Initialize tell the trimmer which
 * members to keep, and the Type.GetType calls with constant names both load each type and let the
 * trimmer see which types are needed. The runtime runs Initialize by itself when the module loads,
 * so no caller has to remember to call it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace SolmeTix.Generated;

/// <summary>
/// Static and internal, with no fields, so it holds no state; the runtime, not application code,
/// invokes its only method.
/// </summary>
internal static class ReflectionRegistration
{
    /// <summary>
    /// ModuleInitializer makes the runtime call Initialize once, before any other code in this
    /// module runs, and it requires the method to stay static, void, parameterless and internal or
    /// public. Each DynamicDependency names a member by name only, with no signature, so the
    /// trimmer keeps every overload with that name on the given type in SolmeTix.Extended.Android
    /// as long as Initialize is kept. The type names use the runtime form, so "BindableActivity`1"
    /// means the generic BindableActivity with one type parameter.
    /// </summary>
    [ModuleInitializer]
    [DynamicDependency("OnCreate", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("BindVM", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnCreateOptionsMenu", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("InflateAndBindMenu", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("SetContentView", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("GetLayoutIdOfName", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("BindingInflate", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnCreateView", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnRestoreInstanceState", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnSaveInstanceState", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnWindowFocusChanged", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("RecreateContentView", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnBackPressed", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("CreateViewModel", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnGlobalFocusChanged", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnConfigurationChanged", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnGlobalLayout", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("InitSupportActionBar", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnOptionsItemSelected", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnRequestPermissionsResult", "SolmeTix.Extended.Android.BindableActivity", "SolmeTix.Extended.Android")]
    [DynamicDependency("CreateViewModel", "SolmeTix.Extended.Android.BindableActivity`1", "SolmeTix.Extended.Android")]
    [DynamicDependency("BindItem", "SolmeTix.Extended.Android.BindableCell", "SolmeTix.Extended.Android")]
    [DynamicDependency("Unbind", "SolmeTix.Extended.Android.BindableCell", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnActivityCreated", "SolmeTix.Extended.Android.BindableDialogFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnCreateView", "SolmeTix.Extended.Android.BindableDialogFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("BindingInflate", "SolmeTix.Extended.Android.BindableDialogFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnViewCreated", "SolmeTix.Extended.Android.BindableDialogFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("BindVM", "SolmeTix.Extended.Android.BindableDialogFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("UnBindVM", "SolmeTix.Extended.Android.BindableDialogFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnSaveInstanceState", "SolmeTix.Extended.Android.BindableDialogFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnPause", "SolmeTix.Extended.Android.BindableDialogFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnResume", "SolmeTix.Extended.Android.BindableDialogFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnDestroyView", "SolmeTix.Extended.Android.BindableDialogFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("InflateAndBindMenu", "SolmeTix.Extended.Android.BindableDialogFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnDestroyOptionsMenu", "SolmeTix.Extended.Android.BindableDialogFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnDestroy", "SolmeTix.Extended.Android.BindableDialogFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnActivityCreated", "SolmeTix.Extended.Android.BindableFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnCreateView", "SolmeTix.Extended.Android.BindableFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("BindingInflate", "SolmeTix.Extended.Android.BindableFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnViewCreated", "SolmeTix.Extended.Android.BindableFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("BindVM", "SolmeTix.Extended.Android.BindableFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("UnBindVM", "SolmeTix.Extended.Android.BindableFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnSaveInstanceState", "SolmeTix.Extended.Android.BindableFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnPause", "SolmeTix.Extended.Android.BindableFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnResume", "SolmeTix.Extended.Android.BindableFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnDestroyView", "SolmeTix.Extended.Android.BindableFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("InflateAndBindMenu", "SolmeTix.Extended.Android.BindableFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnDestroyOptionsMenu", "SolmeTix.Extended.Android.BindableFragment", "SolmeTix.Extended.Android")]
    [DynamicDependency("OnDestroy", "SolmeTix.Extended.Android.BindableFragment", "SolmeTix.Extended.Android")]
    internal static void Initialize()
    {
        // The string is an assembly-qualified name: the text after the comma names the assembly,
        // and "`2" marks an open generic type with two type parameters, so the Type passed on
        // still has unbound parameters, like ActivityExtendController<T, B> built by the
        // composition extensions.
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.ActivityExtendController`2, SolmeTix.Extended.Android", throwOnError: true)!);
        // throwOnError: true makes a misspelled or missing type throw here, during module load,
        // instead of returning null; the ! only silences the nullable warning and checks nothing.
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.AndroidApplicationViewLifeCycleBinder, SolmeTix.Extended.Android", throwOnError: true)!);
        // A plain, non-generic name, so the lookup returns the type itself.
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.AndroidDefaultKeyboardFrame, SolmeTix.Extended.Android", throwOnError: true)!);
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.ApplicationExtendController`2, SolmeTix.Extended.Android", throwOnError: true)!);
        // BindableActivity also has the longest member list in the attributes above; those keep
        // its members, while this call passes the type object.
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.BindableActivity, SolmeTix.Extended.Android", throwOnError: true)!);
        // BindableActivity and BindableActivity`1 are distinct types to the runtime, so removing
        // the "`1" would load the non-generic type instead of this one.
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.BindableActivity`1, SolmeTix.Extended.Android", throwOnError: true)!);
        // BindableCell has two members kept above.
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.BindableCell, SolmeTix.Extended.Android", throwOnError: true)!);
        // BindableCell`1 has no member named in the attributes above, so only the type itself is
        // passed here.
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.BindableCell`1, SolmeTix.Extended.Android", throwOnError: true)!);
        // BindableDialogFragment and BindableFragment list the same member names in the attributes
        // above, so a member added to one of them usually needs an entry for both.
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.BindableDialogFragment, SolmeTix.Extended.Android", throwOnError: true)!);
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.BindableDialogFragment`1, SolmeTix.Extended.Android", throwOnError: true)!);
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.BindableFragment, SolmeTix.Extended.Android", throwOnError: true)!);
        // As with the other generic types here, the arity suffix must match the number of type
        // parameters or Type.GetType throws.
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.BindableFragment`1, SolmeTix.Extended.Android", throwOnError: true)!);
        // BindableView gets no DynamicDependency entry above, so none of its members is named
        // explicitly for the trimmer.
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.BindableView, SolmeTix.Extended.Android", throwOnError: true)!);
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.BindableViewLinkerBindingController, SolmeTix.Extended.Android", throwOnError: true)!);
        // DialogFragmentExtendController<T, B> is the type that RegisterDialogFragmentExtension
        // and RegisterExtension construct.
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.DialogFragmentExtendController`2, SolmeTix.Extended.Android", throwOnError: true)!);
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.ExtendedPageVMWithBindableActivityBinder, SolmeTix.Extended.Android", throwOnError: true)!);
        // FragmentExtendController<T, B> is the type that RegisterFragmentExtension and
        // RegisterExtension construct.
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.FragmentExtendController`2, SolmeTix.Extended.Android", throwOnError: true)!);
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.FragmentParentController, SolmeTix.Extended.Android", throwOnError: true)!);
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.ListFrameWithViewPagerBinder, SolmeTix.Extended.Android", throwOnError: true)!);
        // A new type is added with another line here, with its exact namespace-qualified name and
        // assembly, since the compiler does not check these strings.
        Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.Extended.Android.ViewParentController, SolmeTix.Extended.Android", throwOnError: true)!);
    }
}
