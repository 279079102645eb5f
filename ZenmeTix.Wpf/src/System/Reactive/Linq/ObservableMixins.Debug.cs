/*
 * Pass-through Rx operators that report a message for each value at debug level 0 to 4 without
 * changing the stream. Do runs the action on every OnNext of each subscription separately, so a
 * cold observable subscribed twice reports every value twice. Errors and completion are not
 * reported.
 */
using System.Diagnostics;

namespace System.Reactive.Linq
{
    internal static class ObservableDebugMixins
    {
        /// <summary>
        /// Uses level 0, unlike the enumerable helpers, which start at level 1.
        /// </summary>
        public static IObservable<T> Echo<T>(this IObservable<T> observable, Func<T, string> message, string category = null)
        {
            // If message throws, Do passes the exception to the subscriber as OnError.
            return observable
                .Do(x =>
                {
                    DebugHelper.Echo(message(x), category);
                    return;
                });
        }

        public static IObservable<T> Echo1<T>(this IObservable<T> observable, Func<T, string> message, string category = null)
        {
            return observable
                .Do(x =>
                {
                    DebugHelper.Echo1(message(x), category);
                    return;
                });
        }

        public static IObservable<T> Echo2<T>(this IObservable<T> observable, Func<T, string> message, string category = null)
        {
            return observable
                .Do(x =>
                {
                    DebugHelper.Echo2(message(x), category);
                    return;
                });
        }

        public static IObservable<T> Echo3<T>(this IObservable<T> observable, Func<T, string> message, string category = null)
        {
            return observable
                .Do(x =>
                {
                    DebugHelper.Echo3(message(x), category);
                    return;
                });
        }

        public static IObservable<T> Echo4<T>(this IObservable<T> observable, Func<T, string> message, string category = null)
        {
            return observable
                .Do(x =>
                {
                    DebugHelper.Echo4(message(x), category);
                    return;
                });
        }
    }
}
