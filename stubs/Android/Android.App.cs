// Stand-in for Android's android.app (.NET binding Android.App): Activity with its lifecycle (driven
// by the stand-in device, Android.Host.Device), Application with activity lifecycle callbacks, Dialog.
// As on Android, the lifecycle callbacks are dispatched from the base On* methods.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using JObject = Java.Lang.Object;

namespace Android.App
{
    /// <summary>
    /// Android's Result also has Ok (-1); this stub defines only Canceled and FirstUser.
    /// </summary>
    public enum Result { Canceled = 0, FirstUser = 1 }
    [Flags] public enum PopBackStackFlags { Inclusive = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [Register("android.app.Application")]
    public class Application : ContextWrapper
    {
        readonly List<IActivityLifecycleCallbacks> _callbacks = new();
        public Application() : base((global::Android.Content.Context)null) { }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        // The running application object itself (set by Device.Start).
        public static global::Android.Content.Context Context { get; internal set; }

        public virtual void OnCreate() { }
        public virtual void OnLowMemory() { }
        public virtual void OnTerminate() { }
        public virtual void OnTrimMemory([GeneratedEnum] TrimMemory level) { }
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Add(callback);
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Remove(callback);
        internal void Dispatch(Action<IActivityLifecycleCallbacks> a) { foreach (var c in _callbacks.ToArray()) a(c); }
        internal void ClearCallbacks() => _callbacks.Clear();

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    [Register("android.app.Activity")]
    public class Activity : ContextWrapper
    {
        // State: 0 not created or destroyed, 1 created (stopped), 2 started (paused), 3 resumed.
        internal int State, RequestCode = -1;
        internal bool Destroyed, NoHistory, StateSaved, EverResumed, MenuPending, Finishing;
        internal Activity ResultTo;
        internal Result ResultCode;
        internal Intent ResultData;
        internal readonly List<(int req, Result code, Intent data)> PendingResults = new();
        internal IMenu OptionsMenu;
        bool _called;
        Window _window;
        LayoutInflater _inflater;
        MenuInflater _menuInflater;
        string _title;

        public Activity() : base((Context)null) { }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Application Application { get; internal set; }
        public Intent Intent { get; set; }
        public bool IsFinishing => Finishing;
        public bool IsDestroyed => Destroyed;
        public Window Window => _window ??= new Window(this);
        public View CurrentFocus => _window?.CurrentFocus;
        public LayoutInflater LayoutInflater => (LayoutInflater)GetSystemService(LayoutInflaterService);
        public MenuInflater MenuInflater => _menuInflater ??= new MenuInflater(this);
        public string Title { get => _title; set { _title = value; OnTitleChanged(value); } }
        protected virtual void OnTitleChanged(string title) { }

        // As ContextThemeWrapper: the base context's inflater, cloned for this activity.
        public override JObject GetSystemService(string name) =>
            name == LayoutInflaterService ? _inflater ??= LayoutInflater.From(BaseContext).CloneInContext(this) : base.GetSystemService(name);

        public void SetContentView(View view) => Window.SetContentView(view);
        /// <summary>
        /// Runs the action at once on the calling thread, where Android does so only when called on
        /// the UI thread and otherwise posts it to the UI thread's queue.
        /// </summary>
        public void RunOnUiThread(Action action) => action();

        public override void StartActivity(Intent intent) => StartActivityForResult(intent, -1, null);
        public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options) => Device.StartActivity(this, intent, requestCode);
        public override void StartActivities(Intent[] intents, Bundle options) => Device.StartActivities(this, intents);
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public virtual void Finish() { if (!Finishing) { Finishing = true; Device.Finish(this); } }
        public virtual void FinishAfterTransition() => Finish();
        public virtual void FinishAndRemoveTask() => Device.FinishTask();

        public virtual void InvalidateOptionsMenu()
        {
            if (MenuPending) return;
            MenuPending = true;
            Device.Post(() => { MenuPending = false; if (State > 0) Device.CreateOptionsMenu(this); });
        }

        void Dispatch(Action<Application.IActivityLifecycleCallbacks> a) { _called = true; Application?.Dispatch(a); }
        protected virtual void OnCreate(Bundle savedInstanceState) => Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) => OnCreate(savedInstanceState);
        protected virtual void OnRestart() => _called = true;
        protected virtual void OnStart() => Dispatch(c => c.OnActivityStarted(this));
        /// <summary>
        /// Restores nothing here; on Android the base method restores the window's view hierarchy
        /// state.
        /// </summary>
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        public virtual void OnRestoreInstanceState(Bundle savedInstanceState, PersistableBundle persistentState) => OnRestoreInstanceState(savedInstanceState);
        protected virtual void OnResume() => Dispatch(c => c.OnActivityResumed(this));
        protected virtual void OnPause() => Dispatch(c => c.OnActivityPaused(this));
        /// <summary>
        /// Saves nothing here; on Android the base method stores the window's view hierarchy state
        /// and dispatches OnActivitySaveInstanceState, which this stub dispatches from PerformSave
        /// instead, whether or not an override calls the base.
        /// </summary>
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnSaveInstanceState(Bundle outState, PersistableBundle outPersistentState) => OnSaveInstanceState(outState);
        protected virtual void OnStop() => Dispatch(c => c.OnActivityStopped(this));
        protected virtual void OnDestroy() => Dispatch(c => c.OnActivityDestroyed(this));
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnBackPressed() => FinishAfterTransition();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual View OnCreateView(string name, Context context, IAttributeSet attrs) => null;
        public virtual View OnCreateView(View parent, string name, Context context, IAttributeSet attrs) => OnCreateView(name, context, attrs);

        // Fragment hosting (FragmentActivity) and the device's lifecycle steps.
        internal virtual void HostState(int fragmentState) { }
        internal virtual void HostSaveState(Bundle outState) { }
        void Step(Action on, string name, int state, int host)
        {
            _called = false;
            on();
            if (!_called) throw new SuperNotCalledException("Activity " + GetType().Name + " did not call through to super." + name + "()");
            State = state;
            if (host >= 0) HostState(host);
        }
        internal void PerformCreate(Bundle b) => Step(() => OnCreate(b), "onCreate", 1, 1);
        internal void PerformStart(bool restart)
        {
            if (restart) Step(OnRestart, "onRestart", 1, -1);
            StateSaved = false;
            Step(OnStart, "onStart", 2, 3);
        }
        internal void PerformResume()
        {
            var results = PendingResults.ToArray();
            PendingResults.Clear();
            foreach (var r in results) OnActivityResult(r.req, r.code, r.data);
            Step(OnResume, "onResume", 3, 4);
        }
        internal void PerformRestore(Bundle b) => OnRestoreInstanceState(b);
        internal void PerformPause() => Step(OnPause, "onPause", 2, 3);
        internal void PerformStop() => Step(OnStop, "onStop", 1, 2);
        internal void PerformSave(Bundle b)
        {
            OnSaveInstanceState(b);
            HostSaveState(b);
            StateSaved = true;
            Application?.Dispatch(c => c.OnActivitySaveInstanceState(this, b));
        }
        internal void PerformDestroy() { Step(OnDestroy, "onDestroy", 0, 0); Destroyed = true; _window?.Detach(); }
        internal void DeliverResult(int req, Result code, Intent data)
        {
            if (State == 3) OnActivityResult(req, code, data); else PendingResults.Add((req, code, data));
        }
    }

