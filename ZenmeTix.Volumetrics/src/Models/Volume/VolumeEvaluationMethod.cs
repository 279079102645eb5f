/*
 * Lists five volume evaluation methods, with AvDTopDepth as the zero default.
 */
namespace ZenmeTix.Volumetrics.Models.Volume
{
    public enum VolumeEvaluationMethod
    {
        AvDTopDepth,
        AvDTopAndBaseDepth,
        AvDGRV,
        AreaXNet,
        NetRockVolume,
    }
}
