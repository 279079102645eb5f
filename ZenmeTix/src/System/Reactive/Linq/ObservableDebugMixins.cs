/*
 * These operators mirror the sequence mixins for observables: they leave the stream's values
 * untouched and send a message built from each value to DebugHelper at levels 0 to 4.
 */
namespace System.Reactive.Linq
{
    using System.Diagnostics;
    internal static class ObservableDebugMixins
    {
        /// <summary>
        /// Do runs the callback only on OnNext, so completion and errors produce no message, and
        /// with several subscriptions each value is reported once per subscriber.
        /// </summary>
        public static IObservable<T> Echo<T>( this IObservable<T> observable, Func<T, string> message, string category = null ) => observable.Do( x => DebugHelper.Echo( message( x ), category ) );
        public static IObservable<T> Echo1<T>( this IObservable<T> observable, Func<T, string> message, string category = null ) => observable.Do( x => DebugHelper.Echo1( message( x ), category ) );
        public static IObservable<T> Echo2<T>( this IObservable<T> observable, Func<T, string> message, string category = null ) => observable.Do( x => DebugHelper.Echo2( message( x ), category ) );
        public static IObservable<T> Echo3<T>( this IObservable<T> observable, Func<T, string> message, string category = null ) => observable.Do( x => DebugHelper.Echo3( message( x ), category ) );
        public static IObservable<T> Echo4<T>( this IObservable<T> observable, Func<T, string> message, string category = null ) => observable.Do( x => DebugHelper.Echo4( message( x ), category ) );
    }
}
