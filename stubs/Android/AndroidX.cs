// Stand-in for AndroidX (.NET bindings AndroidX.AppCompat.App/.Widget, AndroidX.Fragment.App,
// AndroidX.ViewPager.Widget, AndroidX.RecyclerView.Widget): AppCompatActivity with a toolbar action
// bar, AlertDialog, Toolbar and its menu, fragments (FragmentManager: add order, back stack, queued
// transactions, lifecycle, saved state), ViewPager with FragmentStatePagerAdapter, RecyclerView.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using JObject = Java.Lang.Object;
using ISE = Java.Lang.IllegalStateException;

namespace AndroidX.AppCompat.App
{
    [Register("androidx.appcompat.app.AppCompatActivity")]
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        ActionBar _actionBar;
        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public ActionBar SupportActionBar => _actionBar;
        internal IMenu ActionBarMenu => _actionBar?.Toolbar.Menu;

        // As AppCompat's ToolbarActionBar: the toolbar shows the title, its menu is the options menu,
        // its item clicks reach OnOptionsItemSelected.
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            if (_actionBar != null) _actionBar.Toolbar.ActionBarOwner = null;
            _actionBar = toolbar == null ? null : new ActionBar(toolbar);
            if (toolbar == null) return;
            toolbar.ActionBarOwner = this;
            if (Title != null) toolbar.Title = Title;
            InvalidateOptionsMenu();
        }
        protected override void OnTitleChanged(string title) { if (_actionBar != null) _actionBar.Toolbar.Title = title; }
    }

    [Register("androidx.appcompat.app.ActionBar")]
    public class ActionBar : JObject
    {
        public const int DisplayHomeAsUp = 4, DisplayShowTitle = 8;
        internal readonly AndroidX.AppCompat.Widget.Toolbar Toolbar;
        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { Toolbar = toolbar; }
        public int DisplayOptions { get; set; } = DisplayShowTitle;
        public bool IsHomeButtonEnabled { get; private set; }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayOptions = showHomeAsUp ? DisplayOptions | DisplayHomeAsUp : DisplayOptions & ~DisplayHomeAsUp;
        public void SetHomeButtonEnabled(bool enabled) => IsHomeButtonEnabled = enabled;
    }

    // Title and Message are stand-in only. GetButton gives the buttons once the dialog was shown;
    // a button's click runs its handler, then dismisses the dialog.
    [Register("androidx.appcompat.app.AlertDialog")]
    public class AlertDialog : Dialog
    {
        readonly Dictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> _defs = new();
        readonly Dictionary<int, Button> _buttons = new();
        protected AlertDialog(Context context) : base(context) { }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public Button GetButton(int whichButton) => _buttons.GetValueOrDefault(whichButton);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            foreach (var (which, def) in _defs)
            {
                var button = _buttons[which] = new Button(Context) { Text = def.text };
                button.Click += (s, e) => { def.handler?.Invoke(this, new DialogClickEventArgs(which)); Dismiss(); };
            }
        }

        public class Builder : JObject
        {
            string _title, _message;
            bool _cancelable = true;
            readonly Dictionary<int, (string, EventHandler<DialogClickEventArgs>)> _buttons = new();
            public Builder(Context context) { Context = context; }
            public Context Context { get; }
            public Builder SetTitle(string title) { _title = title; return this; }
            public Builder SetMessage(string message) { _message = message; return this; }
            Builder Btn(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler) { _buttons[(int)which] = (text, handler); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Btn(DialogButtonType.Positive, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Btn(DialogButtonType.Negative, text, handler);
            public AlertDialog Create()
            {
                var d = new AlertDialog(Context) { Title = _title, Message = _message };
                foreach (var b in _buttons) d._defs[b.Key] = b.Value;
                d.SetCancelable(_cancelable);
                return d;
            }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    [Register("androidx.appcompat.widget.Toolbar")]
    public class Toolbar : ViewGroup
    {
        MenuBuilder _menu;
        internal AndroidX.AppCompat.App.AppCompatActivity ActionBarOwner;
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { Title = Android.Content.Res.Resources.Shared.ResolveText((attrs as AttributeSet)?.ByLocal("title")); }
        public string Title { get; set; }
        public IMenu Menu => _menu ??= new MenuBuilder(Context) { Callback = item => ActionBarOwner?.OnOptionsItemSelected(item) ?? false };
        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, Menu);
    }
}

namespace AndroidX.Fragment.App
{
    using Android.Content.Res;

    [Register("androidx.fragment.app.FragmentActivity")]
    public class FragmentActivity : Activity
    {
        const string FragmentsKey = "android:support:fragments";
        FragmentManager _fragments;
        public FragmentActivity() { }
        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public FragmentManager SupportFragmentManager => _fragments ??= new FragmentManager(this, null);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (savedInstanceState?.Get<List<SavedFragment>>(FragmentsKey, null) is List<SavedFragment> saved) SupportFragmentManager.Restore(saved);
            SupportFragmentManager.DispatchState(1);
        }

        // The fragment back stack is popped first; with none the activity finishes.
        public override void OnBackPressed()
        {
            var fm = SupportFragmentManager;
            fm.ExecutePendingTransactions();
            if (fm.BackStackEntryCount == 0 || StateSaved || !fm.PopBackStackImmediate()) base.OnBackPressed();
        }

        internal override void HostState(int fragmentState) => SupportFragmentManager.DispatchState(fragmentState);
        internal override void HostSaveState(Bundle outState) => outState.Set(FragmentsKey, SupportFragmentManager.SaveState());
    }

    internal sealed record SavedFragment(Type Type, int Id, string Tag, bool Hidden, Bundle Arguments, Bundle State, List<SavedFragment> Children);

    [Register("androidx.fragment.app.Fragment")]
    public class Fragment : JObject
    {
        // State: 0 initializing, 1 created, 2 view and activity created, 3 started, 4 resumed.
        internal int State;
        internal bool Hidden, Added, Created;
        internal FragmentManager Manager;
        internal Bundle SavedState;
        internal List<SavedFragment> ChildStates;
        FragmentActivity _host;
        FragmentManager _child;

        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentActivity Activity => _host;
        public Context Context => _host;
        public Bundle Arguments { get; set; }
        public Resources Resources => (_host ?? throw new ISE("Fragment " + this + " not attached to a context.")).Resources;
        public View View { get; private set; }
        public Fragment ParentFragment { get; private set; }
        public FragmentManager ChildFragmentManager => _child ??= new FragmentManager(null, this) { HostLevel = State };
        public int Id { get; internal set; }
        public string Tag { get; internal set; }
        public bool IsAdded => _host != null && Added;
        public bool IsHidden => Hidden;

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroyOptionsMenu() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }

        internal virtual LayoutInflater GetLayoutInflater(Bundle savedInstanceState) => _host.LayoutInflater;
        internal virtual void AfterActivityCreated() { }
        internal virtual void AfterStart() { }
        internal virtual void BeforeStop() { }
        internal virtual void BeforeDestroyView() { }

        internal void PerformAttach(FragmentManager fm) { Manager = fm; _host = fm.Activity; ParentFragment = fm.Parent; OnAttach(_host); }
        /// <summary>
        /// None of the Perform methods check that an override called the base method. AndroidX's
        /// Fragment throws SuperNotCalledException when, for example, OnCreate, OnStart or OnResume
        /// does not call super.
        /// </summary>
        internal void PerformCreate()
        {
            if (!Created) { OnCreate(SavedState); Created = true; }
            if (ChildStates != null) { ChildFragmentManager.Restore(ChildStates); ChildStates = null; }
            State = 1;
            _child?.DispatchState(1);
        }
        internal void PerformCreateView(ViewGroup container)
        {
            var saved = SavedState;
            View = OnCreateView(GetLayoutInflater(saved), container, saved);
            if (View != null)
            {
                container?.AddView(View);
                if (Hidden) View.Visibility = ViewStates.Gone;
                OnViewCreated(View, saved);
            }
            OnActivityCreated(saved);
            AfterActivityCreated();
            SavedState = null;
            State = 2;
            _child?.DispatchState(2);
        }
        internal void PerformStart() { OnStart(); State = 3; _child?.DispatchState(3); AfterStart(); }
        internal void PerformResume() { OnResume(); State = 4; _child?.DispatchState(4); }
        internal void PerformPause() { _child?.DispatchState(3); OnPause(); State = 3; }
        internal void PerformStop() { _child?.DispatchState(2); BeforeStop(); OnStop(); State = 2; }
        internal void PerformDestroyView()
        {
            _child?.DispatchState(1);
            OnDestroyView();
            BeforeDestroyView();
            (View?.Parent as ViewGroup)?.RemoveView(View);
            View = null;
            State = 1;
        }
        internal void PerformDestroy() { _child?.DispatchState(0); OnDestroy(); Created = false; _child = null; State = 0; }
        internal void PerformDetach() { OnDetach(); _host = null; Manager = null; ParentFragment = null; Id = 0; Tag = null; Hidden = Added = false; }
        internal SavedFragment PerformSave()
        {
            var b = new Bundle();
            OnSaveInstanceState(b);
            return new SavedFragment(GetType(), Id, Tag, Hidden, Arguments, b, _child?.SaveState());
        }

        public override string ToString() => GetType().Name + "{id=0x" + Id.ToString("x") + (Tag != null ? " tag=" + Tag : "") + "}";
    }

    // Shown as a dialog (Dialog, from OnCreateDialog) when added without a container (Id 0).
    [Register("androidx.fragment.app.DialogFragment")]
    public class DialogFragment : Fragment, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
    {
        public const int StyleNoTitle = 1;
        bool _dismissed = true, _shownByMe, _viewDestroyed, _cancelable = true;
        public DialogFragment() { }
        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int Style { get; private set; }
        public int Theme { get; private set; }
        public bool ShowsDialog { get; set; } = true;
        public Dialog Dialog { get; private set; }
        public bool Cancelable { get => _cancelable; set { _cancelable = value; Dialog?.SetCancelable(value); } }
        /// <summary>
        /// Style is only stored here, and nothing reads it when the dialog is set up. AndroidX's
        /// DialogFragment requests a window with no title for StyleNoTitle. It also picks a panel
        /// theme for the no-frame and no-input styles.
        /// </summary>
        public void SetStyle(int style, int theme) { Style = style; if (theme != 0) Theme = theme; }

        public void Show(FragmentManager manager, string tag)
        {
            _dismissed = false; _shownByMe = true;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public void Dismiss()
        {
            if (_dismissed) return;
            _dismissed = true; _shownByMe = false;
            if (Dialog != null) { Dialog.SetOnDismissListener(null); Dialog.Dismiss(); }
            _viewDestroyed = true;
            Manager?.BeginTransaction().Remove(this).Commit();
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Context, Theme);
        public virtual void OnDismiss(IDialogInterface dialog) { if (!_viewDestroyed) Dismiss(); }
        public virtual void OnCancel(IDialogInterface dialog) { }
        public override void OnAttach(Context context) { if (!_shownByMe) _dismissed = false; }
        public override void OnCreate(Bundle savedInstanceState) => ShowsDialog = Id == 0;
        public override void OnDetach() { if (!_shownByMe) _dismissed = true; }

        internal override LayoutInflater GetLayoutInflater(Bundle savedInstanceState)
        {
            if (ShowsDialog)
            {
                Dialog = OnCreateDialog(savedInstanceState);
                Dialog.SetCancelable(_cancelable);
                Dialog.SetOnCancelListener(this);
                Dialog.SetOnDismissListener(this);
            }
            return base.GetLayoutInflater(savedInstanceState);
        }
        internal override void AfterActivityCreated()
        {
            if (Dialog == null || View == null) return;
            if (View.Parent != null) throw new ISE("DialogFragment can not be attached to a container view");
            Dialog.SetContentView(View);
        }
        internal override void AfterStart() { if (Dialog != null) { _viewDestroyed = false; Dialog.Show(); } }
        internal override void BeforeStop() => Dialog?.Hide();
        internal override void BeforeDestroyView()
        {
            if (Dialog == null) return;
            _viewDestroyed = true;
            Dialog.SetOnDismissListener(null);
            Dialog.Dismiss();
            if (!_dismissed) OnDismiss(Dialog);
            Dialog = null;
        }
    }

    // Keeps the added fragments in add order and a back stack of transactions. Commit and
    // PopBackStack are queued until ExecutePendingTransactions or the device's next idle moment.
    [Register("androidx.fragment.app.FragmentManager")]
    public class FragmentManager : JObject
    {
        public const int PopBackStackInclusive = 1;
        readonly FragmentActivity _activity;
        internal readonly Fragment Parent;
        readonly List<Fragment> _added = new(), _active = new();
        readonly List<FragmentTransaction> _backStack = new();
        readonly List<Action> _pending = new();
        bool _executing;
        internal int HostLevel, NextIndex;

        internal FragmentManager(FragmentActivity activity, Fragment parent) { _activity = activity; Parent = parent; }
        internal FragmentActivity Activity => _activity ?? Parent?.Activity;
        bool StateSaved => Activity?.StateSaved ?? false;

        public IList<Fragment> Fragments => _added.ToList().AsReadOnly();
        public int BackStackEntryCount => _backStack.Count;
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        // Added fragments first (the last added wins), then those kept for the back stack.
        public Fragment FindFragmentById(int id) => _added.LastOrDefault(f => f.Id == id) ?? _active.LastOrDefault(f => f.Id == id);
        public Fragment FindFragmentByTag(string tag) => tag == null ? null : _added.LastOrDefault(f => f.Tag == tag) ?? _active.LastOrDefault(f => f.Tag == tag);

        public bool ExecutePendingTransactions()
        {
            var did = _pending.Count > 0;
            Exec(() => { while (_pending.Count > 0) { var a = _pending[0]; _pending.RemoveAt(0); a(); } });
            return did;
        }

        internal void Exec(Action run)
        {
            if (_executing) throw new ISE("FragmentManager is already executing transactions");
            _executing = true;
            try { run(); } finally { _executing = false; }
        }

        public void PopBackStack() => Enqueue(() => Pop(null, 0), false);
        public void PopBackStack(string name, int flags) => Enqueue(() => Pop(name, flags), false);
        public bool PopBackStackImmediate() => PopBackStackImmediate(null, 0);
        public bool PopBackStackImmediate(string name, int flags)
        {
            if (StateSaved) throw new ISE("Can not perform this action after onSaveInstanceState");
            ExecutePendingTransactions();
            var popped = false;
            Exec(() => popped = Pop(name, flags));
            return popped;
        }

        // Name null: the top entry (all with Inclusive). A name: the entries above its last entry;
        // Inclusive pops that entry too and the same-named ones right below it. Unknown: nothing.
        bool Pop(string name, int flags)
        {
            var inclusive = (flags & PopBackStackInclusive) != 0;
            var index = name == null ? (inclusive ? 0 : _backStack.Count - 1) : _backStack.FindLastIndex(r => r.Name == name);
            if (index < 0 || _backStack.Count == 0) return false;
            if (name != null && inclusive) while (index > 0 && _backStack[index - 1].Name == name) index--;
            else if (name != null) index++;
            if (index >= _backStack.Count) return false;
            for (var i = _backStack.Count - 1; i >= index; i--) { var r = _backStack[i]; _backStack.RemoveAt(i); r.Reverse(); }
            return true;
        }

        internal void Enqueue(Action action, bool allowStateLoss)
        {
            if (!allowStateLoss && StateSaved) throw new ISE("Can not perform this action after onSaveInstanceState");
            if (Activity?.IsDestroyed == true) throw new ISE("FragmentManager has been destroyed");
            _pending.Add(action);
            Device.Post(() => { if (!_executing && _pending.Count > 0) ExecutePendingTransactions(); });
        }

        internal void PushBackStack(FragmentTransaction t) => _backStack.Add(t);

        internal void AddFragment(Fragment f, int containerId, string tag)
        {
            if (_added.Contains(f)) throw new ISE("Fragment already added: " + f);
            if (f.Manager != null && f.Manager != this) throw new ISE("Fragment " + f + " is already attached to a FragmentManager");
            if (f.Id != 0 && containerId != 0 && f.Id != containerId) throw new ISE("Can't change container ID of fragment " + f);
            if (f.Tag != null && tag != null && f.Tag != tag) throw new ISE("Can't change tag of fragment " + f);
            if (containerId != 0) f.Id = containerId;
            f.Tag ??= tag;
            f.Added = true;
            _added.Add(f);
            if (!_active.Contains(f)) _active.Add(f);
            Move(f, HostLevel);
        }

        // Removed by a back-stack transaction, a fragment stays created (a pop adds it back);
        // otherwise it is destroyed and detached.
        internal void RemoveFragment(Fragment f, bool keepCreated)
        {
            if (!_added.Remove(f)) return;
            f.Added = false;
            Move(f, keepCreated ? Math.Min(f.State, 1) : 0);
            if (keepCreated) return;
            _active.Remove(f);
            f.Id = 0; f.Tag = null; f.Hidden = false;
        }

        internal void HideFragment(Fragment f, bool hide)
        {
            if (f.Hidden == hide) return;
            f.Hidden = hide;
            if (f.View != null) f.View.Visibility = hide ? ViewStates.Gone : ViewStates.Visible;
            f.OnHiddenChanged(hide);
        }

        ViewGroup FindContainer(Fragment f) => f.Id == 0 ? null
            : (Parent != null ? Parent.View?.FindViewById(f.Id) : _activity?.Window.FindViewById(f.Id)) as ViewGroup
              ?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + f.Id.ToString("x") + " for fragment " + f);

        void Move(Fragment f, int target)
        {
            while (f.State < target)
                switch (f.State)
                {
                    case 0: f.PerformAttach(this); f.PerformCreate(); break;
                    case 1: f.PerformCreateView(FindContainer(f)); break;
                    case 2: f.PerformStart(); break;
                    default: f.PerformResume(); break;
                }
            while (f.State > target)
                switch (f.State)
                {
                    case 4: f.PerformPause(); break;
                    case 3: f.PerformStop(); break;
                    case 2: f.PerformDestroyView(); break;
                    default: f.PerformDestroy(); f.PerformDetach(); break;
                }
        }

        // The host's level: 0 destroyed, 1 created, 2 stopped, 3 started, 4 resumed.
        internal void DispatchState(int level)
        {
            if (level == HostLevel) return;
            HostLevel = level;
            var was = _executing;
            _executing = true;
            try { foreach (var f in _active.ToArray()) Move(f, f.Added ? level : Math.Min(level, Math.Min(f.State, 1))); }
            finally { _executing = was; }
            if (level == 0) { _active.Clear(); _added.Clear(); _pending.Clear(); }
            else if (!was && level >= 3) ExecutePendingTransactions();
        }

        internal List<SavedFragment> SaveState() => _added.Select(f => f.PerformSave()).ToList();

        // New instances (public parameterless constructor) with the same id, tag, arguments and state.
        internal void Restore(List<SavedFragment> saved)
        {
            foreach (var s in saved)
            {
                var f = (Fragment)System.Activator.CreateInstance(s.Type);
                f.Arguments = s.Arguments; f.SavedState = s.State; f.ChildStates = s.Children; f.Id = s.Id; f.Tag = s.Tag; f.Hidden = s.Hidden; f.Added = true;
                _added.Add(f); _active.Add(f);
                Move(f, HostLevel);
            }
        }
    }

    // Running it applies its ops; popping it from the back stack undoes them (added fragments are
    // removed, removed ones added back, hidden ones shown).
    [Register("androidx.fragment.app.FragmentTransaction")]
    public class FragmentTransaction : JObject
    {
        enum Op { Add, Remove, Hide, Show }
        readonly FragmentManager _fm;
        readonly List<(Op op, Fragment f, int container, string tag)> _ops = new(), _done = new();
        bool _toBackStack, _committed;
        internal string Name;
        internal FragmentTransaction(FragmentManager fm) { _fm = fm; }

        FragmentTransaction Do(Op op, Fragment f, int container = 0, string tag = null)
        {
            _ops.Add((op, f ?? throw new Java.Lang.NullPointerException("Attempt to read from field 'mFragmentManager' on a null object reference"), container, tag));
            return this;
        }
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Do(Op.Add, fragment, containerViewId, tag);
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Do(Op.Add, fragment, containerViewId);
        public FragmentTransaction Add(Fragment fragment, string tag) => Do(Op.Add, fragment, 0, tag);
        public FragmentTransaction Remove(Fragment fragment) => Do(Op.Remove, fragment);
        public FragmentTransaction Hide(Fragment fragment) => Do(Op.Hide, fragment);
        public FragmentTransaction AddToBackStack(string name) { _toBackStack = true; Name = name; return this; }

        int Commit(bool allowStateLoss)
        {
            if (_committed) throw new ISE("commit already called");
            _committed = true;
            _fm.Enqueue(Run, allowStateLoss);
            return _toBackStack ? _fm.NextIndex++ : -1;
        }
        public int Commit() => Commit(false);
        public int CommitAllowingStateLoss() => Commit(true);
        public void CommitNowAllowingStateLoss()
        {
            if (_toBackStack) throw new ISE("This transaction is already being added to the back stack");
            _committed = true;
            _fm.Exec(Run);
        }

        void Run()
        {
            foreach (var (op, f, container, tag) in _ops)
            {
                _done.Add((op, f, op == Op.Remove ? f.Id : container, op == Op.Remove ? f.Tag : tag));
                if (op == Op.Add) _fm.AddFragment(f, container, tag);
                else if (op == Op.Remove) _fm.RemoveFragment(f, _toBackStack);
                else _fm.HideFragment(f, op == Op.Hide);
            }
            if (_toBackStack) _fm.PushBackStack(this);
        }

        internal void Reverse()
        {
            for (var i = _done.Count - 1; i >= 0; i--)
            {
                var (op, f, container, tag) = _done[i];
                if (op == Op.Add) _fm.RemoveFragment(f, false);
                else if (op == Op.Remove) _fm.AddFragment(f, container, tag);
                else _fm.HideFragment(f, op == Op.Show);
            }
        }
    }

    // Adds the page fragments to its FragmentManager, in the pager (container = the pager's id).
    [Register("androidx.fragment.app.FragmentStatePagerAdapter")]
    public abstract class FragmentStatePagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        readonly FragmentManager _fm;
        readonly Dictionary<int, Fragment> _fragments = new();
        FragmentTransaction _cur;
        public FragmentStatePagerAdapter(FragmentManager fm) { _fm = fm; }
        protected FragmentStatePagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract Fragment GetItem(int position);

        public override JObject InstantiateItem(ViewGroup container, int position)
        {
            if (_fragments.TryGetValue(position, out var f)) return f;
            if (container.Id == View.NoId) throw new ISE("ViewPager with adapter " + this + " requires a view id");
            (_cur ??= _fm.BeginTransaction()).Add(container.Id, f = _fragments[position] = GetItem(position));
            return f;
        }
        /// <summary>
        /// The page fragment's state is dropped here. AndroidX's FragmentStatePagerAdapter saves it
        /// with SaveFragmentInstanceState and hands it back to the new fragment when that position
        /// is instantiated again.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, JObject obj)
        {
            _fragments.Remove(position);
            (_cur ??= _fm.BeginTransaction()).Remove((Fragment)obj);
        }
        public override void FinishUpdate(ViewGroup container)
        {
            var t = _cur;
            _cur = null;
            t?.CommitNowAllowingStateLoss();
        }
    }
}