    // A window above the activities; the device knows the one shown last (Device.ShownDialog).
    [Register("android.app.Dialog")]
    public class Dialog : JObject, IDialogInterface
    {
        IDialogInterfaceOnDismissListener _dismiss;
        IDialogInterfaceOnCancelListener _cancel;
        bool _created, _cancelable = true;
        Window _window;

        /// <summary>
        /// The theme resource id is ignored here, while Android wraps the given context in one
        /// styled by that theme.
        /// </summary>
        public Dialog(Context context, int themeResId = 0) { Context = context; }
        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public Window Window => _window ??= new Window(Context);
        public void SetCancelable(bool flag) => _cancelable = flag;
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => _dismiss = listener;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => _cancel = listener;
        public void SetContentView(View view) => Window.SetContentView(view);
        protected virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual void Show()
        {
            if (IsShowing) return;
            if (!_created) { _created = true; OnCreate(null); }
            IsShowing = true;
            Device.ShowDialog(this);
        }
        public virtual void Hide() { IsShowing = false; Device.HideDialog(this); }
        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            Hide();
            _window?.Detach();
            _dismiss?.OnDismiss(this);
        }
        /// <summary>
        /// The cancel and dismiss listeners run synchronously here; Android sends them as messages
        /// through the dialog's handler, so they run later on that handler's thread.
        /// </summary>
        public virtual void Cancel()
        {
            if (!IsShowing) return;
            _cancel?.OnCancel(this);
            Dismiss();
        }
        internal void OnBackPressed() { if (_cancelable) Cancel(); }
    }
}
