/*
 * A BookResultsCollection of zone results with lookups by SourceUid, and a Copy that builds a new
 * ZoneResultsCollection from CopyAll.
 */
using ZenmeTix.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using static ZenmeTix.Utility.ICopiesByValueExt;

namespace ZenmeTix.Volumetrics.Models
{
    public class ZoneResultsCollection :
        BookResultsCollection<IZoneResult>,
        IZoneResultsCollection,
        ICopiesByValue<ZoneResultsCollection>
    {
        public ZoneResultsCollection() : base() 
        {

        }

        public ZoneResultsCollection(IEnumerable<IZoneResult> initialContents) :
            base(initialContents)
        {
        }


        /// <summary>
        /// Returns the first result whose SourceUid matches and that also passes filterOn, or null
        /// when none does.
        /// </summary>
        public IZoneResult this[Guid sourceUid, Func<IZoneResult, bool> filterOn]
        {
            get => this.Where(x => x.SourceUid == sourceUid).Where(filterOn).FirstOrDefault();
        }

        /// <summary>
        /// t takes no part in the lookup. The first SourceUid match is cast to ZoneResult, which
        /// throws InvalidCastException for another IZoneResult type; null is returned when nothing
        /// matches.
        /// </summary>
        public ZoneResult this[Guid sourceUid, Type t]
        {
            get => (ZoneResult)this.Where(x => x.SourceUid == sourceUid).FirstOrDefault();
        }

        public new ZoneResultsCollection Copy()
        {
            return new ZoneResultsCollection(this.CopyAll());
        }

        IZoneResultsCollection ICopiesByValue<IZoneResultsCollection>.Copy()
        {
           return Copy();
        }

    }
}
