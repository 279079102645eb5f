/*
 * Treats DataPaths as equal when their last segments match case-sensitively, ignoring protocol,
 * path and query; e.g. "a.b.Rate" equals "db:x.Rate?u=1".
 */
using System.Collections.Generic;

namespace ZenmeTix.MonteCarlo
{
    public class DataPathPropertyNameEqualityComparer : EqualityComparer<DataPath>
    {
        public DataPathPropertyNameEqualityComparer()
        {
        }

        public override bool Equals(DataPath x, DataPath y)
        {
            return x.PropertyName.Equals(y.PropertyName);
        }

        public override int GetHashCode(DataPath obj)
        {
            return obj.PropertyName.GetHashCode();
        }
    }
}
