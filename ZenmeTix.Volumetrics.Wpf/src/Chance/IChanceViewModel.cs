/*
 * Contract for view models exposing a chance-bearing model, its chance value and an editable
 * description.
 */
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
    public interface IChanceViewModel<T> where T : IHasChance
    {
        T ChanceModel { get; }

        double Chance { get; }

        string Description { get; set; }
    }
}
