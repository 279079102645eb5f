/*
 * Marks a type that exposes a collection of zones.
 */
namespace ZenmeTix.Volumetrics.Models
{
    public interface IHasZones
    {
        IZoneCollection Zones
        {
            get;
        }
    }
}
