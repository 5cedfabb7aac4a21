/*
 * Tracks whether the keyboard is in use and which bound frame has focus, by following the current
 * `BindableActivity` and listening to its soft-keyboard, focus and configuration events. When the
 * current activity changes, the handlers move from the old activity to the new one. Each handler
 * records the last keyboard state it saw and raises property changes for `Editing` and
 * `FocusedFrame`. Setting `FocusedFrame` maps a frame to its single bound view, focuses it and
 * asks the input method to show the keyboard; a null or unbound frame clears focus instead.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.Android;

public class AndroidDefaultKeyboardFrame : Frame, IKeyboardFrame
{
    /// <summary>
    /// Last `HardKeyboardHidden` value seen in a configuration change; `Editing` reads it.
    /// </summary>
    private HardKeyboardHidden _lastHardKeyboardState;
    /// <summary>
    /// Last soft-keyboard state reported by the activity; `Editing` reads it.
    /// </summary>
    private KeyboardHidden _lastSoftKeyboardState;
    private BindableActivity _listeningActivity;
    public AndroidDefaultKeyboardFrame()
    {
        BindableApplication.CurrentActivityChanged += OnActivityChanged;

        // Picks up an activity that is already current, because `CurrentActivityChanged` only
        // reports later switches.
        _listeningActivity = BindableApplication.CurrentActivity as BindableActivity;
        if (_listeningActivity != null)
        {
            SubscribeEvents(_listeningActivity);
        }
    }

    private void SubscribeEvents(BindableActivity act)
    {
        act.SoftKeyboardStateChanged += OnSoftKeyboardStateChanged;
        act.CurrentFocusChanged += OnCurrentFocusChanged;
        act.ConfigurationChanged += OnConfigurationChanged;
    }

    private void UnsubscribeEvents(BindableActivity act)
    {
        act.SoftKeyboardStateChanged -= OnSoftKeyboardStateChanged;
        act.CurrentFocusChanged -= OnCurrentFocusChanged;
        act.ConfigurationChanged -= OnConfigurationChanged;
    }

    private void OnSoftKeyboardStateChanged(KeyboardHidden state)
    {
        // Repeated reports of the same state raise no property change.
        if (_lastSoftKeyboardState != state)
        {
            _lastSoftKeyboardState = state;
            FirePropertyChanged(nameof(Editing));
        }
    }

    private void OnActivityChanged(Activity activity)
    {
        // Handlers come off the previous activity first, so its events stop changing this frame's
        // state.
        if (_listeningActivity != null)
        {
            UnsubscribeEvents(_listeningActivity);
        }
        
        _listeningActivity = activity as BindableActivity;
        if (_listeningActivity != null)
        {
            SubscribeEvents(_listeningActivity);
        }
    }

    private void OnConfigurationChanged(Configuration config)
    {
        if (_lastHardKeyboardState != config.HardKeyboardHidden)
        {
            _lastHardKeyboardState = config.HardKeyboardHidden;
            FirePropertyChanged(nameof(Editing));
        }
    }

    private void OnCurrentFocusChanged(View view)
    {
        // A focus change can also change whether a text view is being edited, so both properties
        // are raised.
        FirePropertyChanged(nameof(FocusedFrame));
        FirePropertyChanged(nameof(Editing));
    }

    public IFrame FocusedFrame
    {
        get => GetCurrentFocus();
        set => SetCurrentFocus(value);
    }

    private void SetCurrentFocus(IFrame value)
    {
        // A null frame means no frame should hold focus, so whatever view has focus loses it.
        if (value == null)
        {
            BindableApplication.CurrentActivity?.CurrentFocus?.ClearFocus();
            return;
        }
        
        var views = FrameBinder.GetBindedViews(value);
        if (views.IsNullOrEmpty())
        {
            BindableApplication.CurrentActivity?.CurrentFocus?.ClearFocus();
            return;
        }

        if (views.Length > 1)
        {
            // A frame bound to several views has no single view to focus, so this is an error
            // rather than a choice.
            throw new Exception($"Set FocusedFrame for KeyboardFrame allows only one binded view for frame {value}. It now has {views.Length} views.");
        }

        // NO CHECK for view is visible at now.
        
        if (views[0] is View view && view.RequestFocus())
        {
            // The keyboard is only requested once `RequestFocus` has succeeded; `Implicit` marks
            // the request as not made directly by the user.
            var imm = (InputMethodManager)view.Context?.GetSystemService(Context.InputMethodService);

            imm?.ShowSoftInput(view, ShowFlags.Implicit); 
        }
    }

    private IFrame GetCurrentFocus()
    {
        var view = BindableApplication.CurrentActivity?.CurrentFocus;

        if (view == null)
        {
            return null;
        }

        // Null when the focused view has no bound frame or its frame is not an `IFrame`.
        return FrameBinder.GetBindedFrame(view) as IFrame;
    }

    public bool Editing
    {
        get
        {
            if (BindableApplication.CurrentActivity == null)
            {
                return false;
            }

            // True when a hardware keyboard is exposed or the soft keyboard was last reported
            // shown.
            return _lastHardKeyboardState == HardKeyboardHidden.No
                   || _lastSoftKeyboardState == KeyboardHidden.No;
        }
        set
        {
            var activity = BindableApplication.CurrentActivity;

            if (activity == null)
            {
                return;
            }

            if (value)
            {
                var _ = Editing;
            }
            else if (Editing)
            {
                // The keyboard is only hidden when `Editing` currently reads true.
                activity.HideKeyboard();
            }
        }
    }

    public event Action<ITextEditorFrame, EditorRequestType> ActionRequested;
}
