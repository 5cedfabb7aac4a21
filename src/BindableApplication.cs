/*
 * Sets up the Android application object. On creation it builds the application viewmodel, runs
 * the bootstrapper over the modules a subclass supplies, and binds the application to that
 * viewmodel; on termination it unbinds it. Static members keep a weak reference to the current
 * activity, raising CurrentActivityChanged whenever it is set, and a list of alive activities
 * ordered from least to most recently brought to front. Low-memory and trim callbacks are
 * forwarded to the viewmodel and to the MemoryTrim delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Runtime;

using SolmeTix.Core;
using SolmeTix.Extended.Core;
using SolmeTix.Trimming;
using SolmeTix.UI;

namespace SolmeTix.Extended.Android
{
    public abstract class BindableApplication : Application, IApplicationView
    {
        /// <summary>
        /// Held weakly so the tracked activity can still be collected; the getter then returns
        /// null.
        /// </summary>
        private static readonly WeakReference<Activity> _currentActivity = new WeakReference<Activity>(null);

        /// <summary>
        /// Ordered from least to most recently seen, so the last element is the activity most
        /// recently brought to front.
        /// </summary>
        public static readonly List<Activity> AliveActivities = [];
        
        public Action<TrimMemory> MemoryTrim;

        public BindableApplication()
        {
        }

        protected BindableApplication(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected abstract IEnumerable<Module> CreateModules();

        public ApplicationVM Model { get; private set; }

        public static event Action<Activity> CurrentActivityChanged;

        public static Activity CurrentActivity
        {
            get
            {
                if (_currentActivity.TryGetTarget(out var value))
                {
                    return value;
                }

                return null;
            }
            internal set
            {
                _currentActivity.SetTarget(value);
                CurrentActivityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Returns the last list element, which is the most recently brought-to-front activity, or
        /// null when the list is empty.
        /// </summary>
        public static Activity FirstAliveActivity => AliveActivities.Reverse<Activity>().FirstOrDefault();

        /// <summary>
        /// Contains arguments of the app start.
        /// </summary>
        public IDictionary LaunchOptions { get; } = new Dictionary<object , object>();

        public override void OnCreate()
        {
            // The model is created before modules run and before it is bound, so Model is already
            // set for both steps.
            Model = ProvideApplicationVM();

            Bootstrapper.Run(CreateModules().ToArray());

            FrameBinder.Bind(this, Model);
            
            base.OnCreate();
        }

        /// <summary>
        /// Returns activities after the give one in the alive activities stack.
        /// </summary>
        public static Activity[] GetActivitiesAfterOf(Activity activity)
        {
            // LastIndexOf finds the latest entry. With [A, B, C] and B, the result is [C]; an
            // activity not in the list gives an empty array.
            var index = AliveActivities.LastIndexOf(activity);
            return index == -1 ? [] : AliveActivities.Skip(index + 1).ToArray();
        }

        protected virtual ApplicationVM ProvideApplicationVM() => new();

        public override void OnLowMemory()
        {
            Model.OnMemoryWarning();
            base.OnLowMemory();
        }

        public override void OnTerminate()
        {
            FrameBinder.Unbind(this);

            base.OnTerminate();
        }

        public override void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
            base.OnTrimMemory(level);

            // Subscribers are notified only after the base handling has run.
            MemoryTrim?.Invoke(level);
        }

        public IKeyboardFrame InitializeKeyboard() => new AndroidDefaultKeyboardFrame();

        internal static void BringActivityToFrontInList(Activity activity)
        {
            var aliveActivitiesIndex = AliveActivities.IndexOf(activity);
            if (aliveActivitiesIndex == -1)
            {
                // The new launched activity if any
                AliveActivities.Add(activity);
                return;
            }

            // With [A, B, C], bringing A to front gives [B, C, A], while bringing C leaves the
            // list unchanged.
            if (aliveActivitiesIndex != AliveActivities.Count - 1)
            {
                // Currently the list is in the just seen order,
                // thus the latest element should be the current activity
                AliveActivities.Remove(activity);
                AliveActivities.Add(activity);
            }
        }
    }
}
