/*
 * Gives typed access to zone results on top of the generic book results collection.
 */
namespace ZenmeTix.Volumetrics.Models
{
    public interface IHasZoneResultsCollection : IHasBookResultsCollection<IZoneResult>
    {
        IZoneResultsCollection ZoneResults
        {
            get;
        }
    }
}
