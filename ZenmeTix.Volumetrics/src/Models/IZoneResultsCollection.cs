/*
 * A zone results collection with three lookups by source Guid: a plain one, one narrowed by a Type
 * that returns a concrete ZoneResult, and one filtered by a predicate.
 */
using System;
using System.Collections.Generic;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.Models
{
    public interface IZoneResultsCollection : IBookResultsCollection<IZoneResult>, ICollection<IZoneResult>, ICopiesByValue<IZoneResultsCollection>
    {
        IZoneResult this[Guid sourceUid] { get; }

        ZoneResult this[Guid sourceUid, Type t] { get; }

        IZoneResult this[Guid sourceUid, Func<IZoneResult, bool> filterOn] { get; }
    }
}
