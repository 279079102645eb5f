/*
 * Lists branch statistics calculation methods; TenFiftyNinety is the only member defined.
 */
namespace ZenmeTix.Wpf.Controls
{
    public enum ThreeArmBranchStatisticsCalculationMethod
    {
        TenFiftyNinety
    }
}
