/*
 * Builds Android fragments, dialog fragments, header and footer views and list cells for view
 * models by naming convention. A view-model name, optionally trimmed of its suffix, is passed to
 * PageHelper with a kind such as "fragment", "cell" or "headerview" to find a matching view type.
 * When none is found, the matching base bindable type is used instead, and the type goes through
 * ReflectionTypes.Get and Activator.CreateInstance. Views are then inflated from a layout resource
 * named by a prefix plus the lowercased model name, and the inflation result is kept in
 * AttachedLinker.
 */
using Java.Lang;
using SolmeTix.Extended.Core;
using Android.Content;
using SolmeTix.Trimming;

namespace SolmeTix.Extended.Android
{
    public static class AndroidPageHelper
    {
        /// <summary>
        /// Instantiates <see cref="BindableFragment"/> that is associated with given viewModel.
        /// </summary>
        public static BindableFragment InstantiatePageFragment(ExtendedPageVM viewModel)
        {
            // The fragment type is resolved from the view model's name, and then this exact
            // instance is assigned to it.
            BindableFragment fragment = InstantiatePageFragment(PageHelper.GetPageViewModelName(viewModel));
            fragment.ViewModel = viewModel;
            return fragment;
        }

        public static global::Android.Views.View InstatiateViewWithPrefix(Object pageView, Context context, string name, string prefix)
        {
            // The found type, or the BindableView fallback, is built with pageView and context as
            // constructor arguments, so any matched type needs a constructor that accepts those
            // two values.
            var view = (BindableView)Activator.CreateInstance(ReflectionTypes.Get(PageHelper.FindAbstractViewType(name, prefix) ?? typeof(BindableView)), [pageView, context]);
            // The layout name is prefix, underscore and name, lowercased as a whole, so prefix
            // "Item" with name "Price" gives "item_price". With attachToRoot true, the layout is
            // inflated into the new view itself.
            view.AttachedLinker = LayoutAttributesHelper.BindingInflate(context, context.GetLayoutId($"{prefix}_{name}".ToLowerInvariant()), view, attachToRoot: true);
            return view;
        }

        public static BindableFragment InstantiatePageFragment(string name)
        {
            // The three endings are checked in this order, so a name ending in "PageVM" or
            // "PageViewModel" has its whole ending checked before the shorter "ViewModel" is
            // tried. That keeps a trailing "Page" from being left behind.
            name = name.CutWhenEndsWith("PageVM").CutWhenEndsWith("PageViewModel").CutWhenEndsWith("ViewModel");
            var fragment = (BindableFragment)Activator.CreateInstance(ReflectionTypes.Get(FindPageFragmentType(name)));
            // ??= keeps any view-model type the fragment already reports after construction. Only
            // when that is null is the type looked up from the trimmed name.
            fragment.ProvidedViewModelType ??= PageHelper.FindPageViewModelType(name);
            return fragment;
        }

        public static BindableDialogFragment InstantiateDialogFragment(string name)
        {
            name = name.CutWhenEndsWith("PageVM").CutWhenEndsWith("PageViewModel").CutWhenEndsWith("ViewModel");
            // This goes through FindDialogFragmentType, which searches with the same "fragment"
            // kind as page fragments. A type found for this name must therefore derive from
            // BindableDialogFragment for this cast to succeed.
            var fragment = (BindableDialogFragment)Activator.CreateInstance(ReflectionTypes.Get(FindDialogFragmentType(name)));
            fragment.ProvidedViewModelType ??= PageHelper.FindPageViewModelType(name);
            return fragment;
        }

        /// <summary>
        /// The generic overloads pass the bare type name, so the suffix trimming in the string
        /// overloads still applies.
        /// </summary>
        public static BindableFragment InstantiatePageFragment<T>() where T : ExtendedPageVM => InstantiatePageFragment(typeof(T).Name);
        public static BindableDialogFragment InstantiateDialogFragment<T>() where T : ExtendedPageVM => InstantiateDialogFragment(typeof(T).Name);

        public static BindableFragment InstantiatePageFragment(Type viewModelType) => InstantiatePageFragment(viewModelType.Name);

        public static BindableView InstantiateHeaderView(Object pageView, Context context, string name)
        {
            var view = (BindableView)Activator.CreateInstance(ReflectionTypes.Get(PageHelper.FindHeaderViewType(name, "headerview") ?? typeof(BindableView)), [pageView, context]);
            view.AttachedLinker = LayoutAttributesHelper.BindingInflate(context, GetHeaderViewLayoutId(context, name), view, attachToRoot: true);
            return view;
        }
        public static BindableView InstantiateFooterView(Object pageView, Context context, string name)
        {
            // Footers use the header lookup method, and only the "footerview" kind and the
            // "footer_" layout prefix distinguish them from headers.
            var view = (BindableView)Activator.CreateInstance(ReflectionTypes.Get(PageHelper.FindHeaderViewType(name, "footerview") ?? typeof(BindableView)), [pageView, context]);
            view.AttachedLinker = LayoutAttributesHelper.BindingInflate(context, GetFooterViewLayoutId(context, name), view, attachToRoot: true);
            return view;
        }
        public static BindableCell InstantiateItemCell(Object pageView, Context context, string name)
        {
            // Cells fall back to BindableCell and take their layout from the "cell_" name built by
            // GetItemLayoutName.
            var view = (BindableCell)Activator.CreateInstance(ReflectionTypes.Get(PageHelper.FindItemViewType(name, "cell") ?? typeof(BindableCell)), [pageView, context]);
            view.AttachedLinker = LayoutAttributesHelper.BindingInflate(context, GetItemLayoutId(context, name), view, attachToRoot: true);
            return view;
        }

