using System.Collections.Generic;
using System.Linq;

namespace ZenmeTix
{
    /// <summary>
    /// Sequence helpers; in the ZenmeTix namespace so that every ZenmeTix namespace sees them.
    /// </summary>
    public static class ICollectionExtensions
    {
        /// <summary>
        /// True for a null or empty sequence.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        /// <summary>
        /// Runs the action on each element.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, System.Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        public static void InsertRange<T>(this IList<T> list, int index, IEnumerable<T> items)
        {
            foreach (var item in items)
                list.Insert(index++, item);
        }

        /// <summary>
        /// The sequence, or the fallback element alone when the sequence is empty.
        /// </summary>
        public static IEnumerable<T> FallbackIfEmpty<T>(this IEnumerable<T> source, T fallback)
        {
            bool any = false;
            foreach (var item in source)
            {
                any = true;
                yield return item;
            }

            if (!any)
                yield return fallback;
        }

        /// <summary>
        /// The sequence, or the fallback sequence when the sequence is empty.
        /// </summary>
        public static IEnumerable<T> FallbackIfEmpty<T>(this IEnumerable<T> source, IEnumerable<T> fallback)
        {
            bool any = false;
            foreach (var item in source)
            {
                any = true;
                yield return item;
            }

            if (!any)
                foreach (var item in fallback)
                    yield return item;
        }
    }
}
