/*
 * Lists trunk calculation methods; Swansons is the only member defined.
 */
namespace ZenmeTix.Wpf.Controls
{
    public enum ThreeArmTrunkCalculationMethod
    {
        Swansons
    }
}
