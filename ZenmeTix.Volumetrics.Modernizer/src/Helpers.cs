/*
 * Holds the reflection helper behind the config modernizer registrations and the check that
 * decides whether a file needs modernizing.
 */
using ZenmeTix.Volumetrics.Modernizer.Models;
using NuGet.Versioning;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace ZenmeTix.Volumetrics.Modernizer
{
    public static partial class Helpers
    {
        // From a lambda to a methodInfo
        public static MethodInfo GetMethodInfo(Expression<Action> expression)
        {
            // Only the expression tree is inspected, so the lambda never runs: () => X.Update()
            // yields Update's MethodInfo, while a body that is not a method call throws.
            var member = expression.Body as MethodCallExpression;

            if (member != null)
                return member.Method;

            throw new ArgumentException("Expression is not a method", nameof(expression));
        }
        /// <summary>
        /// A file is outdated if its version is below any registered modernizer, which equals being
        /// below the highest: 1.3.20221008 is outdated against the prospect list because of
        /// 1.3.20221123. An unstamped file reads as 0.0.0 and is outdated whenever the list has
        /// entries; an empty list or another type gives false.
        /// </summary>
        public static bool ShouldUpdate(string path, FileType type)
        {
            var shouldUpdate = false;

            if (type == FileType.CustomConfig)
            {
                var version = Files.GetVersionFromFile_Config(path);
                foreach (var modernizer in Registrations_ConfigModernizer.ConfigModernizers)
                    if (version < modernizer.Item1)
                        shouldUpdate = true;
            }
            if (type == FileType.ProspectFile)
            {
                var version = Files.GetVersionFromFile_Prospect(path);
                foreach (var modernizer in Registrations_ProspectModernizer.ProspectModernizers)
                    if (version < modernizer.Item1)
                        shouldUpdate = true;
            }
            if (type == FileType.ResultsFile)
            {
                var version = Files.GetVersionFromFile_Results(path);
                foreach (var modernizer in Registrations_ProspectModernizer.ProspectModernizers)
                    if (version < modernizer.Item1)
                        shouldUpdate = true;
            }

            return shouldUpdate;
        }
    }
}
