/*
 * Contract for view models that wrap an IHasChance model, exposing its chance read-only and an
 * editable description.
 */
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Chance
{
    public interface IChanceViewModel<T>
        where T : IHasChance
    {
        T ChanceModel { get; }

        double Chance { get; }

        string Description { get; set; }
    }
}
