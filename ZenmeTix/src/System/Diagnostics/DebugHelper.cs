/*
 * Five public entry points hand an object and a category to one private routine, and each adds a
 * fixed level from 0 to 4.
 */
namespace System.Diagnostics
{
    public static class DebugHelper
    {
        public static void Echo(object x, string category = "") => echoN(0, x, category);
        public static void Echo1(object x, string category = "") => echoN(1, x, category);
        public static void Echo2(object x, string category = "") => echoN(2, x, category);
        public static void Echo3(object x, string category = "") => echoN(3, x, category);
        public static void Echo4(object x, string category = "") => echoN(4, x, category);

        /// <summary>
        /// The level n is the only thing that sets the five public methods apart, because all of
        /// them share this single body.
        /// </summary>
        private static void echoN( int n, object x, string category = null ) {
        }
    }

}
