/*
 * A free or sorbed choice with Free as the zero default; Yield.FreeOrSorbed has the same members.
 */
namespace ZenmeTix.Volumetrics.Models
{
    public enum VolumetricFreeOrSorbed
    {
        Free,
        Sorbed,
    }
}