        public static BindableCell InstantiateItemCell<T>(Object pageView, Context context) where T : ExtendedItemVM => InstantiateItemCell(pageView, context, PageHelper.GetItemViewModelName<T>());

        public static Type FindPageActivityType(string typeName) => PageHelper.FindPageViewType(typeName, "activity") ?? typeof(BindableActivity);
        public static Type FindPageFragmentType(string typeName) => PageHelper.FindPageViewType(typeName, "fragment") ?? typeof(BindableFragment);
        /// <summary>
        /// The lookup is the same as for page fragments, and only the fallback type differs.
        /// </summary>
        public static Type FindDialogFragmentType(string typeName) => PageHelper.FindPageViewType(typeName, "fragment") ?? typeof(BindableDialogFragment);

        public static Type FindPageActivityType<T>() where T : ExtendedPageVM => PageHelper.FindPageViewType<T>("activity") ?? typeof(BindableActivity);

        public static Type FindPageActivityType(Type viewModelType) => PageHelper.FindPageViewType(viewModelType, "activity") ?? typeof(BindableActivity);

        /// <summary>
        /// When no type is found, the generic fallback closes BindableFragment over T, and the
        /// dialog variant below does the same with BindableDialogFragment.
        /// </summary>
        public static Type FindPageFragmentType<T>() where T : ExtendedPageVM, new() => PageHelper.FindPageViewType<T>("fragment") ?? typeof(BindableFragment<T>);

        public static Type FindDialogFragmentType<T>() where T : ExtendedPageVM, new() => PageHelper.FindPageViewType<T>("fragment") ?? typeof(BindableDialogFragment<T>);

        public static int GetPageLayoutId<T>(this Context context) where T : ExtendedPageVM => context.GetLayoutId(GetPageLayoutName<T>());
        public static int GetPageLayoutId(this Context context, string modelName) => context.GetLayoutId(GetPageLayoutName(modelName));
        public static int GetPageLayoutId(this Context context, Type pageViewModelType) => context.GetLayoutId(GetPageLayoutName(pageViewModelType));

        public static string GetPageMenuName<T>() where T : ExtendedPageVM => "page_" + PageHelper.GetPageViewModelName(typeof(T)).ToLowerInvariant();
        /// <summary>
        /// Unlike the Type and view-model overloads, this one does not pass the name through
        /// PageHelper. The caller must supply the name already in its final form.
        /// </summary>
        public static string GetPageMenuName(string modelName) => "page_" + modelName.ToLowerInvariant();
        /// <summary>
        /// The menu name shares the "page_" prefix with the page layout name and is looked up as a
        /// "menu" resource in the app's own package. Android returns 0 when no such resource
        /// exists.
        /// </summary>
        public static int GetPageMenuResourceId(this Context context, ExtendedPageVM viewModel) => context.Resources.GetIdentifier(GetPageMenuName(viewModel), "menu", context.PackageName);

        public static string GetPageMenuName(ExtendedPageVM viewModel) => "page_" + PageHelper.GetPageViewModelName(viewModel).ToLowerInvariant();
        public static string GetPageMenuName(Type type) => "page_" + PageHelper.GetPageViewModelName(type).ToLowerInvariant();

        public static int GetItemLayoutId<T>(this Context context) where T : ExtendedItemVM => context.GetLayoutId(GetItemLayoutName<T>());
        public static int GetHeaderViewLayoutId(this Context context, string modelName) => context.GetLayoutId(GetHeaderViewLayoutName(modelName));
        public static int GetFooterViewLayoutId(this Context context, string modelName) => context.GetLayoutId(GetFooterViewLayoutName(modelName));

        /// <summary>
        /// "header_" and "footer_" prefixes let a header and a footer for the same model name have
        /// separate layout files.
        /// </summary>
        private static string GetHeaderViewLayoutName(string modelName) => "header_" + modelName.ToLowerInvariant();
        private static string GetFooterViewLayoutName(string modelName) => "footer_" + modelName.ToLowerInvariant();

        public static int GetItemLayoutId(this Context context, string modelName) => context.GetLayoutId(GetItemLayoutName(modelName));
        public static int GetItemLayoutId(this Context context, Type type) => context.GetLayoutId(GetItemLayoutName(type));

        public static string GetPageLayoutName<T>() where T : ExtendedPageVM => "page_" + PageHelper.GetPageViewModelName(typeof(T)).ToLowerInvariant();
        /// <summary>
        /// This is the layout counterpart of GetPageMenuName(string), with the same prefix and no
        /// name conversion.
        /// </summary>
        public static string GetPageLayoutName(string modelName) => "page_" + modelName.ToLowerInvariant();
        public static string GetPageLayoutName(Type type) => "page_" + PageHelper.GetPageViewModelName(type).ToLowerInvariant();

        public static string GetItemLayoutName<T>() where T : ExtendedItemVM => "cell_" + PageHelper.GetItemViewModelName(typeof(T)).ToLowerInvariant();
        /// <summary>
        /// The string overload lowercases the name as given, while the generic and Type overloads
        /// first get the name from PageHelper.GetItemViewModelName.
        /// </summary>
        public static string GetItemLayoutName(string modelName) => "cell_" + modelName.ToLowerInvariant();
        public static string GetItemLayoutName(Type type) => "cell_" + PageHelper.GetItemViewModelName(type).ToLowerInvariant();
    }
}
