/*
 * Pairs each prospect modernizer's version with its Update method, found by name through
 * reflection. ShouldUpdate checks file versions against every entry and GetFileData takes the last
 * as newest, so entries must stay in ascending order.
 */
using System.Collections.Generic;
using System.Reflection;
using ZenmeTix.Volumetrics;
using ZenmeTix.Volumetrics.Models;
using System.Windows;
using ZenmeTix.Json;
using Serilog;
using NuGet.Versioning;
using ZenmeTix.Volumetrics.Modernizer.Models;

namespace ZenmeTix.Volumetrics.Modernizer
{
    // Registration of all the legacy file modernizers
    public static class Registrations_ProspectModernizer
    {
        // List of ALL legacy file modernizers, with the version number of that modernizer
        public static List<(SemanticVersion, MethodInfo)> ProspectModernizers =
            new List<(SemanticVersion, MethodInfo)>()
            {
// GetMethod returns null when a type has no public Update and throws on overloads; unlike the
// config list, a rename is not caught at compile time.
new (new SemanticVersion(1,3,20220803), typeof(Modernizers_CyleDex.u1_3_20220803).GetMethod("Update")),
new (new SemanticVersion(1,3,20220913), typeof(Modernizers_RoseRA.u1_3_20220913).GetMethod("Update")),
new (new SemanticVersion(1,3,20221008), typeof(Modernizers_RoseRA.u1_3_20221008).GetMethod("Update")),
new (new SemanticVersion(1,3,20221123), typeof(Modernizers_RoseRA.u1_3_20221123).GetMethod("Update")),
new (new SemanticVersion(1,3,20230804), typeof(Modernizers_RoseRA.u1_3_20230804).GetMethod("Update")),
            };


    }
}
