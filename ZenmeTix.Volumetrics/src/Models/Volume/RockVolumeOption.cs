/*
 * Lists the rock volume options, where None is the zero default value of the enum.
 */
namespace ZenmeTix.Volumetrics.Models.Volume
{
    public enum RockVolumeOption
    {
        None,
        ComplexTrap1,
        ComplexTrap2,
        AreaNetPayCrossCheck,
    }
}
