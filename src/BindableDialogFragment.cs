/*
 * Builds a dialog fragment's content from a layout chosen by its viewmodel type, then binds that
 * view, its toolbar title and its toolbar menu items to the viewmodel. The type comes from
 * ProvidedViewModelType, from the assigned ViewModel, or from a type name saved in the
 * instance-state bundle and read back on recreation. OnCreateView inflates the layout once and
 * keeps the resulting linker. OnViewCreated marks the view ready and calls BindVM, which creates
 * the viewmodel if needed, passes arguments and saved state to it, and binds. Assigning a new
 * ViewModel while the view is ready swaps the bindings, and OnDestroyView unbinds.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;

using SolmeTix.Extended.Core;
using SolmeTix.Trimming;

using Java.Lang;

namespace SolmeTix.Extended.Android
{
    /// <summary>
    /// Provides <see cref="DialogFragment"/> that dynamically generates from a xml file. The view model
    /// must have the <see cref="PageViewAttribute"/>.
    /// </summary>
    [PageView]
    [KeepForReflection]
    public class BindableDialogFragment : DialogFragment
    {
        private View _contentView;
        /// <summary>
        /// Bundle key under which OnSaveInstanceState stores the viewmodel type's
        /// assembly-qualified name, so RestoreTypeIfNeeded can read it back.
        /// </summary>
        private const string ProvidedViewModelTypeKey = "@ProvidedViewModelType";
        private ExtendedPageVM _viewModel;
        private Toolbar _toolBar;
        /// <summary>
        /// Menu items bound through SaveItem, kept so UnbindMenu can unbind each one; this stays
        /// null until the first item is bound.
        /// </summary>
        private HashSet<IMenuItem> _bindedMenuItems;

        public BindableDialogFragment() { }
        protected BindableDialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ViewGroup Container { get; private set; }
        
        public bool ShouldBindOnCreate { get; set; } = true;
        
        /// <summary>
        /// Set in OnViewCreated and cleared in OnDestroyView; the ViewModel setter binds or unbinds
        /// only while this is true.
        /// </summary>
        public bool IsViewReady { get; private set; }

        /// <summary>
        /// The type of the view model.
        /// </summary>
        public virtual Type ProvidedViewModelType { get; set; }

        public Toolbar ToolBar => _toolBar;
        /// <summary>
        /// The instance of the view model.
        /// </summary>
        public virtual ExtendedPageVM ViewModel
        {
            get => _viewModel;
            set
            {
                // Assigning the same instance again does nothing, so it is not unbound and
                // rebound.
                if (_viewModel == value)
                {
                    return;
                }

                if (_viewModel != null && IsViewReady)
                {
                    // The old view model should be clear.
                    UnBindVM();
                }

                _viewModel = value;

                if (_viewModel != null && IsViewReady)
                {
                    // Make a new bind.
                    BindVM();
                }
            }
        }

        /// <summary>
        /// The last attached <see cref="ViewFrameLinker"/>.
        /// </summary>
        public ViewFrameLinker AttachedLinker { get; private set; }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            RestoreTypeIfNeeded(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            RestoreTypeIfNeeded(savedInstanceState);

            Container = container;

            // The layout is inflated only on the first call and cached in _contentView. Later
            // calls reuse it, and AttachedLinker keeps the linker from that first inflation.
            var result = _contentView ?? (_contentView = (AttachedLinker = BindingInflate(BuildLayoutId(), container, false)).View);

            // The toolbar is optional. Without a view of that id, InitSupportActionBar is skipped
            // and BindControls binds neither a title nor a menu.
            _toolBar = result.FindViewById<Toolbar>(Resource.Id.Toolbar);

            if (_toolBar != null)
            {
                InitSupportActionBar();
            }

            return result;
        }

        private void RestoreTypeIfNeeded(Bundle savedInstanceState)
        {
            // Fills in only a missing type: a type that is already set, a null bundle or a bundle
            // without the key leaves it unchanged. OnCreateView calls this before BuildLayoutId so
            // the type is known when the layout is chosen.
            if (ProvidedViewModelType == null && savedInstanceState != null && savedInstanceState.ContainsKey(ProvidedViewModelTypeKey))
            {
                ProvidedViewModelType = ReflectionTypes.Find(savedInstanceState.GetString(ProvidedViewModelTypeKey));
            }
        }

        protected virtual void InitSupportActionBar()
        {
        }

        protected virtual int BuildLayoutId()
        {
            // An explicit ProvidedViewModelType takes priority over the runtime type of an
            // assigned ViewModel.
            var vmType = ProvidedViewModelType ?? ViewModel?.GetType();
            if (vmType == null)
            {
                throw new System.Exception("No view model type in BindableFragment. You should provide ViewModel or use BindableFragment<T>.");
            }

            return AndroidPageHelper.GetPageLayoutId(Activity, vmType);
        }

        public virtual ViewFrameLinker BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot = true)
        {
            return LayoutAttributesHelper.BindingInflate(Activity, resourceId, viewGroup, attachToRoot);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            IsViewReady = true;

            BindVM(savedInstanceState);

            base.OnViewCreated(view, savedInstanceState);
        }

        public void BindVM(Bundle savedInstanceState = null)
        {
            // Returns at once when the fragment is already bound, so arguments are not passed
            // again and saved state is not restored a second time.
            if (FrameBinder.IsViewBinded(this))
            {
                return;
            }

            // Creates the viewmodel only when none is assigned, writing the field directly so the
            // ViewModel setter does not start a second bind.
            var viewModel = ViewModel ?? (_viewModel = CreateViewModel());

            if (Arguments != null)
            {
                var bundle = new AndroidPageVMBundle(Arguments);
                viewModel.PassArguments(bundle);
            }

            // Arguments reach the viewmodel before binding, while saved state is restored only
            // after binding.
            Bind(viewModel);

            if (savedInstanceState != null)
            {
                viewModel.RestoreState(new AndroidPageVMBundle(savedInstanceState));
            }
        }

        /// <summary>
        /// Gives the view model.
        /// </summary>
        protected virtual ExtendedPageVM CreateViewModel()
        {
            if (ProvidedViewModelType == null)
            {
                throw new System.Exception("Can not create ViewModel for abstract BindableFragment. ProvidedViewModelType property was null. You should use BindableFragment<T> or set ViewModel or set ProvidedViewModelType to resolve this issue.");
            }

            // Resolves the type through ReflectionTypes.Get, then Activator.CreateInstance builds
            // it through its public parameterless constructor.
            return (ExtendedPageVM)System.Activator.CreateInstance(ReflectionTypes.Get(ProvidedViewModelType));
        }

        /// <summary>
        /// Bind the view and the strategy.
        /// </summary>
        protected virtual void Bind(ExtendedPageVM viewModel)
        {
            FrameBinder.Bind(this, viewModel);

            BindControls(viewModel);
        }

        protected virtual void BindControls(ExtendedPageVM viewModel)
        {
            // Binds the title first, then the layout linker with this fragment as both page and
            // view. Menu handling happens only when a toolbar exists and the page resolves a
            // nonzero menu resource id.
            ToolBar?.BindFrame(viewModel.Title);

            AttachedLinker?.BindContext(this, this, viewModel);

            if (ToolBar == null)
            {
                return;
            }

            var menuResId = AndroidPageHelper.GetPageMenuResourceId(Activity, viewModel);

            if (menuResId == 0)
            {
                return;
            }

            InflateAndBindMenu(menuResId);
        }

        public void UnBindVM()
        {
            // Controls are unbound before the fragment itself is unbound from the viewmodel, the
            // reverse of the order used in Bind.
            UnBindControls();
            FrameBinder.Unbind(this);
        }

        protected virtual void UnBindControls()
        {
            ToolBar?.UnbindFrame();

            AttachedLinker?.UnbindContext();
        }

        protected void BindMenuItem(IMenu menu, int itemId, string frameName) => FrameBinder.Bind(SaveItem(menu.FindItem(itemId)), ViewModel.GetSubFrameByName(frameName));
        protected void BindMenuItem(IMenu menu, int itemId, object frame) => FrameBinder.Bind(SaveItem(menu.FindItem(itemId)), frame);

        private IMenuItem SaveItem(IMenuItem item)
        {
            _bindedMenuItems ??= new HashSet<IMenuItem>();

            _bindedMenuItems.Add(item);

            return item;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Saves the type so RestoreTypeIfNeeded can choose the same layout after recreation,
            // then lets the viewmodel write its own state into the same bundle.
            var type = ProvidedViewModelType ?? ViewModel?.GetType();
            if (type != null)
            {
                outState.PutString(ProvidedViewModelTypeKey, type.AssemblyQualifiedName);
            }

            ViewModel?.SaveState(new AndroidPageVMBundle(outState));

            base.OnSaveInstanceState(outState);
        }

        public override void OnPause()
        {
            ViewModel?.OnPause();

            base.OnPause();
        }

        public override void OnResume()
        {
            // The viewmodel is resumed after the base handling runs, whereas OnPause pauses it
            // before the base handling runs.
            base.OnResume();

            ViewModel?.OnResume();
        }

        public override void OnDestroyView()
        {
            UnBindVM();
            IsViewReady = false;

            base.OnDestroyView();
        }

        public void InflateAndBindMenu(int resourceId)
        {
            // Clears the current items and unbinds the previously bound ones, so inflating again
            // leaves no bindings to items that no longer exist.
            ToolBar.Menu?.Clear();

            UnbindMenu();

            ToolBar.InflateMenu(resourceId);

            XmlReader reader = null;
            try
            {
                // Reads the menu resource as XML to collect, for each element, its id and
                // BindFrame attributes.
                reader = Resources.GetLayout(resourceId);

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.HasAttributes)
                        {
                            var id = 0;
                            string bindFrameName = null;
                            if (reader.MoveToFirstAttribute())
                            {
                                do
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "id":
                                            // Drops the first character, such as the @ of a
                                            // compiled resource reference, and parses the rest as
                                            // an integer: "@123" gives 123. The continue then
                                            // moves on to the next attribute through the loop
                                            // condition.
                                            id = (int)Integer.ValueOf(reader.Value.Substring(1));
                                            continue;
                                        case "BindFrame":
                                            bindFrameName = reader.Value;
                                            continue;
                                    }
                                }
                                while (reader.MoveToNextAttribute());
                            }

                            // An element is bound only when it has a nonzero id and a non-blank
                            // BindFrame name, and only while a viewmodel is assigned; all other
                            // elements are skipped.
                            if (id != 0 && !bindFrameName.IsNullOrWhiteSpace() && ViewModel != null)
                            {
                                BindMenuItem(ToolBar.Menu, id, ViewModel.GetSubFrameByName(bindFrameName));
                            }
                        }
                    }
                }
            }
            finally
            {
                // The reader is closed even when parsing or binding throws.
                reader?.Close();
            }
        }

        private void UnbindMenu()
        {
            var set = _bindedMenuItems;
            if (set != null)
            {
                // The field is cleared before unbinding, so a later call, such as OnDestroy after
                // OnDestroyOptionsMenu, finds nothing left to unbind.
                _bindedMenuItems = null;
                foreach (var item in set)
                {
                    FrameBinder.Unbind(item);
                }
            }
        }

        public override void OnDestroyOptionsMenu()
        {
            UnbindMenu();

            base.OnDestroyOptionsMenu();
        }

        public override void OnDestroy()
        {
            UnbindMenu();

            base.OnDestroy();
        }
    }
}
