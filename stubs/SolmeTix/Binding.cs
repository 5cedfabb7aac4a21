// Stand-in for the SolmeTix core (not published): binding - FrameBinder joins a view and a frame
// through every registered controller that fits them; controllers, extensions and As<T>.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using SolmeTix.Extended.Core;

namespace SolmeTix
{
    public interface IBindableCell
    {
        void BindItem(object viewModel, ItemPositionEnum itemPosition);
    }

    public static class FrameBinder
    {
        private sealed class Registration
        {
            public Func<object> Factory;
            public Type ViewType, FrameType;
            public bool RunsBeforeAll;
        }

        private sealed class Binding
        {
            public object Frame;
            public readonly List<BindingControllerBase> Controllers = new List<BindingControllerBase>();
        }

        private static readonly object Sync = new object();
        private static List<Registration> _registrations = new List<Registration>();
        private static Dictionary<object, Binding> _byView = new Dictionary<object, Binding>(ReferenceEqualityComparer.Instance);
        private static Dictionary<object, List<object>> _byFrame = new Dictionary<object, List<object>>(ReferenceEqualityComparer.Instance);

        // Controllers marked [RunsBeforeAll] come first; otherwise registration order is kept.
        internal static void Reset(IEnumerable<(Type Type, Func<object> Factory)> controllers)
        {
            var registrations = controllers.Select(c =>
            {
                var args = BindingControllerBase.GetViewAndFrameTypes(c.Type);
                return new Registration
                {
                    Factory = c.Factory, ViewType = args[0], FrameType = args[1],
                    RunsBeforeAll = c.Type.IsDefined(typeof(RunsBeforeAllAttribute), true),
                };
            }).OrderBy(r => r.RunsBeforeAll ? 0 : 1).ToList();

            lock (Sync)
            {
                _registrations = registrations;
                _byView = new Dictionary<object, Binding>(ReferenceEqualityComparer.Instance);
                _byFrame = new Dictionary<object, List<object>>(ReferenceEqualityComparer.Instance);
            }
        }

        // A null frame binds nothing; a view that is already bound is unbound first.
        public static void Bind(object view, object frame)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (frame == null) return;
            if (IsViewBinded(view)) Unbind(view);

            var binding = new Binding { Frame = frame };
            List<Registration> registrations;
            lock (Sync)
            {
                registrations = _registrations;
                _byView[view] = binding;
                if (!_byFrame.TryGetValue(frame, out var views)) _byFrame[frame] = views = new List<object>();
                views.Add(view);
            }

            foreach (var registration in registrations)
            {
                if (!registration.ViewType.IsInstanceOfType(view) || !registration.FrameType.IsInstanceOfType(frame)) continue;
                var controller = (BindingControllerBase)registration.Factory();
                controller.Attach(view, frame);
                binding.Controllers.Add(controller);
                controller.RunBind();
            }
        }

        // An IUnbindable view unbinds itself; controllers are unbound in reverse order; an unbound view is a no-op.
        public static void Unbind(object view)
        {
            if (view == null) return;
            (view as IUnbindable)?.Unbind();
            Binding binding;
            lock (Sync)
            {
                if (!_byView.Remove(view, out binding)) return;
                if (_byFrame.TryGetValue(binding.Frame, out var views))
                {
                    views.RemoveAll(v => ReferenceEquals(v, view));
                    if (views.Count == 0) _byFrame.Remove(binding.Frame);
                }
            }

            for (var i = binding.Controllers.Count - 1; i >= 0; i--)
            {
                binding.Controllers[i].RunUnbind();
            }
        }

        public static bool IsViewBinded(object view)
        {
            if (view == null) return false;
            lock (Sync) return _byView.ContainsKey(view);
        }

        public static object GetBindedFrame(object view)
        {
            if (view == null) return null;
            lock (Sync) return _byView.TryGetValue(view, out var binding) ? binding.Frame : null;
        }

        public static object[] GetBindedViews(object frame)
        {
            if (frame == null) return Array.Empty<object>();
            lock (Sync) return _byFrame.TryGetValue(frame, out var views) ? views.ToArray() : Array.Empty<object>();
        }
    }
}

