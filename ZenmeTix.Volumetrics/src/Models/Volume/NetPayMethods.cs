/*
 * Lists the four net pay methods: Direct and three GCF variants.
 */
namespace ZenmeTix.Volumetrics.Models.Volume
{
    public enum NetPayMethods
    {
        Direct,
        GCF,
        LegacyGCF,
        AvDBasedGCF,
    }
}
