/*
 * Zones kept in a BookCollection, with a copy made from CopyAll and an in-place reorder by Index.
 */
#nullable enable annotations

namespace ZenmeTix.Volumetrics.Models
{
    using System.Collections.Generic;
    using System.Linq;

    using ZenmeTix.Utility;
    

    public class ZoneCollection : BookCollection<IZone>, IZoneCollection
    {
        public ZoneCollection()
        {
        }

        public ZoneCollection(IEnumerable<IZone> books) : base(books)
        {
        }

        public IZoneCollection Copy()
        {
            return new ZoneCollection(this.CopyAll());
        }

        public void Sort()
        {
            // Snapshot taken before Clear empties the collection; OrderBy is stable, so zones with
            // equal Index keep their relative order.
            List<IZone> sorted = this.OrderBy((x) => x.Index).ToList();
            IList<IZone> list = this;
            list.Clear();
            foreach (IZone zone in sorted)
            {
                list.Add(zone);
            }
        }
    }
}
