/*
 * Argument guards that throw ArgumentNullException for null and ArgumentException for an empty
 * string or sequence, plus a check that scans the names of loaded assemblies for known test-runner
 * prefixes and caches the answer.
 */
using System;
using System.Collections;

namespace ZenmeTix.Helpers
{
    /// <summary>
    /// Argument checks that throw at once.
    /// </summary>
    public static class Ensure
    {
        public static void ArgumentNotNull(object argument, string name)
        {
            if (argument == null)
                throw new ArgumentNullException(name);
        }

        public static void ArgumentNotNullOrEmpty(string argument, string name)
        {
            if (argument == null)
                throw new ArgumentNullException(name);
            if (argument.Length == 0)
                throw new ArgumentException("String cannot be empty", name);
        }

        public static void ArgumentNotNullOrEmpty(IEnumerable argument, string name)
        {
            if (argument == null)
                throw new ArgumentNullException(name);
            // Only the first element is requested, so a long or lazy sequence is not walked to its
            // end; a non-null sequence with no first element counts as empty.
            if (!argument.GetEnumerator().MoveNext())
                throw new ArgumentException("Sequence cannot be empty", name);
        }
    }

    /// <summary>
    /// Tells whether the code runs inside a unit test runner.
    /// </summary>
    public static class ModeDetector
    {
        /// <summary>
        /// The scan runs on the first call to InUnitTestRunner; later calls return that cached
        /// answer even if more assemblies load afterwards.
        /// </summary>
        private static readonly Lazy<bool> _inUnitTestRunner = new Lazy<bool>(() =>
        {
            string[] testAssemblies = { "XUNIT", "NUNIT", "MICROSOFT.VISUALSTUDIO.TESTPLATFORM", "MSTEST", "TESTHOST" };
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Names are upper-cased with the invariant culture and matched as prefixes, so
                // "xunit.core" matches "XUNIT"; a null name becomes empty and matches nothing.
                var name = assembly.GetName().Name?.ToUpperInvariant() ?? string.Empty;
                foreach (var testAssembly in testAssemblies)
                    if (name.StartsWith(testAssembly, StringComparison.Ordinal))
                        return true;
            }
            return false;
        });

        public static bool InUnitTestRunner() => _inUnitTestRunner.Value;
    }
}
