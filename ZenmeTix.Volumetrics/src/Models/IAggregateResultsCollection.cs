/*
 * A collection of aggregate results that can be looked up or removed by source id, given as a Guid
 * or a string, and inserted at an index.
 */
using System;
using System.Collections.Generic;

namespace ZenmeTix.Volumetrics.Models
{
    public interface IAggregateResultsCollection<T> : ICollection<T> where T : IAggregateResult
    {
        T this[Guid sourceUid] { get; }

        T this[string sourceUid] { get; }

        void Remove(Guid sourceUid);

        void Insert(int index, T item);
    }
}
