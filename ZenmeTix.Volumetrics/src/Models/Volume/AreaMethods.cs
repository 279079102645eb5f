using Newtonsoft.Json;
using ReactiveUI;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Models.Volume
{
    /// <summary>
    /// An Enumerable type indicating the method used to calculate a volume using an
    /// area of closure calculation
    /// </summary>
    public enum AreaMethods
    {
        Direct,
        Calculated,
    }
}
