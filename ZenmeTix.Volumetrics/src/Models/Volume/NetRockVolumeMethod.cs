/*
 * Lists three net rock volume methods, with Default as the zero value.
 */
namespace ZenmeTix.Volumetrics.Models.Volume
{
    public enum NetRockVolumeMethod
    {
        Default,
        NRVDirect,
        GRVNet2GrossPctFill,
    }
}
