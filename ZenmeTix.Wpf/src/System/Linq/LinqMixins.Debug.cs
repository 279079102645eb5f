/*
 * Pass-through LINQ operators that report a message for each element at debug level 1 to 4 and
 * yield the element unchanged. Because they use Select, nothing is reported until the sequence is
 * enumerated. Each further enumeration reports every element again, running the message function
 * once per element each time.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace System.Linq
{
    internal static class EnumerableDebugMixins
    {
        public static IEnumerable<T> Echo1<T>(this IEnumerable<T> enumerable, Func<T, string> message, string category = null)
        {
            // A null message delegate fails on the first element enumerated, not at this call.
            return enumerable
                .Select(x =>
                {
                    DebugHelper.Echo1(message(x), category);
                    return x;
                });
        }

        public static IEnumerable<T> Echo2<T>(this IEnumerable<T> enumerable, Func<T, string> message, string category = null)
        {
            return enumerable
                .Select(x =>
                {
                    DebugHelper.Echo2(message(x), category);
                    return x;
                });
        }

        public static IEnumerable<T> Echo3<T>(this IEnumerable<T> enumerable, Func<T, string> message, string category = null)
        {
            return enumerable
                .Select(x =>
                {
                    DebugHelper.Echo3(message(x), category);
                    return x;
                });
        }

        public static IEnumerable<T> Echo4<T>(this IEnumerable<T> enumerable, Func<T, string> message, string category = null)
        {
            return enumerable
                .Select(x =>
                {
                    DebugHelper.Echo4(message(x), category);
                    return x;
                });
        }
    }
}
