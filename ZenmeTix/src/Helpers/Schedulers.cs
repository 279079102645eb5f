/*
 * Provides process-wide Rx schedulers for main-thread and task-pool work. Under a unit test
 * runner, each can be overridden per thread. The static constructor fills the shared defaults:
 * task pool gets TaskPoolScheduler.Default; main thread gets CurrentThreadScheduler under a test
 * runner, otherwise DefaultScheduler. Each getter prefers the calling thread's test override and
 * falls back to the shared value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reactive.Concurrency;

namespace ZenmeTix.Helpers {
    public static class Schedulers
    {
        /// <summary>
        /// ThreadStatic gives each thread its own override, so a scheduler set by a test on one
        /// thread is not seen by tests on other threads.
        /// </summary>
        [ThreadStatic] private static IScheduler _UnitTestMainThreadScheduler;
        private static IScheduler _MainThreadScheduler;

        [ThreadStatic] private static IScheduler _UnitTestTaskpoolScheduler;
        private static IScheduler _TaskpoolScheduler;

        static Schedulers()
        {
            if (_TaskpoolScheduler == null)
            {
                _TaskpoolScheduler = TaskPoolScheduler.Default;
            }

            if (ModeDetector.InUnitTestRunner())
            {
                //If we're in unit tests, the user should have initialized a TestScheduler, which must be used for
                //the synchronous call to work.
                _MainThreadScheduler = System.Reactive.Concurrency.CurrentThreadScheduler.Instance;
                // Returning here skips the DefaultScheduler assignment below, so test runs keep
                // CurrentThreadScheduler as the shared main-thread fallback.
                return;
            }

            if (_MainThreadScheduler == null)
            {
                _MainThreadScheduler = System.Reactive.Concurrency.DefaultScheduler.Instance;
            }
        }

        public static IScheduler MainThreadScheduler
        {
            get { return _UnitTestMainThreadScheduler ?? _MainThreadScheduler; }
            set
            {
                if (ModeDetector.InUnitTestRunner())
                {
                    _UnitTestMainThreadScheduler = value;
                    // The shared field is filled only while still null, so the first test-assigned
                    // scheduler also becomes the fallback for threads without their own override.
                    _MainThreadScheduler = _MainThreadScheduler ?? value;
                }
                else
                {
                    _MainThreadScheduler = value;
                }
            }
        }

        public static IScheduler TaskpoolScheduler
        {
            get { return _UnitTestTaskpoolScheduler ?? _TaskpoolScheduler; }
            set
            {
                if (ModeDetector.InUnitTestRunner())
                {
                    _UnitTestTaskpoolScheduler = value;
                    _TaskpoolScheduler = _TaskpoolScheduler ?? value;
                }
                else
                {
                    _TaskpoolScheduler = value;
                }
            }
        }

        /// <summary>
        /// Empty method to trigger the static constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        public static void EnsureInitialized()
        {
        }
    }
}