namespace SolmeTix.Extended.Core
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RunsBeforeAllAttribute : Attribute
    {
    }

    public interface IExtention
    {
        void CleanUp();
    }

    public interface IUnbindable
    {
        void Unbind();
    }

    // The untyped part of every controller, driven by FrameBinder.
    public abstract class BindingControllerBase
    {
        private readonly List<Action> _unsubscribers = new List<Action>();
        private CancellationTokenSource _recreate;
        private bool _bound;
        internal object RawView, RawFrame;

        protected abstract void Bind();

        // Base cleanup: drops the subscriptions and cancels the RecreateToken source.
        protected virtual void Unbind()
        {
            Action[] unsubscribers;
            lock (_unsubscribers)
            {
                unsubscribers = _unsubscribers.ToArray();
                _unsubscribers.Clear();
            }

            foreach (var unsubscribe in unsubscribers) unsubscribe();
            Interlocked.Exchange(ref _recreate, null)?.Cancel();
        }

        protected virtual bool CanBind => true;

        protected virtual bool NeedUnbind => true;

        internal void Attach(object view, object frame)
        {
            RawView = view;
            RawFrame = frame;
        }

        internal void RunBind()
        {
            if (!CanBind) return;
            _bound = true;
            Bind();
        }

        internal void RunUnbind()
        {
            if (!_bound) return;
            _bound = false;
            if (NeedUnbind) Unbind();
        }

        protected void SubscribeOnPropertyChanged(INotifyPropertyChanged source, string propertyName, Action handler)
        {
            if (source == null || handler == null) return;
            PropertyChangedEventHandler h = (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName) handler();
            };
            source.PropertyChanged += h;
            AddUnsubscriber(() => source.PropertyChanged -= h);
        }

        protected void SubscribeOnPropertyChanged(INotifyPropertyChanged source, Action<string> handler)
        {
            if (source == null || handler == null) return;
            PropertyChangedEventHandler h = (s, e) => handler(e.PropertyName);
            source.PropertyChanged += h;
            AddUnsubscriber(() => source.PropertyChanged -= h);
        }

        // Fires when the DataSource is replaced or its collection changes.
        protected void SubscribeOnDataSourceChanged<T>(ListFrame<T> source, Action handler)
        {
            if (source == null || handler == null) return;
            source.DataSourceChanged += handler;
            AddUnsubscriber(() => source.DataSourceChanged -= handler);
        }

        // Cancels the token handed out by the previous call and returns a fresh one.
        protected CancellationToken RecreateToken()
        {
            var source = new CancellationTokenSource();
            Interlocked.Exchange(ref _recreate, source)?.Cancel();
            return source.Token;
        }

        private void AddUnsubscriber(Action unsubscribe)
        {
            lock (_unsubscribers) _unsubscribers.Add(unsubscribe);
        }

        internal static Type[] GetViewAndFrameTypes(Type controllerType)
        {
            for (var type = controllerType; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(BindingController<,>))
                    return type.GetGenericArguments();
            }

            throw new ArgumentException($"{controllerType} does not derive from BindingController<TView, TFrame>.");
        }
    }

    // Created by FrameBinder for every (view, frame) pair whose types fit TView and TFrame.
    public abstract class BindingController<TView, TFrame> : BindingControllerBase
    {
        protected TView View => (TView)RawView;

        protected TFrame Frame => (TFrame)RawFrame;
    }

    // Attaches an extension B to the bound frame: frame.As<T>() returns it while the view is bound.
    // A lazy controller creates the extension on the first As<T>() instead of at bind time.
    public abstract class ExtendController<TView, T, B> : BindingController<TView, object>
        where T : class
        where B : T, IExtention, new()
    {
        private readonly bool _isLazy;
        private bool _created;

        protected ExtendController(bool isLazy)
        {
            _isLazy = isLazy;
        }

        protected B Extention { get; private set; }

        protected abstract void OnExtended();

        protected override void Bind()
        {
            if (!_isLazy) Create();
            FrameExtensions.Set(Frame, typeof(T), this, Create);
        }

        protected override void Unbind()
        {
            FrameExtensions.Remove(Frame, typeof(T), this);
            if (_created) Extention.CleanUp();
            Extention = default;
            _created = false;
            base.Unbind();
        }

        private object Create()
        {
            if (!_created)
            {
                _created = true;
                Extention = new B();
                OnExtended();
            }

            return Extention;
        }
    }

    // Extensions attached to frames, kept beside the frame without holding it alive.
    internal static class FrameExtensions
    {
        private sealed class Entry
        {
            public Type Key;
            public object Owner;
            public Func<object> Get;
        }

        private static readonly ConditionalWeakTable<object, List<Entry>> Table = new ConditionalWeakTable<object, List<Entry>>();

        public static void Set(object frame, Type key, object owner, Func<object> get)
        {
            if (frame == null) return;
            var entries = Table.GetOrCreateValue(frame);
            lock (entries)
            {
                entries.RemoveAll(e => e.Key == key);
                entries.Add(new Entry { Key = key, Owner = owner, Get = get });
            }
        }

        public static void Remove(object frame, Type key, object owner)
        {
            if (frame == null || !Table.TryGetValue(frame, out var entries)) return;
            lock (entries) entries.RemoveAll(e => e.Key == key && ReferenceEquals(e.Owner, owner));
        }

        public static T Get<T>(object frame) where T : class
        {
            if (!Table.TryGetValue(frame, out var entries)) return null;
            Entry entry;
            lock (entries)
            {
                entry = entries.LastOrDefault(e => e.Key == typeof(T)) ?? entries.LastOrDefault(e => typeof(T).IsAssignableFrom(e.Key));
            }

            return entry?.Get() as T;
        }
    }
}

namespace SolmeTix.Presentation.Bindings.List
{
    // An adapter a list frame can supply for a view pager (frame.As<IViewPagerFrameAdapter>()).
    public interface IViewPagerFrameAdapter
    {
        void RebuildFragments();

        void Unbind();
    }
}
