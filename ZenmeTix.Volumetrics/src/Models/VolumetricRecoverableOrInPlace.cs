/*
 * A recoverable or in-place choice, with Recoverable as the zero default.
 */
namespace ZenmeTix.Volumetrics.Models
{
    public enum VolumetricRecoverableOrInPlace
    {
        Recoverable,
        InPlace,
    }
}
