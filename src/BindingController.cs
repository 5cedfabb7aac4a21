/*
 * Links a fragment's binding frame to the frame of whatever encloses it, and gives dialog-fragment
 * and fragment extensions a common base that keeps the host view, its activity and its context
 * from OnExtended until CleanUp. FragmentParentController sets Frame.WeakParent during Bind and
 * declares no unbinding step, while each extension base holds its references only until CleanUp
 * clears them.
 */
using AndroidX.Fragment.App;
using SolmeTix.Extended.Core;
using SolmeTix.Presentation.Bindings;
using System;

namespace SolmeTix.Extended.Android
{
    [RunsBeforeAll]
    public class FragmentParentController : BindingController<global::AndroidX.Fragment.App.Fragment, IFrame>
    {
        protected override bool NeedUnbind => false;

        /// <summary>
        /// The frame bound to the nearest parent view wins; only when there is no parent view, or
        /// no IFrame is bound to it, does the parent fragment, or failing that the activity, supply
        /// the parent frame.
        /// </summary>
        protected override void Bind()
        {
            var viewParent = View.View.GetParentView<Java.Lang.Object>();
            if (viewParent != null)
            {
                var frame = FrameBinder.GetBindedFrame(viewParent) as IFrame;
                if(frame != null)
                {
                    Frame.WeakParent = frame;
                    return;
                }
            }
            // lets bind the parent
            System.Object viewOwner = View.ParentFragment;
            if(viewOwner == null)
            {
                viewOwner = View.Activity;
            }
            if(viewOwner == null)
            {
                return;
            }
            // The as cast leaves WeakParent null if nothing is bound to the owner or the bound
            // object is not an IFrame.
            Frame.WeakParent = FrameBinder.GetBindedFrame(viewOwner) as IFrame;
        }
    }
    public abstract class DialogFragmentExtension : IDialogFragmentExtension, IExtention
    {

        protected BindableActivity Activity { get; private set; }

        protected BindableDialogFragment DialogFragment { get; private set; }

        protected global::Android.Content.Context Context { get; private set; }

        public virtual void OnExtended(BindableDialogFragment view, ExtendedPageVM viewModel)
        {
            DialogFragment = view;
            // Activity is null when the host is not a BindableActivity, while Context still holds
            // the host activity.
            this.Activity = view.Activity as BindableActivity;
            this.Context = view.Activity;
        }

        public virtual void CleanUp()
        {
            this.Activity = null;
            this.DialogFragment = null;
            this.Context = null;

        }
    }

    public abstract class FragmentExtension : IFragmentExtension, IExtention
    {
        protected BindableActivity Activity { get; private set; }

        protected BindableFragment Fragment { get; private set; }

        protected global::Android.Content.Context Context { get; private set; }

        public virtual void OnExtended(BindableFragment view, ExtendedPageVM viewModel)
        {
            Fragment = view;
            this.Activity = view.Activity as BindableActivity;
            this.Context = view.Activity;
        }

        public virtual void CleanUp()
        {
            this.Activity = null;
            this.Fragment = null;
            this.Context = null;
        }
    }
}
