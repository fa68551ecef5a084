/*
 * Keeps a pool of ForteApp instances that all log on with one shared credential, and hands work to
 * whichever instance is free. Initialize creates the requested number of instances, starts each
 * one and logs it on, and collects failures in one Result. InvokeAction polls until it can claim
 * an unlocked instance and then runs the delegate on it. ReinitBlockedInstances restarts instances
 * that look stuck. Cleanup shuts every instance down.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Worm;

namespace Forte.Api
{
    /// <summary>
    /// Klasa AppPool - zarządza wieloma instancjami
    /// aplikacji Forte.
    /// </summary>
    public sealed class AppPool
    {
        //----------------------------------------------------------------------
        //                      Prywatne pola klasy
        //----------------------------------------------------------------------

        private readonly Credential _credential;

        /// <summary>
        /// Holds every instance created, including those whose start or logon failed, so that
        /// Cleanup and ReinitBlockedInstances still reach them.
        /// </summary>
        internal readonly List<ForteApp> Instances = new();

        // Konstruktor

        public AppPool(Credential credential)
        {
            _credential = credential;
        }

        /// <summary>
        /// Metoda inicjuje instancje klasy ForteApp. 
        /// </summary>
        /// <returns>Result</returns>
        public Result Initialize(int instancesCount)
        {
            var result = new Result();

            for (var i = 0; i < instancesCount; i++)
            {
                // Ordinal numbers start at 1, so for instancesCount 3 the instances are numbered
                // 1, 2 and 3. The instance is added before it is initialized, so a failed one
                // still stays in the pool.
                var instance = new ForteApp(i + 1);
                Instances.Add(instance);
                var initResult = InitializeInstance(ref instance);
                if (initResult.Fail)
                {
                    result.AddError(
                        $"Błąd przy tworzeniu instancji Handlu nr:{instance.OrdinalNo} {initResult}");
                }
            }

            return result;
        }

        /// <summary>
        /// LogOn runs only when Initialize succeeded, so the returned Result comes from whichever
        /// step ran last.
        /// </summary>
        private Result InitializeInstance(ref ForteApp app)
        {
            var result = app.Initialize();

            if (result.Succeed)
            {
                result = app.LogOn(_credential);
            }

            return result;
        }


        public void Cleanup()
        {
            foreach (var instance in Instances)
            {
                instance.Cleanup();
            }
        }

        /// <summary>
        /// Candidates are instances with no response recorded for over 1 minute. The return value
        /// counts candidates, not restarts, and errors go into the caller's result.
        /// </summary>
        public int ReinitBlockedInstances(Result result)
        {
            var blockedInstances = Instances.Where(i => i.LastRespondMinutes > 1.0)
                .ToArray();

            foreach (var blockedInstance in blockedInstances)
            {
                // A candidate is restarted if it has been locked for over 5 minutes, or if it can
                // be locked and fails a 500 ms ping. An instance that has been locked for a
                // shorter time fails Lock and is skipped. Ping clears the lock itself.
                if (blockedInstance.IsNotResponding() || (blockedInstance.Lock() && !blockedInstance.Ping(500)))
                {
                    // Copied to a local because a foreach iteration variable cannot be passed by
                    // ref.
                    var instance = blockedInstance;

                    Factory.SetProgress(p =>
                        p.Info = $"Znaleziona zablokowną instancje Handlu nr: {instance.OrdinalNo}");

                    // Kills the old process and clears the lock before the same object is started
                    // and logged on again.
                    instance.Cleanup();

                    var initResult = InitializeInstance(ref instance);
                    if (initResult.Fail)
                    {
                        result.AddError(
                            $"Błąd przy tworzeniu instancji Handlu nr:{instance.OrdinalNo} {initResult}");
                    }
                }
            }

            return blockedInstances.Length;
        }


        // Metoda filtruje dostępne instancje i zwraca
        // pierwszą dostępną
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal ForteApp GetAndLockInstance()
        {
            // Pobieramy pierwszą instancje z poollingow
            var instance = Instances.FirstOrDefault(x => !x.IsLock);

            // Synchronized serializes callers on this pool. Returns null when every instance is
            // locked or when Lock loses a race.
            if (instance != null && !instance.Lock()) return null;

            return instance;
        }

        // Wykonuje akcje na jednej wolnej instancji.
        public Result InvokeAction(ActionDelegate action)
        {
            var result = new Result();

            // With no instances the wait loop below would never end.
            if (Instances.Count <= 0)
            {
                return result.AddError("Brak otwartych instancji Handlu.");
            }

            // Pobierzemy wolna instancje
            var instance = GetAndLockInstance();
            // Polls every 10 ms with no timeout until an instance is free.
            while (instance is null)
            {
                Thread.Sleep(10);
                instance = GetAndLockInstance();
            }

            // ForteApp.InvokeAction clears the instance lock in its finally block.
            result += instance.InvokeAction(action);

            return result;
        }
    }
}
