/*
 * Declares yield-model enums: free or sorbed, and parameter counts for storage efficiency and for
 * volumetric and displacement efficiency. In the two parameter-count enums, notUsed is the zero
 * default.
 */
using System.Reactive.Linq;
using Newtonsoft.Json;
using ZenmeTix.Extensions;
using ReactiveUI;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Random;

namespace ZenmeTix.Volumetrics.Models.Yield
{
    public enum FreeOrSorbed
    {
        Free,
        Sorbed
    }

    public enum StorageEfficiencyType
    {
        notUsed,
        oneParameter,
        twoParameters,
        fourParameters
    }

    public enum VolumetricAndDisplacementEfficiencyType
    {
        notUsed,
        oneParameter,
        threeParameters
    }
}
