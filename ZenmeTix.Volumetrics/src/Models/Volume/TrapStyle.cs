/*
 * Lists the five trap styles, from SteepeningUpward to TruncatedHorstBlock.
 */
namespace ZenmeTix.Volumetrics.Models.Volume
{
    public enum TrapStyle
    {
        SteepeningUpward,
        FaultBlock,
        Anticline,
        HorstBlock,
        TruncatedHorstBlock,
    }
}
