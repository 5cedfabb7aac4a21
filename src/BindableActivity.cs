/*
 * Hosts an ExtendedPageVM in an Android activity. It inflates a layout chosen from the view
 * model's type, then binds the view, the toolbar and the menu items to that view model. OnCreate
 * runs InternalOnCreate, which sets the content view, looks up the toolbar, creates the view model
 * from an intent extra if none was passed in, and binds it through BindVM. Menu items bound along
 * the way are kept in a set so they can be unbound when the menu is re-inflated or the activity is
 * destroyed. Lifecycle, state, back and result callbacks go to the view model, and focus,
 * configuration, keyboard and result changes are also raised as events.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Android.App;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using SolmeTix.Extended.Android.Services;
using SolmeTix.Extended.Core;
using SolmeTix.Trimming;
using Exception = System.Exception;

namespace SolmeTix.Extended.Android
{
    [PageView]
    [KeepForReflection]
    [Activity(ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    public class BindableActivity : AppCompatActivity, ViewTreeObserver.IOnGlobalFocusChangeListener,
        ViewTreeObserver.IOnGlobalLayoutListener, IActivityResultProvider
    {
        /// <summary>
        /// Intent extra key holding the name of the view model type; ProvidedViewModelType resolves
        /// it and CreateViewModel instantiates it.
        /// </summary>
        public const string ProvidedViewModelTypeKey = "@ProvidedViewModelType";

        private Toolbar _toolBar;
        /// <summary>
        /// Menu items bound through SaveItem; null until the first item is bound, and reset to null
        /// by UnbindMenu.
        /// </summary>
        private HashSet<IMenuItem> _bindedMenuItems;
        public virtual ExtendedPageVM ViewModel { get; private set; }
        public Toolbar Toolbar => _toolBar;
        public ViewFrameLinker AttachedLinker { get; private set; }

        /// <summary>
        /// Read from the intent on every access, so it can pick the layout before any view model
        /// exists; null when the extra is missing or blank.
        /// </summary>
        public virtual Type ProvidedViewModelType
        {
            get
            {
                var originViewModelType = Intent.GetStringExtra(ProvidedViewModelTypeKey);

                if (originViewModelType.IsNullOrWhiteSpace())
                    return null;

                return ReflectionTypes.Find(originViewModelType);
            }
        }

        public Toolbar ToolBar
        {
            get => _toolBar;
            set => _toolBar = value;
        }

        /// <summary>
        /// When false, InternalOnCreate only inflates the layout and sets up the toolbar; the view
        /// model must then be set and BindVM called later.
        /// </summary>
        public bool ShouldBindOnCreate { get; set; } = true;

        /// <summary>
        /// A view model passed here is kept by InternalOnCreate instead of calling CreateViewModel,
        /// and its type picks the layout when the intent has no type extra.
        /// </summary>
        public BindableActivity(ExtendedPageVM viewModel)
        {
            ViewModel = viewModel;
        }

        public BindableActivity()
        {
        }

        protected BindableActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InternalOnCreate(savedInstanceState);
        }

        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);
            InternalOnCreate(savedInstanceState, persistentState);
        }

        /// <summary>
        /// Order matters: the layout must exist before InitSupportActionBar searches it for the
        /// toolbar, and both come before binding so BindControls can bind the toolbar and its menu.
        /// </summary>
        protected virtual void InternalOnCreate(Bundle savedInstanceState = null,
            PersistableBundle persistentState = null)
        {
            SetContentView();
            InitSupportActionBar();

            if (ShouldBindOnCreate)
            {
                ViewModel = ViewModel ?? CreateViewModel();
                BindVM(savedInstanceState, persistentState);
            }
        }

        /// <summary>
        /// Returns early when there is no view model or the activity is already bound, so repeated
        /// calls bind once. Intent arguments go to the view model before Bind, and saved state is
        /// applied after it.
        /// </summary>
        public void BindVM(Bundle savedInstanceState = null, PersistableBundle persistentState = null)
        {
            var viewModel = ViewModel;

            if (viewModel == null || FrameBinder.IsViewBinded(this))
            {
                return;
            }

            var intent = Intent;

            if (intent != null)
            {
                var args = IntentHelper.Wrap(intent);
                viewModel.PassArguments(args);
            }

            Bind(viewModel);

            if (savedInstanceState != null)
            {
                viewModel.RestoreState(new AndroidPageVMBundle(savedInstanceState));
            }
        }

        protected virtual void Bind(ExtendedPageVM viewModel)
        {
            FrameBinder.Bind(this, viewModel);
            BindControls(viewModel);
        }

        /// <summary>
        /// The linker is bound whether or not a toolbar exists, but menu binding needs the toolbar
        /// and a menu resource id other than 0.
        /// </summary>
        protected virtual void BindControls(ExtendedPageVM viewModel)
        {
            ToolBar?.BindFrame(viewModel.Title);

            AttachedLinker?.BindContext(this, this, viewModel);

            if (ToolBar == null)
            {
                return;
            }

            var menuResource = AndroidPageHelper.GetPageMenuResourceId(this, viewModel);

            if (menuResource == 0)
            {
                return;
            }

            InflateAndBindMenu(menuResource);
        }

        /// <summary>
        /// Inflates the page menu into the options menu and binds its items as well, separately
        /// from the toolbar menu built in BindControls.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var viewModel = ViewModel;

            if (viewModel == null)
            {
                return base.OnCreateOptionsMenu(menu);
            }

            var menuResource = AndroidPageHelper.GetPageMenuResourceId(this, viewModel);

            if (menuResource == 0)
            {
                return base.OnCreateOptionsMenu(menu);
            }

            MenuInflater.Inflate(menuResource, menu);

            BindOptionMenuItems(menuResource, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// The toolbar menu is cleared and the old items unbound before inflating, so the tracked
        /// set only holds items of the current menu.
        /// </summary>
        public void InflateAndBindMenu(int resourceId)
        {
            ToolBar.Menu?.Clear();
            UnbindMenu();
            ToolBar.InflateMenu(resourceId);
            BindOptionMenuItems(resourceId, ToolBar.Menu);
        }

        /// <summary>
        /// Walks every element of the menu resource XML. Any element that carries both an id and a
        /// BindFrame attribute has its menu item bound to the view model's sub-frame of that name.
        /// </summary>
        private void BindOptionMenuItems(int resourceId, IMenu menu)
        {
            XmlReader xMenu = null;

            try
            {
                xMenu = Resources.GetLayout(resourceId);

                while (xMenu.Read())
                {
                    if (xMenu.NodeType != XmlNodeType.Element || !xMenu.HasAttributes) continue;

                    int itemId = 0;
                    string frameName = null;

                    if (xMenu.MoveToFirstAttribute())
                    {

                        do
                        {
                            switch (xMenu.LocalName)
                            {
                                case "id":
                                    // The id value reads as "@" followed by the decimal resource
                                    // id, so the first character is dropped before parsing; for
                                    // example "@12345" gives 12345.
                                    itemId = (int)Java.Lang.Integer.ValueOf(xMenu.Value.Substring(1));
                                    break;
                                case "BindFrame":
                                    frameName = xMenu.Value;
                                    break;
                            }

                        } while (xMenu.MoveToNextAttribute());

                    }

                    // Elements without a BindFrame name, or read while ViewModel is null, are
                    // skipped, and so is the menu group element if it has no id.
                    if (itemId != 0 && !frameName.IsNullOrWhiteSpace() && ViewModel != null)
                    {
                        BindMenuItem(menu, itemId, ViewModel.GetSubFrameByName(frameName));
                    }
                }
            }
            finally
            {
                // The reader is closed even when parsing or binding throws.
                xMenu?.Close();
            }
        }

        /// <summary>
        /// Inflates with no parent and registers this activity as the focus and layout listener on
        /// the new root's tree observer, which is what drives OnGlobalFocusChanged and
        /// OnGlobalLayout.
        /// </summary>
        public virtual void SetContentView()
        {
            AttachedLinker = BindingInflate(GetLayoutIdOfName(), null);
            var view = AttachedLinker.View;
            view.ViewTreeObserver.AddOnGlobalFocusChangeListener(this);
            view.ViewTreeObserver.AddOnGlobalLayoutListener(this);
            SetContentView(view);
        }

        /// <summary>
        /// The type extra takes precedence over the view model's own type. With neither present
        /// this throws, so SetContentView fails during OnCreate.
        /// </summary>
        public int GetLayoutIdOfName()
        {
            Type viewModelType = ProvidedViewModelType ?? ViewModel?.GetType();
            if (viewModelType == null)
            {
                throw new Exception("No viewmodel type in BindableActivity. You should provide ViewModel or ViewModelType or use BindableActivity<T>.");
            }
            return AndroidPageHelper.GetPageLayoutId(this, viewModelType);
        }

        public virtual ViewFrameLinker BindingInflate(int resourceId, ViewGroup viewGroup,
            bool attachToRoot = true)
        {
            return LayoutAttributesHelper.BindingInflate(this, resourceId, viewGroup, attachToRoot);
        }

        protected override void AttachBaseContext(Context @base)
        {
            // AttachBaseContext runs before OnCreate, so every later inflation and resource lookup
            // by this activity goes through the wrapped context.
            base.AttachBaseContext(AndroidContextWrapper.Wrap(@base, this));
        }

        public override View OnCreateView(string name, Context context, IAttributeSet attrs)
        {
            return base.OnCreateView(name, context, attrs);
        }

        public override View OnCreateView(View parent, string name, Context context, IAttributeSet attrs)
        {
            return base.OnCreateView(parent, name, context, attrs);
        }

        /// <summary>
        /// The view model's state is restored before the base call restores the view hierarchy;
        /// when BindVM ran in OnCreate with a bundle, RestoreState is called a second time here.
        /// </summary>
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            if (ViewModel != null && savedInstanceState != null)
            {
                ViewModel.RestoreState(new AndroidPageVMBundle(savedInstanceState));
            }

            base.OnRestoreInstanceState(savedInstanceState);
        }

        public override void OnRestoreInstanceState(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            if (ViewModel != null && savedInstanceState != null)
            {
                ViewModel.RestoreState(new AndroidPageVMBundle(savedInstanceState));
            }

            base.OnRestoreInstanceState(savedInstanceState, persistentState);
        }

        /// <summary>
        /// The view model writes into the same bundle the base call then fills with view state.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (ViewModel != null && outState != null)
            {
                ViewModel.SaveState(new AndroidPageVMBundle(outState));
            }

            base.OnSaveInstanceState(outState);
        }

        public override void OnSaveInstanceState(Bundle outState, PersistableBundle outPersistentState)
        {
            if (ViewModel != null && outState != null)
            {
                ViewModel.SaveState(new AndroidPageVMBundle(outState));
            }

            base.OnSaveInstanceState(outState, outPersistentState);
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            // CurrentFocus may be null when no view in the window has focus.
            CurrentFocusChanged?.Invoke(CurrentFocus);
        }

        public event Action<View> CurrentFocusChanged;
        public event Action<Configuration> ConfigurationChanged;
        public event Action<KeyboardHidden> SoftKeyboardStateChanged;
        public event Action<int, global::Android.App.Result, Intent> ActivityResult;

        /// <summary>
        /// Each item bound here is recorded through SaveItem so UnbindMenu and OnDestroy can
        /// release it.
        /// </summary>
        protected void BindMenuItem(IMenu menu, int itemId, string frameName)
        {
            FrameBinder.Bind(SaveItem(menu.FindItem(itemId)), ViewModel.GetSubFrameByName(frameName));
        }

        protected void BindMenuItem(IMenu menu, int itemId, object frame)
        {
            FrameBinder.Bind(SaveItem(menu.FindItem(itemId)), frame);
        }

        /// <summary>
        /// Creates the set on first use; the HashSet ignores an item added twice.
        /// </summary>
        private IMenuItem SaveItem(IMenuItem item)
        {
            _bindedMenuItems = _bindedMenuItems ?? new HashSet<IMenuItem>();
            _bindedMenuItems.Add(item);
            return item;
        }

        /// <summary>
        /// The field is cleared before unbinding, so any later SaveItem starts a new set instead of
        /// adding to the one being released.
        /// </summary>
        private void UnbindMenu()
        {
            var bindedMenuItems = _bindedMenuItems;
            if (bindedMenuItems != null)
            {
                _bindedMenuItems = null;

                foreach (var menuItem in bindedMenuItems)
                {
                    FrameBinder.Unbind(menuItem);
                }
            }
        }

        /// <summary>
        /// Releases bindings in the order linker, toolbar, menu items, activity. The activity
        /// itself is unbound only if a view model exists and the view is still bound, all before
        /// base.OnDestroy.
        /// </summary>
        protected override void OnDestroy()
        {
            var viewModel = ViewModel;
            AttachedLinker?.UnbindContext();
            _toolBar?.UnbindFrame();
            UnbindMenu();

            if (viewModel != null && FrameBinder.IsViewBinded(this))
            {
                FrameBinder.Unbind(this);
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Rebuilds the content view for the same view model. It calls Bind, not BindVM, so intent
        /// arguments and saved state are not applied again; the toolbar is looked up again only
        /// when a view model exists.
        /// </summary>
        public void RecreateContentView()
        {
            var viewModel = ViewModel;

            if (viewModel != null)
            {
                AttachedLinker?.UnbindContext();
                FrameBinder.Unbind(this);
            }

            SetContentView();

            if (viewModel != null)
            {
                InitSupportActionBar();
                Bind(viewModel);
            }
        }

        /// <summary>
        /// The view model gets the first chance and consumes the press by returning true; the
        /// toolbar Home button also arrives here.
        /// </summary>
        public override void OnBackPressed()
        {
            var viewModel = ViewModel;
            if (viewModel == null || !viewModel.HandleBackPressed())
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Returns null when the intent has no type extra, leaving ViewModel null so BindVM does
        /// nothing; otherwise the type is built through its parameterless constructor.
        /// </summary>
        public virtual ExtendedPageVM CreateViewModel()
        {
            var viewModelType = ProvidedViewModelType;

            return viewModelType == null ? null : (ExtendedPageVM)System.Activator.CreateInstance(ReflectionTypes.Get(viewModelType));
        }

        /// <summary>
        /// The view model pauses before the base activity does and resumes after it.
        /// </summary>
        protected override void OnPause()
        {
            ViewModel?.OnPause();
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel?.OnResume();
        }

        public virtual void OnGlobalFocusChanged(View oldFocus, View newFocus)
        {
            CurrentFocusChanged?.Invoke(newFocus);
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            ConfigurationChanged?.Invoke(newConfig);
        }

        /// <summary>
        /// Runs on every layout pass, even when nothing changed. Example: root height 2000 and
        /// visible bottom 1600 give a diff of 400, above 300 (15%), so No (not hidden) is raised.
        /// </summary>
        public virtual void OnGlobalLayout()
        {
            Rect r = new Rect();
            var view = AttachedLinker?.View;

            if (view == null)
            {
                return;
            }
            //r will be populated with the coordinates of your view that area still visible.
            view.GetWindowVisibleDisplayFrame(r);

            int heightDiff = view.RootView.Height - r.Bottom;

            // The comparison is strict: with height 2000, a diff of exactly 300 is not above 300,
            // so Yes (hidden) is raised.
            SoftKeyboardStateChanged?.Invoke(heightDiff > view.RootView.Height * 0.15 ? KeyboardHidden.No : KeyboardHidden.Yes);
        }

        /// <summary>
        /// Looks for the toolbar in the inflated root. Without one there is no support action bar
        /// and BindControls binds no menu. Home-as-up makes the toolbar's up arrow arrive as the
        /// Home item in OnOptionsItemSelected.
        /// </summary>
        public virtual void InitSupportActionBar()
        {
            _toolBar = AttachedLinker.View.FindViewById<Toolbar>(_Microsoft.Android.Resource.Designer.Resource.Id.Toolbar);

            if (_toolBar == null)
            {
                return;
            }

            SetSupportActionBar(_toolBar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The event fires for every result, including cancelled ones, but the view model receives
        /// ReturnArguments only when the result is not Canceled and a view model exists.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] global::Android.App.Result resultCode, Intent data)
        {
            ActivityResult?.Invoke(requestCode, resultCode, data);

            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode != global::Android.App.Result.Canceled)
            {
                var viewModel = ViewModel;
                if (viewModel == null) return;
                var args = IntentHelper.Wrap(data);
                viewModel.ReturnArguments(args);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The result goes to the handler only when one is registered in the container; the
            // base call runs in either case.
            if (Container.HasEntry<IAndroidPermissionHandler>())
            {
                Service<IAndroidPermissionHandler>.GetInstance().OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
