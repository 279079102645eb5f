namespace MoreLinq
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class MoreEnumerable
    {
        /// <summary>
        /// Returns every N-th element of a sequence
        /// </summary>
        /// <typeparam name="TSource">The type of element in the source sequence</typeparam>
        /// <param name="step">The step to use</param>
        /// <returns>Each element in the sequence
        /// spaced at the specified <paramref name="step"/>
        /// from the following element.</returns>
        /// <remarks>
        /// This method uses deferred execution semantics.
        /// </remarks>

        public static IEnumerable<TSource> TakeEvery<TSource>(this IEnumerable<TSource> source, int step)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (step <= 0) throw new ArgumentOutOfRangeException("step");
            return source.Where((e, i) => i % step == 0);
        }
    }
}
