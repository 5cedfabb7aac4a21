// Stand-in for the SolmeTix core (not published): composition - modules register service
// factories and binding controllers; Bootstrapper commits them; Service<T> serves singletons.
using System;
using System.Collections.Generic;
using SolmeTix.Extended.Core;

namespace SolmeTix
{
    public interface ICompositionBatch
    {
        void Register<T>(Func<T> factory);

        void RegisterController<TController>(Func<TController> factory) where TController : BindingControllerBase;
    }

    internal sealed class CompositionBatch : ICompositionBatch
    {
        internal readonly Dictionary<Type, Func<object>> Services = new Dictionary<Type, Func<object>>();
        internal readonly List<(Type Type, Func<object> Factory)> Controllers = new List<(Type, Func<object>)>();

        public void Register<T>(Func<T> factory)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            Services[typeof(T)] = () => factory();
        }

        public void RegisterController<TController>(Func<TController> factory) where TController : BindingControllerBase
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            Controllers.Add((typeof(TController), () => factory()));
        }
    }
}

namespace SolmeTix.Core
{
    public static class Bootstrapper
    {
        // Runs every module's RegisterServices and commits the result. Each run starts from an empty
        // container and controller list and forgets earlier bindings (a fresh application start).
        public static void Run(params Module[] modules)
        {
            var batch = new CompositionBatch();
            foreach (var module in modules ?? Array.Empty<Module>())
            {
                module?.RegisterServices(batch);
            }

            Container.Reset(batch.Services);
            FrameBinder.Reset(batch.Controllers);
        }
    }
}

namespace SolmeTix.Extended.Core
{
    public abstract class Module
    {
        public abstract void RegisterServices(ICompositionBatch batch);
    }

    public static class Container
    {
        private sealed class Entry
        {
            public Func<object> Factory;
            public object Instance;
            public bool Created;
        }

        private static readonly object Sync = new object();
        private static Dictionary<Type, Entry> _entries = new Dictionary<Type, Entry>();

        public static bool HasEntry<T>()
        {
            lock (Sync) return _entries.ContainsKey(typeof(T));
        }

        internal static void Reset(Dictionary<Type, Func<object>> factories)
        {
            var entries = new Dictionary<Type, Entry>();
            foreach (var pair in factories) entries[pair.Key] = new Entry { Factory = pair.Value };
            lock (Sync) _entries = entries;
        }

        internal static T Resolve<T>()
        {
            Entry entry;
            lock (Sync)
            {
                if (!_entries.TryGetValue(typeof(T), out entry))
                {
                    throw new InvalidOperationException(
                        $"No service is registered for {typeof(T).FullName}. Register it with ICompositionBatch.Register<{typeof(T).Name}>(...) in a Module passed to Bootstrapper.Run.");
                }
            }

            lock (entry)
            {
                if (!entry.Created)
                {
                    entry.Instance = entry.Factory();
                    entry.Created = true;
                }

                return (T)entry.Instance;
            }
        }
    }

    // The registered factory runs once, on the first GetInstance; later calls get the same instance.
    public static class Service<T>
    {
        public static T GetInstance() => Container.Resolve<T>();
    }
}
