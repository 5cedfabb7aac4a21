// Stand-in for the SolmeTix core (not published): navigation contracts the library's activity,
// fragment and dialog navigation managers implement.
using System;

namespace SolmeTix.Extended.Core
{
    [Flags]
    public enum NavParams
    {
        None = 0,
        // Activities: keep the new screen in history (otherwise NoHistory).
        AddToStack = 1,
        // Activities: reuse the current screen when its view model is exactly the requested type.
        ExistingInstance = 2,
        // Activities: start in a new, cleared task.
        ClearStackAndCreate = 4,
        // Fragments: do nothing when the container already shows the requested type.
        NotOpenTwice = 8,
        // Fragments: add the transaction to the back stack.
        OnCloseCurrent = 16,
        // Fragments: pop the current back stack entry first.
        Off_OnCloseCurrent = 32,
        // Show the new page and preserve the current one on the stack, whatever the manager.
        SetAndPreserve = AddToStack | OnCloseCurrent,
    }

    // Passed on to INavStylizationService; apps derive their own styles.
    public class TransitionStyle
    {
    }

    public class ShowInfo
    {
        public ShowInfo(Type viewModelType, Action<IPageVMBundle> inflateBundleAction = null)
        {
            ViewModelType = viewModelType ?? throw new ArgumentNullException(nameof(viewModelType));
            InflateBundleAction = inflateBundleAction;
        }

        public Type ViewModelType { get; }

        public Action<IPageVMBundle> InflateBundleAction { get; }

        public static ShowInfo Of<T>(Action<IPageVMBundle> inflateBundleAction = null) where T : ExtendedPageVM =>
            new ShowInfo(typeof(T), inflateBundleAction);
    }

    public interface INavigationManager
    {
        INavigationManager ExternalManager { get; }
        ExtendedPageVM CurrentPageVM { get; }
        object CurrentView { get; }
        int ViewsCount { get; }
        bool HasAnyView { get; }

        void ShowView<T>(NavParams navParams = NavParams.SetAndPreserve, TransitionStyle style = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true)
            where T : ExtendedPageVM, new();

        void ShowViews(ShowInfo[] viewInfos, NavParams navParams = NavParams.SetAndPreserve, TransitionStyle style = null, bool animated = true);

        void GoBack(Action<IPageVMBundle> inflateBundle = null, bool animated = true);

        void GoBackTo<T>(string vmTag = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true) where T : ExtendedPageVM;

        object FindView<T>(string tag = null) where T : ExtendedPageVM, new();

        void GoBackToRoot(Action<IPageVMBundle> inflateBundle = null, bool animated = true);

        void GoBackToRootAndShowView<T>(bool addToBackStack, TransitionStyle transitionStyle = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true)
            where T : ExtendedPageVM, new();

        void GoBackAndShowView<T>(bool addToBackStack, TransitionStyle style = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true)
            where T : ExtendedPageVM, new();

        void GoBackToAndShowView<BACK_TYPE, NEW_PAGE_TYPE>(bool addToBackStack, TransitionStyle style = null, string vmTag = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true)
            where BACK_TYPE : ExtendedPageVM
            where NEW_PAGE_TYPE : ExtendedPageVM, new();

        void Close(Action<IPageVMBundle> inflateBundle = null);
    }

    public interface IGlobalNavigationManager : INavigationManager
    {
        // The manager of the top page: the top fragment's, else this one.
        INavigationManager CurrentManager { get; }

        void ShowDialogView<T>(TransitionStyle transitionStyle = null, Action<IPageVMBundle> inflateBundle = null, bool animated = true)
            where T : ExtendedPageVM, new();
    }
}
