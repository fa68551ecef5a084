/*
 * Holds process-wide state for the mapping library: the current database provider, one table
 * adapter per mapped type, and a background tick loop. An adapter is looked up in the registry
 * first. Failing that, the code walks the type's base chain for a public static Adapter property,
 * then registers the adapter and announces it through AdapterCreated. The static constructor
 * starts the tick thread and hooks process exit to Terminate, so first use of Factory starts
 * ticking. Terminate asks the Terminating handlers, then clears the thread field and waits until
 * the loop notices and stops.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Worm.Core;
using Worm.Provider;

namespace Worm
{
    public static class Factory
    {
        /// <summary>
        /// Each thread sees its own value, starting as null on every thread.
        /// </summary>
        [ThreadStatic]
        public static Guid? SessionId;
        public static string AppId;
        /// <summary>
        /// Generated once per process, so it differs on every run.
        /// </summary>
        public static readonly Guid WorkstationId = Guid.NewGuid();
        public static string DefaultSchema;

        private static Thread _tickThread;
        /// <summary>
        /// Incremented before each Tick event is raised, so the first event carries 1.
        /// </summary>
        private static int _tickCounter = 0;

        private static DbProvider _provider;

        /// <summary>
        /// Started just before and stopped just after each OnTick call, so Elapsed adds up the time
        /// spent in tick handlers across all ticks.
        /// </summary>
        public static Stopwatch TickStopwatch { get; private set; }

        /// <summary>
        /// Keyed by the type that RegisterAdapter was called with; once a type is registered, its
        /// first adapter is kept.
        /// </summary>
        public static readonly Dictionary<Type, TableAdapter>
            RegisteredTypeAdapters = new Dictionary<Type, TableAdapter>();

        public static bool CreateCacheDisabled { get; set; }

        public static IProgress Progress { get; set; }

        /// <summary>
        /// True while TickWorker's loop runs; Terminate polls it to wait for the loop to finish.
        /// </summary>
        private static bool _isTicking;

        static Factory()
        {
            // Process exit runs Terminate; a Terminating handler can still cancel it there, which
            // leaves the tick loop running.
            AppDomain.CurrentDomain.ProcessExit += (se, args) => Terminate();
            // A change of the system clock asks the current provider, if one is set, to reset its
            // database time.
            SystemEvents.TimeChanged += (se, e) => Provider?.ResetDbNow();
            // Runs once per AppDomain, on first use of Factory.
            CreateThreads();
        }

        public static DbProvider Provider
        {
            get { return _provider; }
            set
            {
                // Assigning the same instance does nothing, so DefaultProviderChanged fires only
                // on a real change.
                if (_provider == value)
                    return;
                var old = _provider;
                _provider = value;
                OnDefaultProviderChanged(old, _provider);
            }
        }

        /// <summary>
        /// Setting Provider alone leaves existing adapters on their old provider; this also points
        /// every registered adapter at the new one.
        /// </summary>
        public static void ChangeProvider(DbProvider provider)
        {
            Provider = provider;
            foreach (TableAdapter adapter in RegisteredAdapters)
                adapter.Provider = Provider;
        }

        public static IEnumerable<TableAdapter> RegisteredAdapters
        {
            get { return RegisteredTypeAdapters.Values; }
        }

        public static IEnumerable<IDbObjectCache> Caches
        {
            // One cache per registered adapter, taken from its CacheInfo.
            get { return RegisteredAdapters.Select(adapter => adapter.CacheInfo); }
        }

        #region Threading

        private static void CreateThreads()
        {
            // IsBackground is true, so this is a background thread: it does not keep the process
            // running, and Terminate clears _tickThread to make the loop exit.
            _tickThread = new Thread(TickWorker)
            {
                Name = "Factory.Tick",
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal
            };
            _tickThread.Start();
        }

        private static void TickWorker()
        {
            TickStopwatch = new Stopwatch();
            _isTicking = true;
            do
            {
                // Waits up to one second in 100 ms steps and returns early once Terminate nulls
                // the field; OnTick still runs once more after that, and then the while check ends
                // the loop.
                SleepUntil(() => _tickThread == null, 1000);
                TickStopwatch.Start();
                OnTick();
                TickStopwatch.Stop();
            } while (_tickThread != null);
            _isTicking = false;
        }

        #endregion

        #region Public helpers

        /// <summary>
        /// Calls the action only when a Progress sink is set, so callers can report progress
        /// without checking for null.
        /// </summary>
        public static void SetProgress(Action<IProgress> progress)
        {
            if (Progress != null) progress(Progress);
        }

        private const int LoopDivMs = 100;

        public static bool SleepUntil(Func<bool> breakPredicate, int milliseconds)
        {
            // Integer division gives the number of naps. 1000 gives 10 naps of 100 ms and 250
            // gives 2 (200 ms). Anything under 100 gives none, so the method returns false at once
            // without testing the predicate.
            int count = milliseconds / LoopDivMs;
            for (int i = 0; i < count; i++)
            {
                Thread.Sleep(LoopDivMs);
                if (breakPredicate())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false and leaves ticking untouched if a handler set Cancel. Otherwise it clears
        /// _tickThread, which TickWorker treats as the stop signal, and blocks until _isTicking
        /// turns false.
        /// </summary>
        public static bool Terminate()
        {
            if (!OnTerminating())
                return false;
            _tickThread = null;
            // Can wait up to about 100 ms for the sleep to notice, plus one more OnTick run.
            while (_isTicking)
                Thread.Sleep(LoopDivMs);
            return true;
        }

        public static void ClearCaches()
        {
            // Empties each registered adapter's cache; the adapters and their registrations stay.
            foreach (TableAdapter adapter in RegisteredAdapters)
                adapter.CacheInfo.Clear();
        }

        #endregion

        /// <summary>
        /// Raises after default database provider changed.
        /// </summary>
        public static event DefaultProviderChangedEventHandler DefaultProviderChanged;

        public static event AdapterCreatedEventHandler AdapterCreated;

        /// <summary>
        /// Raises after Terminate is called.
        /// </summary>
        public static event TerminatingEventHandler Terminating;

        public static event TraceEventHandler Trace;

        public static event TickEventHandler Tick;

        private static void OnDefaultProviderChanged([NotNull] DbProvider oldProvider, DbProvider newProvider)
        {
            // All of these static events are raised with a null sender.
            DefaultProviderChanged?.Invoke(null, new DefaultProviderChangedEventArgs(oldProvider, newProvider));
        }

        public static void OnTick()
        {
            Tick?.Invoke(null,
                new TickEventArgs
                {
                    Counter = ++_tickCounter
                });
        }

        private static void OnAdapterCreated([NotNull] TableAdapter adapter)
        {
            const BindingFlags
                bindigFlags =
                    BindingFlags.Static |
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            // Lets a mapped type react to the creation of its adapter through a parameterless
            // static OnAdapterCreated method, found on the type or its bases. Types without such a
            // method are skipped silently.
            MethodInfo method = adapter.ObjectType.GetMethod("OnAdapterCreated", bindigFlags);
            method?.Invoke(null, null);
            // Raised after the type's own hook, outside the registry lock.
            AdapterCreated?.Invoke(null, new AdapterCreatedEventArgs(adapter));
        }

        private static bool OnTerminating()
        {
            // With no handlers, termination always proceeds. With several handlers all share one
            // args object, so the Cancel value left by the last handler decides.
            if (Terminating != null)
            {
                var args = new TerminatingEventArgs();
                Terminating(null, args);
                return !args.Cancel;
            }
            return true;
        }

        public static void OnTrace(Result result)
        {
            // Written to the System.Diagnostics trace listeners even when no Trace handler is
            // attached.
            System.Diagnostics.Trace.WriteLine(result);
            Trace?.Invoke(null, new TraceEventArgs(result));
        }

        private static void RegisterAdapter([NotNull] Type dbObjectType, [NotNull] TableAdapter adapter)
        {
            // The check and the add happen under one lock, so concurrent registrations of a type
            // keep the first adapter. A later adapter for the same type is dropped, and no event
            // fires for it.
            lock (RegisteredAdapters)
            {
                if (RegisteredTypeAdapters.ContainsKey(dbObjectType))
                    return;
                RegisteredTypeAdapters.Add(dbObjectType, adapter);
            }
            OnAdapterCreated(adapter);
        }

        public static TableAdapter GetRegisteredAdapter([NotNull] Type dbObjectType)
        {
            // Returns null for an unregistered type, since TryGetValue then leaves the default.
            TableAdapter adapter;
            lock (RegisteredAdapters)
                RegisteredTypeAdapters.TryGetValue(dbObjectType, out adapter);
            return adapter;
        }

        public static IEnumerable<TableAdapter> GetTableAdapters([NotNull] DbProvider provider)
        {
            Type providerType = provider.GetType();
            // Matches by exact provider class rather than by instance, so two provider objects of
            // the same class match each other's adapters.
            return GetTableAdapters().Where(a => a.Provider.GetType() == providerType);
        }

        public static IEnumerable<TableAdapter> GetTableAdapters([NotNull] Assembly assembly)
        {
            // The query is lazy, so each enumeration calls GetTableAdapter per type and registers
            // any adapter not yet known. Types without an Adapter property are dropped.
            return TypeHelper.GetAllDbObjectTypes(assembly.GetTypes()).Select(GetTableAdapter)
                .Where(adapter => adapter != null);
        }

        public static IEnumerable<TableAdapter> GetTableAdapters()
        {
            return TypeHelper.GetAllDbObjectTypes(null).Select(GetTableAdapter)
                .Where(adapter => adapter != null);
        }

        public static TableAdapter GetTableAdapter([NotNull] Type dbObjectType)
        {
            TableAdapter adapter = GetRegisteredAdapter(dbObjectType);
            if (adapter != null)
                return adapter;
            // Walks up from the given type through its base classes. The first class that exposes
            // a public static Adapter property, its own or inherited, and is not an open generic
            // supplies the adapter. The adapter is registered under the class where the search
            // stopped.
            while (dbObjectType != null)
            {
                const BindingFlags flags =
                    BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
                PropertyInfo pi = dbObjectType.GetProperty("Adapter", flags);
                if (pi != null && !dbObjectType.ContainsGenericParameters)
                {
                    adapter = (TableAdapter)pi.GetValue(null, null);
                    RegisterAdapter(dbObjectType, adapter);
                    return adapter;
                }
                dbObjectType = dbObjectType.BaseType;
            }
            return null;
        }

        public static TableAdapter<T> GetTableAdapter<T>() where T : DbObject<T>, new()
        {
            // Fast path returns the registered adapter; otherwise a new one is built and
            // registered.
            var adapter = (TableAdapter<T>)GetRegisteredAdapter(typeof(T));
            return adapter ?? CreateAdapter<T>();
        }

        private static TableAdapter<T> CreateAdapter<T>() where T : DbObject<T>, new()
        {
            // Binds to the Provider current at creation; later provider changes reach it only
            // through ChangeProvider.
            var adapter = new TableAdapter<T>(Provider);
            RegisterAdapter(typeof(T), adapter);
            return (TableAdapter<T>)GetRegisteredAdapter(typeof(T));
        }

        public static DateTime DbNow
        {
            // Falls back to local machine time when no provider is set.
            get { return Provider?.DbNow ?? DateTime.Now; }
        }
    }
}
