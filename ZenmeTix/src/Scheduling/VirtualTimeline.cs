namespace ZenmeTix.Scheduling {
    using ZenmeTix.Extensions;

    using System;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;

    /// <summary>
    /// The base time unit for <see cref="TimeSpan"/> is 100 nanosecond units (referred to as "ticks").
    /// https://msdn.microsoft.com/en-us/library/system.timespan.tick(v=vs.110).aspx
    /// A base time unit of "1" = 100 nanosecond.  We don't want to run 30,000 iterations of 1,000 empty handles to test our timings.
    /// Therefore we use a base unit of 1 millisecond = 10,000 * "1".
    ///
    /// Additionally we use Stopwatches where possible and depend on the reduction of ticks -> milliseconds -> to double to reduce the possibility of timing errors.
    /// </summary>
    public class VirtualTimeline : VirtualTimeScheduler<double, double> {
        #region Public Scheduler v0.5

        public IObservable<double> Completed {
            get { return _Completed.Value.AsObservable(); }
        }

        public IObservable<double> Ended {
            get { return _Ended.Value.AsObservable(); }
        }

        public double MaxTime { get; set; } = double.MaxValue;

        #endregion Public Scheduler v0.5

        public VirtualTimeline() {
        }

        #region IVirtualScheduler

        private readonly SchedulerQueue<double> queue = new SchedulerQueue<double>();
        protected Lazy<ISubject<double>> _Completed = new Lazy<ISubject<double>>(() => new Subject<double>());
        protected Lazy<ISubject<double>> _Ended = new Lazy<ISubject<double>>(() => new Subject<double>());
        private double finalTime;

        protected override double Add(double absolute, double relative) {
            return absolute + relative;
        }

        protected override DateTimeOffset ToDateTimeOffset(double absolute) {
            // Absolute time is in ticks; the fraction is truncated, so 1.9 becomes tick 1.
            return new DateTimeOffset((long)absolute, TimeSpan.Zero);
        }

        protected override double ToRelative(TimeSpan timeSpan) {
            return timeSpan.Ticks;
        }

        /// <summary>
        /// Only peeks at the head; the item leaves the queue through the wrapper in
        /// ScheduleAbsolute when it runs. Cancelled items and items due after MaxTime are dropped
        /// for good, so raising MaxTime later will not bring them back.
        /// </summary>
        protected override IScheduledItem<double> GetNext() {
            while (queue.Count > 0) {
                ScheduledItem<double> next = queue.Peek();
                if (next.IsCanceled || next.DueTime > MaxTime) {
                    queue.Dequeue();
                } else {
                    finalTime = next.DueTime;
                    return next;
                }
            }
            // Raised each time the queue runs dry. Example: items at 10 and 50 with MaxTime 30
            // give Completed 10 and Ended 30.
            _Completed.LazyOnNext(finalTime);
            _Ended.LazyOnNext(MaxTime);

            return null;
        }

        /// <summary>
        /// Schedules an action to be executed at dueTime.
        /// </summary>
        /// <typeparam name="TState">The type of state passed to the scheduled action.</typeparam>
        /// <param name="state">State passed to the action to be executed.</param>
        /// <param name="dueTime">Absolute time at which to execute the action.</param>
        /// <param name="action">Action to be executed.</param>
        /// <returns>The disposable object used to cancel the scheduled action (best effort).</returns>
        public override IDisposable ScheduleAbsolute<TState>(TState state, double dueTime, Func<IScheduler, TState, IDisposable> action) {
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }

            // Declared first so the wrapper can capture it; it is assigned before the item can
            // ever run.
            ScheduledItem<double, TState> si = null;

            // Removes itself before running the action, otherwise GetNext would hand out the same
            // item again.
            Func<IScheduler, TState, IDisposable> a = (scheduler, state1) => {
                queue.Remove(si);
                return action(scheduler, state1);
            };
            si = new ScheduledItem<double, TState>(this, state, a, dueTime, Comparer);
            queue.Enqueue(si);

            // Cancelling leaves the item queued until GetNext reaches it at the head.
            return Disposable.Create(si.Cancel);
        }

        /// <summary>
        /// Backwards compatible to ScheduledAction[state,time,action]
        /// </summary>
        public IDisposable ScheduleAction<TState>(TState state, double absoluteDueTime, Action<VirtualTimeline, TState> action) {
            Func<IScheduler, TState, IDisposable> a = (scheduler, state1) => {
                action(scheduler as VirtualTimeline, state1);
                return Disposable.Empty;
            };
            return ScheduleAbsolute(state, absoluteDueTime, a);
        }

        #endregion IVirtualScheduler
    }
}
