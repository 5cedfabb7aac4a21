/*
 * Keeps the application view model's hidden flag in step with what the user sees on Android. Bind
 * registers a screen-off broadcast receiver, activity lifecycle callbacks and a memory-trim
 * handler, and Unbind removes all three. The receiver, the listener and this controller share one
 * State object. The listener writes the latest lifecycle event into it, and OnMemoryTrim reads it
 * back. The listener also keeps BindableApplication's alive-activity list and current activity up
 * to date, and on pause or resume it schedules a delayed hide or show of the frame.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public class AndroidApplicationViewLifeCycleBinder : BindingController<BindableApplication, IApplicationVM>
{
    /// <summary>
    /// The same instance is handed to the receiver and the listener, so lifecycle events they
    /// record are the ones OnMemoryTrim sees.
    /// </summary>
    private State _state = new();
    private LifeListener? _listener;
    private ScreenOffReceiver? _receiver;

    protected override void Bind()
    {
        var intentFilter = new IntentFilter();
        intentFilter.AddAction("android.intent.action.SCREEN_OFF");

        // The assignment inside the call keeps the exact instance, so Unbind can unregister the
        // same receiver.
        View.RegisterReceiver(_receiver = new ScreenOffReceiver(Frame, _state), intentFilter);
        View.RegisterActivityLifecycleCallbacks(_listener = new LifeListener(this, _state));


        SubscribeOnPropertyChanged(Frame, OnPropertyChanged);
        View.MemoryTrim += OnMemoryTrim;
    }

    private void OnMemoryTrim(TrimMemory trim)
    {
        // The state holds only the most recent event from any activity. If one activity stops and
        // another then starts, the state reads Start and a trim does nothing.
        if (_state.StateOfLifecycle == StateOfLifecycle.Stop)
        {
            // The flag is raised only for the duration of the SetHidden call, and the same pattern
            // wraps the delayed update in LifeListener.
            _state.PropertyChangedBlocked = true;
            Frame.SetHidden(true);
            _state.PropertyChangedBlocked = false;
        }
    }

    /// <summary>
    /// Undoes each registration made in Bind before the base unbind runs.
    /// </summary>
    protected override void Unbind()
    {
        View.MemoryTrim -= OnMemoryTrim;
        View.UnregisterReceiver(_receiver);
        View.UnregisterActivityLifecycleCallbacks(_listener);
        base.Unbind();
    }

    private void OnPropertyChanged(string name)
    {
    }

    public enum StateOfLifecycle
    {
        Create,
        Destroy,
        Pause,
        Resume,
        Start,
        Stop
    }


    /// <summary>
    /// Mutable holder shared by reference. StateOfLifecycle is one value for all activities, and
    /// the last write wins.
    /// </summary>
    class State
    {
        public StateOfLifecycle StateOfLifecycle;
        public bool PropertyChangedBlocked;
    }

    /// <summary>
    /// Hides the frame on every screen-off broadcast, whatever the recorded lifecycle state.
    /// </summary>
    class ScreenOffReceiver : BroadcastReceiver
    {
        private readonly IApplicationVM _frame;
        private readonly State _state;

        public ScreenOffReceiver(IApplicationVM frame, State state)
        {
            _state = state;
            _frame = frame;
        }

        public override void OnReceive(Context? context, Intent? intent)
        {
            _frame.SetHidden(true);
        }
    }

    class LifeListener : Java.Lang.Object, Application.IActivityLifecycleCallbacks
    {
        private readonly AndroidApplicationViewLifeCycleBinder _controller;
        private readonly State _state;

        public LifeListener(AndroidApplicationViewLifeCycleBinder controller, State state)
        {
            _state = state;
            _controller = controller;
        }

        /// <summary>
        /// Waits 2000 ms, then sets hidden to the opposite of visible. If the token from
        /// RecreateToken is cancelled before the delay ends, the continuation does not run. A pause
        /// followed by a resume schedules two separate continuations, and each applies its own
        /// value when its own delay ends.
        /// </summary>
        private void SetFrameState(bool visible)
        {
            Task.Delay(2000).ContinueWith(task =>
                {
                    _state.PropertyChangedBlocked = true;
                    _controller.Frame.SetHidden(!visible);
                    _state.PropertyChangedBlocked = false;
                }, _controller.RecreateToken());
        }

        public void OnActivityCreated(Activity activity, Bundle? savedInstanceState)
        {
            _state.StateOfLifecycle = StateOfLifecycle.Create;
            // Each created activity is added to the shared alive list, and destruction removes it
            // again.
            BindableApplication.AliveActivities.Add(activity);
        }

        public void OnActivityDestroyed(Activity activity)
        {
            _state.StateOfLifecycle = StateOfLifecycle.Destroy;
            BindableApplication.AliveActivities.Remove(activity);
        }

        public void OnActivityPaused(Activity activity)
        {
            _state.StateOfLifecycle = StateOfLifecycle.Pause;
            SetFrameState(false);
        }

        /// <summary>
        /// Records the resumed activity as current and moves it to the front of the alive list
        /// before scheduling the frame to be shown.
        /// </summary>
        public void OnActivityResumed(Activity activity)
        {
            _state.StateOfLifecycle = StateOfLifecycle.Resume;
            BindableApplication.CurrentActivity = activity;
            BindableApplication.BringActivityToFrontInList(activity);
            SetFrameState(true);
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle? outState)
        {
        }

        /// <summary>
        /// Start and stop only record the state. The Stop value is what lets a later memory trim
        /// hide the frame.
        /// </summary>
        public void OnActivityStarted(Activity activity)
        {
            _state.StateOfLifecycle = StateOfLifecycle.Start;
        }

        public void OnActivityStopped(Activity activity)
        {
            _state.StateOfLifecycle = StateOfLifecycle.Stop;
        }
    }
}
