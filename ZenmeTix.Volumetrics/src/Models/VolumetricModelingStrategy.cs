/*
 * A modeling strategy choice with None as the zero default, then DirectEntry or Calculated.
 */
namespace ZenmeTix.Volumetrics.Models
{
    public enum VolumetricModelingStrategy
    {
        None,
        DirectEntry,
        Calculated,
    }
}
