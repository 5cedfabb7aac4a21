// Stand-in for the Android device itself (no Android API: the host side that the launcher, the
// activity manager, the window manager and the user are on a phone). One screen, one task, one
// main thread: everything runs synchronously on the caller's thread.
//
// Host API (namespace Android.Host, class Device):
//   Start(app, mainActivityType = null)  makes app the running application (Application.Context),
//                                        calls app.OnCreate(), then launches mainActivityType (if any)
//                                        with the launcher intent (ACTION_MAIN, NewTask).
//   Reset()                              forgets everything (activities without callbacks, dialogs,
//                                        toasts, receivers, lifecycle callbacks, Application.Context,
//                                        soft keyboard, injected resources, queued work).
//   Activities / TopActivity             the alive activities, bottom -> top / the top one (or null).
//   Pause() / Stop() / Resume()          the user leaves the top activity and comes back (Resume
//                                        restarts a stopped one). Stop saves its instance state.
//   PressBack()                          cancels the shown dialog if it is cancelable, else calls the top
//                                        activity's OnBackPressed().
//   PressUp()                            taps the up arrow of the top activity's action bar (shown after
//                                        SetDisplayHomeAsUpEnabled(true)): OnOptionsItemSelected(home).
//   Recreate(activity)                   a configuration change: pause, stop, OnSaveInstanceState,
//                                        destroy, then a new instance of the same type with the same
//                                        intent: OnCreate(state), OnStart, OnRestoreInstanceState(state),
//                                        OnResume. Its fragments are recreated from their saved state.
//   RunPending()                         lets the main thread's queue run: fragment transactions and
//                                        pops committed outside a device event, pager layout, the first
//                                        options menu, global layout passes. Every Device call, click
//                                        (View.PerformClick, menu PerformIdentifierAction) and activity
//                                        start/finish from outside an event runs its queued work itself.
//   ShownDialog / LastToast / Toasts     the last shown, not dismissed dialog / the latest toast / all.
//   SoftKeyboardShown                    whether the soft keyboard is up.
//   InjectResource(type, name, content)  adds or overrides a resource (layout/menu XML text, string
//                                        value) until Reset; returns its id.
//   ScreenOff()                          the user turns the screen off: the top activity is stopped and
//                                        the SCREEN_OFF broadcast is delivered (Resume turns it back on).
//   ScreenWidth, ScreenHeight, Density, KeyboardHeight: 1080 x 1920 px, 2.0, keyboard 40% (768 px);
//                                        KeyboardHeight may be set (another keyboard) until Reset.
// Starting or finishing an activity from outside any device event happens at once; from inside one
// (a lifecycle method, a click handler) it happens right after that event, as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.Host
{
    public static class Device
    {
        public const int ScreenWidth = 1080, ScreenHeight = 1920;
        public static int KeyboardHeight { get; set; } = 768;
        public const float Density = 2.0f;

        static Application _app;
        static readonly List<Activity> _stack = new();
        static readonly List<Dialog> _dialogs = new();
        static readonly List<Toast> _toasts = new();
        static readonly List<(Context context, BroadcastReceiver receiver, IntentFilter filter)> _receivers = new();
        static readonly Queue<Action> _queue = new();
        static InputMethodManager _imm;
        static Window _keyboardWindow;
        static int _busy;
        static bool _draining;

        internal static Type MainActivityType { get; private set; }
        internal static string PackageName { get; private set; }
        internal static InputMethodManager InputMethodManager => _imm ??= new InputMethodManager();

        public static IReadOnlyList<Activity> Activities => _stack.ToArray();
        public static Activity TopActivity => _stack.LastOrDefault();
        public static Dialog ShownDialog => _dialogs.LastOrDefault();
        public static Toast LastToast => _toasts.LastOrDefault();
        public static IReadOnlyList<Toast> Toasts => _toasts.ToArray();
        public static bool SoftKeyboardShown => _keyboardWindow != null;

        public static void Start(Application app, Type mainActivityType = null)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            Run(() =>
            {
                _app = app;
                MainActivityType = mainActivityType;
                PackageName = (app.GetType().Namespace ?? "app").ToLowerInvariant();
                app.Attach(new ContextImpl { Outer = app });
                Application.Context = app;
                app.OnCreate();
                if (mainActivityType != null) app.StartActivity(app.PackageManager.GetLaunchIntentForPackage(PackageName));
            });
        }

        public static void Reset()
        {
            _app?.ClearCallbacks();
            _app = null;
            Application.Context = null;
            MainActivityType = null;
            PackageName = null;
            _stack.Clear(); _dialogs.Clear(); _toasts.Clear(); _receivers.Clear(); _queue.Clear();
            _imm = null; _keyboardWindow = null; _busy = 0; _draining = false; KeyboardHeight = 768;
            Resources.ResetShared();
        }

        public static void Pause() => Run(() => { if (TopActivity is Activity a && a.State == 3) PauseActivity(a); });
        public static void Stop() => Run(() => { if (TopActivity is Activity a) StopActivity(a); });
        public static void Resume() => Run(() => { if (TopActivity is Activity a) ResumeActivity(a); });
        public static void ScreenOff() => Run(() => { if (TopActivity is Activity a) StopActivity(a); SendBroadcast(new Intent(Intent.ActionScreenOff)); });
        public static void PressBack() => Run(() => { if (ShownDialog is Dialog d) d.OnBackPressed(); else TopActivity?.OnBackPressed(); });
        public static void PressUp() => Run(() => { if (TopActivity is AndroidX.AppCompat.App.AppCompatActivity a && (a.SupportActionBar?.DisplayOptions & AndroidX.AppCompat.App.ActionBar.DisplayHomeAsUp) > 0) a.OnOptionsItemSelected(new MenuItemImpl { ItemId = global::Android.Resource.Id.Home }); });
        public static void Recreate(Activity activity) => Schedule(() => RecreateNow(activity));
        public static void RunPending() => Run(() => { });
        public static int InjectResource(string type, string name, string content) => ResourceTable.Inject(type, name, content);

        // One main-thread event: queued work from before runs first, work it queues runs after it.
        internal static void Run(Action action)
        {
            if (_busy == 0 && !_draining) Drain();
            _busy++;
            try { action(); }
            finally { _busy--; if (_busy == 0 && !_draining) Drain(); }
        }

        static void Drain()
        {
            _draining = true;
            try { while (_queue.Count > 0) { var a = _queue.Dequeue(); _busy++; try { a(); } finally { _busy--; } } }
            finally { _draining = false; }
        }

        internal static void Post(Action action) => _queue.Enqueue(action);
        internal static void Schedule(Action action) { if (_busy > 0 || _draining) _queue.Enqueue(action); else Run(action); }

        // ---- activities ----
        internal static void StartActivity(Activity caller, Intent intent, int requestCode)
        {
            var type = Check(caller, intent);
            var copy = new Intent(intent);
            Schedule(() => Launch(caller, type, copy, requestCode));
        }

        internal static void StartActivities(Activity caller, Intent[] intents)
        {
            if (intents == null || intents.Length == 0) throw new Java.Lang.IllegalArgumentException("intents must not be empty");
            var types = intents.Select((i, n) => Check(caller, i, n > 0)).ToArray();
            var copies = intents.Select(i => new Intent(i)).ToArray();
            Schedule(() => { for (var i = 0; i < copies.Length; i++) Launch(caller, types[i], copies[i], -1); });
        }

        static Type Check(Activity caller, Intent intent, bool inSameTask = false)
        {
            if (intent == null) throw new Java.Lang.NullPointerException("intent is null");
            var type = intent.Component?.Type ?? throw new ActivityNotFoundException("No Activity found to handle " + intent);
            if (!typeof(Activity).IsAssignableFrom(type) || type.IsAbstract)
                throw new ActivityNotFoundException("Unable to find explicit activity class {" + Java.Lang.Class.JavaName(type) + "}; have you declared this activity in your AndroidManifest.xml?");
            if (caller == null && !inSameTask && !intent.Flags.HasFlag(ActivityFlags.NewTask))
                throw new AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag. Is this really what you want?");
            if (_app == null) throw new Java.Lang.IllegalStateException("No application is running on the device (call Device.Start first)");
            return type;
        }

        static Activity Create(Type type, Intent intent)
        {
            Activity a;
            try { a = (Activity)System.Activator.CreateInstance(type); }
            catch (MissingMethodException) { throw new Java.Lang.RuntimeException("Unable to instantiate activity " + type.FullName + ": no public parameterless constructor"); }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            a.Application = _app;
            a.Intent = intent;
            a.Attach(_app);
            return a;
        }

        static void Launch(Activity caller, Type type, Intent intent, int requestCode)
        {
            var flags = intent.Flags;
            var prev = _stack.LastOrDefault(x => !x.IsFinishing);
            var cleared = new List<Activity>();
            if (flags.HasFlag(ActivityFlags.NewTask) && flags.HasFlag(ActivityFlags.ClearTask)) cleared.AddRange(_stack);
            else if (flags.HasFlag(ActivityFlags.ClearTop))
            {
                var i = _stack.FindLastIndex(x => x.GetType() == type && !x.IsFinishing);
                if (i >= 0) cleared.AddRange(_stack.Skip(i));
            }
            foreach (var c in cleared) c.Finishing = true;
            var top = _stack.LastOrDefault();
            if (top != null && top.State == 3) PauseActivity(top);

            var a = Create(type, intent);
            a.NoHistory = flags.HasFlag(ActivityFlags.NoHistory);
            if (requestCode >= 0 && caller != null) { a.ResultTo = caller; a.RequestCode = requestCode; }
            _stack.Add(a);
            a.PerformCreate(null);
            if (!a.IsFinishing) a.PerformStart(false);
            if (!a.IsFinishing) Resumed(a);

            if (prev != null && !prev.IsDestroyed && !cleared.Contains(prev))
            {
                if (prev.NoHistory) { prev.Finishing = true; cleared.Add(prev); }
                else StopActivity(prev);
            }
            foreach (var c in Enumerable.Reverse(cleared)) Complete(c, false);
        }

        internal static void Finish(Activity a) { if (_stack.Contains(a)) Schedule(() => Complete(a, true)); }

        internal static void FinishTask()
        {
            foreach (var a in _stack) a.Finishing = true;
            Schedule(() => { foreach (var a in Enumerable.Reverse(_stack.ToList())) Complete(a, false); });
        }

        // Android's order for finishing the top: it pauses, the result goes to the activity that asked
        // for it, the one below resumes, then it stops and is destroyed.
        static void Complete(Activity a, bool resumeBelow)
        {
            if (a.IsDestroyed || !_stack.Contains(a)) return;
            var wasTop = _stack.LastOrDefault() == a;
            if (a.State == 3) PauseActivity(a);
            if (a.ResultTo != null && a.RequestCode >= 0 && !a.ResultTo.IsDestroyed) a.ResultTo.DeliverResult(a.RequestCode, a.ResultCode, a.ResultData);
            _stack.Remove(a);
            if (resumeBelow && wasTop && _stack.LastOrDefault(x => !x.IsFinishing) is Activity below) ResumeActivity(below);
            if (a.State >= 2) a.PerformStop();
            DestroyActivity(a);
        }

        static void DestroyActivity(Activity a)
        {
            a.PerformDestroy();
            _dialogs.RemoveAll(d => d.Context == a);
        }

        static void PauseActivity(Activity a)
        {
            a.PerformPause();
            if (_keyboardWindow != null && _keyboardWindow == a.Window) _keyboardWindow = null;
            a.OnWindowFocusChanged(false);
        }

        static void StopActivity(Activity a)
        {
            if (a.State == 3) PauseActivity(a);
            if (a.State != 2) return;
            a.PerformStop();
            a.PerformSave(new Bundle());
        }

        static void ResumeActivity(Activity a)
        {
            if (a.State == 1) a.PerformStart(true);
            if (a.State == 2) Resumed(a);
        }

        static void Resumed(Activity a)
        {
            var first = !a.EverResumed;
            a.PerformResume();
            a.EverResumed = true;
            if (first) a.InvalidateOptionsMenu();
            Post(() =>
            {
                if (a.State != 3) return;
                a.OnWindowFocusChanged(true);
                a.Window.Observer.DispatchOnGlobalLayout();
            });
        }

        static void RecreateNow(Activity a)
        {
            if (a == null || a.IsDestroyed || !_stack.Contains(a)) return;
            var level = a.State;
            if (a.State == 3) PauseActivity(a);
            if (a.State == 2) a.PerformStop();
            var state = new Bundle();
            a.PerformSave(state);
            DestroyActivity(a);

            var n = Create(a.GetType(), a.Intent);
            n.NoHistory = a.NoHistory; n.ResultTo = a.ResultTo; n.RequestCode = a.RequestCode;
            n.PendingResults.AddRange(a.PendingResults);
            foreach (var x in _stack) if (x.ResultTo == a) x.ResultTo = n;
            _stack[_stack.IndexOf(a)] = n;
            n.PerformCreate(state);
            n.PerformStart(false);
            n.PerformRestore(state);
            if (level == 3) Resumed(n);
            else if (level == 1) n.PerformStop();
        }

        // The options panel menu; with an AppCompat toolbar action bar it is the toolbar's menu.
        internal static void CreateOptionsMenu(Activity a)
        {
            var menu = (a as AndroidX.AppCompat.App.AppCompatActivity)?.ActionBarMenu ?? (a.OptionsMenu ??= new MenuBuilder(a) { Callback = a.OnOptionsItemSelected });
            menu.Clear();
            if (!a.OnCreateOptionsMenu(menu)) menu.Clear();
        }

        // ---- windows, dialogs, toasts, keyboard, broadcasts ----
        internal static void ShowDialog(Dialog d) { _dialogs.Remove(d); _dialogs.Add(d); }
        internal static void HideDialog(Dialog d) => _dialogs.Remove(d);
        internal static void ShowToast(Toast t) => _toasts.Add(t);
        internal static void WindowGone(Window w) { if (_keyboardWindow == w) _keyboardWindow = null; }

        internal static bool ShowKeyboard(Window w)
        {
            if (w == null) return false;
            if (_keyboardWindow == w) return true;
            _keyboardWindow = w;
            Post(() => w.Observer.DispatchOnGlobalLayout());
            return true;
        }

        internal static bool HideKeyboard(IBinder token)
        {
            var w = _keyboardWindow;
            if (w == null || token == null || w.Token != token) return false;
            _keyboardWindow = null;
            Post(() => w.Observer.DispatchOnGlobalLayout());
            return true;
        }

        internal static Intent RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null) _receivers.Add((context, receiver, filter));
            return null;
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            if (_receivers.RemoveAll(r => r.receiver == receiver) == 0) throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
        }

        internal static void SendBroadcast(Intent intent)
        {
            var targets = _receivers.Where(r => intent?.Action != null && r.filter.HasAction(intent.Action)).ToList();
            Schedule(() => { foreach (var (context, receiver, _) in targets) receiver.OnReceive(context, intent); });
        }
    }
}
