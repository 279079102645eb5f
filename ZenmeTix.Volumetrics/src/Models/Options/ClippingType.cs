/*
 * Lists the two clipping options, Spiking and Resampling.
 */
namespace ZenmeTix.Volumetrics.Models.Options
{
    public enum ClippingType
    {
        Spiking,
        Resampling,
    }
}
