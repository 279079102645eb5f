/*
 * A collection of ZonePgAndMeans items with lookup and removal by source id, given as a Guid or a
 * string, and insertion at an index.
 */
using System;
using System.Collections.Generic;

namespace ZenmeTix.Volumetrics.Models.Results
{
    public interface IZonePgAndMeansCollection<T> : ICollection<T> where T : ZonePgAndMeans
    {
        T this[Guid sourceUid] { get; }

        T this[string sourceUid] { get; }

        void Remove(Guid sourceUid);

        void Insert(int index, T item);
    }
}
