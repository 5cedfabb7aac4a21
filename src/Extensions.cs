/*
 * Base classes for extensions that keep references to the Android view they are attached to.
 * OnExtended sets these references and CleanUp clears them.
 */
using Android.Content;
using Android.Widget;
using AndroidX.Fragment.App;

namespace SolmeTix.Extended.Android
{
    public abstract class ActivityExtention : IActivityExtention
    {
        protected BindableActivity? Activity { get; private set; }

        public virtual void OnExtended(BindableActivity view, ExtendedPageVM viewModel)
        {
            Activity = view;
        }

        public virtual void CleanUp()
        {
            Activity = null;
        }
    }


    public abstract class AndroidExtension : IAndroidExtension
    {
        protected BindableActivity? Activity { get; private set; }
        protected BindableFragment? Fragment { get; private set; }
        protected BindableDialogFragment? DialogFragment { get; private set; }
        protected Context Context { get; private set; }

        /// <summary>
        /// For a fragment, Activity is the host only if it is a BindableActivity, otherwise null.
        /// Context is the host activity whatever its type.
        /// </summary>
        public virtual void OnExtended(BindableFragment view, ExtendedPageVM viewModel)
        {
            Fragment = view;
            Activity = view.Activity as BindableActivity;
            Context = view.Activity;
        }

        public virtual void OnExtended(BindableActivity view, ExtendedPageVM viewModel)
        {
            Activity = view;
            Context = view;
        }

        /// <summary>
        /// Unlike the other two overloads this one is not virtual, so subclasses cannot override
        /// it.
        /// </summary>
        public void OnExtended(BindableDialogFragment view, ExtendedPageVM viewModel)
        {
            DialogFragment = view;
            Activity = view.Activity as BindableActivity;
            Context = view.Activity;
        }

        /// <summary>
        /// Clears all four references, so after cleanup the extension holds none of the views it
        /// was attached to.
        /// </summary>
        public virtual void CleanUp()
        {
            Activity = null;
            Fragment = null;
            DialogFragment = null;
            Context = null;
        }
    }
}
