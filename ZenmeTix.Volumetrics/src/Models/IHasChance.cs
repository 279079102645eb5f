/*
 * A named, described and annotated item with a read-only chance value that can be copied by value
 * through ICopiesByValue.
 */
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.Models
{
    public interface IHasChance : ICopiesByValue<IHasChance>
    {
        string Name
        {
            get;
            set;
        }

        string Description
        {
            get;
            set;
        }

        string Notes
        {
            get;
            set;
        }

        double Chance
        {
            get;
        }
    }
}
