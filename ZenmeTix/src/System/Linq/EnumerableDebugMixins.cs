/*
 * Extension methods that pass each element of a sequence through unchanged, and send a message
 * built from that element to DebugHelper at levels 1 to 4.
 */
namespace System.Linq
{
    using System.Collections.Generic;
    using System.Diagnostics;

    internal static class EnumerableDebugMixins
    {
        /// <summary>
        /// Select defers the work, so message runs only while the result is enumerated, once per
        /// element each time; a sequence enumerated twice reports twice.
        /// </summary>
        public static IEnumerable<T> Echo1<T>( this IEnumerable<T> enumerable,
            Func<T, string> message, string category = null ) =>
            enumerable.Select( x => { DebugHelper.Echo1( message( x ), category ); return x; } );

        public static IEnumerable<T> Echo2<T>( this IEnumerable<T> enumerable,
            Func<T, string> message, string category = null ) =>
            enumerable.Select( x => { DebugHelper.Echo2( message( x ), category ); return x; } );

        public static IEnumerable<T> Echo3<T>( this IEnumerable<T> enumerable,
            Func<T, string> message, string category = null ) =>
            enumerable.Select( x => { DebugHelper.Echo3( message( x ), category ); return x; } );

        /// <summary>
        /// message runs before each element is yielded, so an exception thrown by message ends the
        /// enumeration at that element.
        /// </summary>
        public static IEnumerable<T> Echo4<T>( this IEnumerable<T> enumerable,
            Func<T, string> message, string category = null ) =>
            enumerable.Select( x => { DebugHelper.Echo4( message( x ), category ); return x; } );
    }
}
