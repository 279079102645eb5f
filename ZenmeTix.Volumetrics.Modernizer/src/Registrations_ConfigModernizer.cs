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
    // Registration of all the config file modernizers
    public static class Registrations_ConfigModernizer
    {
        // List of ALL config file modernizers, with the version number of that modernizer
        public static List<(SemanticVersion, MethodInfo)> ConfigModernizers =
            new List<(SemanticVersion, MethodInfo)>()
            {
// Entries are checked against a file's version in ShouldUpdate; a file below any version here is
// treated as needing an update.
new (new SemanticVersion(1,3,20220803), Helpers.GetMethodInfo(() => Modernizers_Config.u1_3_20220803.Update())),
new (new SemanticVersion(1,3,20221003), Helpers.GetMethodInfo(() => Modernizers_Config.u1_3_20221003.Update())),
            };


    }
}
