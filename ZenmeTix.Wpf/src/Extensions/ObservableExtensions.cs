using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ZenmeTix.Extensions
{
    public static class ObservableExtensions
    {
        /// <summary>
        /// Each value becomes Unit, for streams used only as signals.
        /// </summary>
        public static IObservable<Unit> ToUnit<T>(this IObservable<T> source) => source.Select(_ => Unit.Default);

        public static IObservable<bool> WhereTrue(this IObservable<bool> source) => source.Where(x => x);

        public static IObservable<bool> WhereFalse(this IObservable<bool> source) => source.Where(x => !x);

        /// <summary>
        /// Like WithLatestFrom, but <paramref name="other"/> is subscribed before the source, so a value
        /// it gives at once on subscription is already there for the source's first value. Source
        /// values that come before any value of <paramref name="other"/> are dropped.
        /// </summary>
        public static IObservable<TResult> WithLatestFromFixed<TSource, TOther, TResult>(
            this IObservable<TSource> source,
            IObservable<TOther> other,
            Func<TSource, TOther, TResult> resultSelector)
        {
            return Observable.Create<TResult>(observer =>
            {
                var gate = new object();
                var hasLatest = false;
                var latest = default(TOther);

                var otherSubscription = other.Subscribe(
                    x => { lock (gate) { latest = x; hasLatest = true; } },
                    observer.OnError);

                var sourceSubscription = source.Subscribe(
                    x =>
                    {
                        TOther value;
                        lock (gate)
                        {
                            if (!hasLatest)
                                return;
                            value = latest;
                        }
                        observer.OnNext(resultSelector(x, value));
                    },
                    observer.OnError,
                    observer.OnCompleted);

                return new CompositeDisposable(otherSubscription, sourceSubscription);
            });
        }
    }
}