namespace AndroidX.ViewPager.Widget
{
    [Register("androidx.viewpager.widget.PagerAdapter")]
    public abstract class PagerAdapter : JObject
    {
        public const int PositionUnchanged = -1, PositionNone = -2;
        internal ViewPager Pager;
        protected PagerAdapter() { }
        protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract int Count { get; }
        public virtual void StartUpdate(ViewGroup container) { }
        public virtual JObject InstantiateItem(ViewGroup container, int position) => throw new Java.Lang.UnsupportedOperationException("Required method instantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, JObject obj) => throw new Java.Lang.UnsupportedOperationException("Required method destroyItem was not overridden");
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual int GetItemPosition(JObject obj) => PositionUnchanged;
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public virtual void NotifyDataSetChanged() => Pager?.DataSetChanged();
    }

    // The current page and its neighbours (OffscreenPageLimit) are instantiated at the next layout
    // pass, i.e. when the device's main thread is idle again.
    [Register("androidx.viewpager.widget.ViewPager")]
    public class ViewPager : ViewGroup
    {
        PagerAdapter _adapter;
        int _cur;
        bool _posted;
        readonly List<(int pos, JObject obj)> _items = new();
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<PageSelectedEventArgs> PageSelected;
        /// <summary>
        /// Values below 1 are kept as they are, and setting the limit does not repopulate.
        /// AndroidX's ViewPager raises anything below 1 to 1 with a log warning, and it repopulates
        /// when the limit changes.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                {
                    _adapter.Pager = null;
                    foreach (var (pos, obj) in _items) _adapter.DestroyItem(this, pos, obj);
                    _adapter.FinishUpdate(this);
                    _items.Clear();
                    _cur = 0;
                }
                _adapter = value;
                if (value != null) { value.Pager = this; RequestPopulate(); }
            }
        }

        public int CurrentItem { get => _cur; set => SetCurrentItem(value, true); }
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_adapter == null || _adapter.Count <= 0) return;
            item = Math.Clamp(item, 0, _adapter.Count - 1);
            if (item == _cur && _items.Count != 0) return;
            var changed = item != _cur;
            _cur = item;
            RequestPopulate();
            if (changed) PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        internal void DataSetChanged()
        {
            // Only PositionNone is acted on, so an item whose GetItemPosition returns a new index
            // keeps its old position. ViewPager's dataSetChanged moves such an item to the
            // returned index.
            foreach (var it in _items.Where(i => _adapter.GetItemPosition(i.obj) == PagerAdapter.PositionNone).ToList())
            {
                _items.Remove(it);
                _adapter.DestroyItem(this, it.pos, it.obj);
            }
            _adapter.FinishUpdate(this);
            _cur = Math.Max(0, Math.Min(_cur, _adapter.Count - 1));
            RequestPopulate();
        }

        void RequestPopulate()
        {
            if (_posted) return;
            _posted = true;
            Device.Post(() => { _posted = false; Populate(); });
        }

        void Populate()
        {
            if (_adapter == null || !IsAttachedToWindow) return;
            int start = Math.Max(0, _cur - OffscreenPageLimit), end = Math.Min(_adapter.Count - 1, _cur + OffscreenPageLimit);
            _adapter.StartUpdate(this);
            foreach (var it in _items.Where(i => i.pos < start || i.pos > end).ToList()) { _items.Remove(it); _adapter.DestroyItem(this, it.pos, it.obj); }
            for (var p = start; p <= end; p++) if (!_items.Any(i => i.pos == p)) _items.Add((p, _adapter.InstantiateItem(this, p)));
            _adapter.FinishUpdate(this);
        }

        internal override void DispatchAttached(Window w) { base.DispatchAttached(w); if (_adapter != null) RequestPopulate(); }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    [Register("androidx.recyclerview.widget.RecyclerView")]
    public class RecyclerView : ViewGroup
    {
        public const int Horizontal = 0, Vertical = 1;
        LayoutManager _layout;
        public RecyclerView(Context context) : base(context) { }
        public LayoutManager GetLayoutManager() => _layout;
        /// <summary>
        /// The manager is only stored. AndroidX's RecyclerView throws IllegalArgumentException when
        /// the manager is already attached to another RecyclerView, and it requests a new layout.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) => _layout = layout;
        public abstract class LayoutManager : JObject { }
    }

    [Register("androidx.recyclerview.widget.LinearLayoutManager")]
    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context, int orientation = RecyclerView.Vertical, bool reverseLayout = false) { Orientation = orientation; ReverseLayout = reverseLayout; }
        /// <summary>
        /// Any int is accepted here. AndroidX's LinearLayoutManager throws IllegalArgumentException
        /// for an orientation other than Horizontal or Vertical.
        /// </summary>
        public int Orientation { get; set; }
        public bool ReverseLayout { get; set; }
    }
}
