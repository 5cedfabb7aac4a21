// Stand-in for the SolmeTix core (not published): frames and view models - Frame, page and item
// view models, the application view model, list frames and the frame interfaces the library uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SolmeTix
{
    public interface ISelectorFrame
    {
        IEnumerable<ISelectorOption> Items { get; }

        string DisplayText { get; }
    }

    public interface ISelectorOption
    {
        string DisplayText { get; }
    }
}

namespace SolmeTix.Extended.Core
{
    public interface IFrame
    {
        IFrame WeakParent { get; set; }
    }

    // Resolves the names written in layouts (BindFrame) to sub-frames.
    public interface IBindingContext
    {
        object GetSubFrameByName(string name);
    }

    public class Frame : IFrame, INotifyPropertyChanged
    {
        private WeakReference<IFrame> _parent;

        public event PropertyChangedEventHandler PropertyChanged;

        // Held weakly: a child never keeps its parent alive.
        public IFrame WeakParent
        {
            get => _parent != null && _parent.TryGetTarget(out var parent) ? parent : null;
            set => _parent = value == null ? null : new WeakReference<IFrame>(value);
        }

        protected void FirePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        // The extension attached for T by an ExtendController while a view is bound, else the frame
        // itself when it is a T, else null.
        public T As<T>() where T : class => FrameExtensions.Get<T>(this) ?? this as T;

        // The public instance property of that name (the most derived one), or null.
        internal static object GetPropertyValue(object owner, string name)
        {
            if (owner == null || string.IsNullOrEmpty(name)) return null;
            var property = owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name == name && p.GetIndexParameters().Length == 0 && p.CanRead)
                .OrderByDescending(p => Depth(p.DeclaringType))
                .FirstOrDefault();
            return property?.GetValue(owner);
        }

        private static int Depth(Type type)
        {
            var depth = 0;
            for (; type != null; type = type.BaseType) depth++;
            return depth;
        }
    }

    public class Title : Frame
    {
        private string _text;

        public string Text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                _text = value;
                FirePropertyChanged(nameof(Text));
                FirePropertyChanged(nameof(DisplayText));
            }
        }

        public virtual string DisplayText => Text;

        public override string ToString() => DisplayText;
    }

    public class ExtendedPageVM : Frame, IBindingContext
    {
        private Title _title = new Title();

        public Title Title
        {
            get => _title;
        }

        // Instance tag for GoBackTo / GoBackToAndShowView.
        public string Tag { get; set; }

        public INavigationManager NavigationManager => As<INavigationManager>();

        public virtual void PassArguments(IPageVMBundle args)
        {
        }

        public virtual void ReturnArguments(IPageVMBundle args)
        {
        }

        public virtual void SaveState(IPageVMBundle state)
        {
        }

        public virtual void RestoreState(IPageVMBundle state)
        {
        }

        // True consumes the back press.
        public virtual bool HandleBackPressed() => false;

        public virtual void OnPause()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual object GetSubFrameByName(string name) => GetPropertyValue(this, name);
    }

    public class ExtendedItemVM : Frame, IBindingContext
    {
        public virtual object GetSubFrameByName(string name) => GetPropertyValue(this, name);
    }

    // A context whose names resolve to the entries of Values.
    public class RawBindingContext : IBindingContext
    {
        public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public object GetSubFrameByName(string name) =>
            name != null && Values.TryGetValue(name, out var value) ? value : null;
    }

    public interface IApplicationVM : INotifyPropertyChanged
    {
        void SetHidden(bool hidden);
    }

    public class ApplicationVM : Frame, IApplicationVM
    {
        public bool IsHidden { get; private set; }

        public int MemoryWarningsCount { get; private set; }

        // True when the application went to the background, false when it came back.
        public virtual void SetHidden(bool hidden)
        {
            if (IsHidden == hidden) return;
            IsHidden = hidden;
            FirePropertyChanged(nameof(IsHidden));
        }

        public virtual void OnMemoryWarning()
        {
            MemoryWarningsCount++;
        }
    }

    public class ListFrame<T> : Frame
    {
        private IList<T> _dataSource;
        private int[] _selectedItemsIndexes = Array.Empty<int>();

        public ListFrame()
        {
            DataSource = new ObservableCollection<T>();
        }

        // Raised when DataSource is replaced or its collection changes.
        public event Action DataSourceChanged;

        public IList<T> DataSource
        {
            get => _dataSource;
            set
            {
                if (ReferenceEquals(_dataSource, value)) return;
                if (_dataSource is INotifyCollectionChanged oldSource) oldSource.CollectionChanged -= OnCollectionChanged;
                _dataSource = value;
                if (_dataSource is INotifyCollectionChanged newSource) newSource.CollectionChanged += OnCollectionChanged;
                FirePropertyChanged(nameof(DataSource));
                DataSourceChanged?.Invoke();
            }
        }

        public int[] SelectedItemsIndexes
        {
            get => _selectedItemsIndexes;
            set
            {
                _selectedItemsIndexes = value ?? Array.Empty<int>();
                FirePropertyChanged(nameof(SelectedItemsIndexes));
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => DataSourceChanged?.Invoke();
    }

    public interface ITextEditorFrame
    {
    }

    public enum EditorRequestType
    {
    }

    public interface IKeyboardFrame : IFrame, INotifyPropertyChanged
    {
        IFrame FocusedFrame { get; set; }

        bool Editing { get; set; }

        event Action<ITextEditorFrame, EditorRequestType> ActionRequested;
    }

    public enum ItemPositionEnum
    {
        First,
        Last,
    }
}
