/*
 * Level-tagged debug echo entry points: each public method fixes a level from 0 to 4 and passes
 * the object and category on to echoN. The enumerable, observable and random-number debug helpers
 * all report through these methods.
 */
namespace System.Diagnostics
{
    internal static class DebugHelper
    {
        public static void Echo(object x, string category = "")
        {
            echoN(0, x, category);
            return;
        }


        public static void Echo1(object x, string category = "")
        {
            echoN(1, x, category);
            return;
        }


        public static void Echo2(object x, string category = "")
        {
            echoN(2, x, category);
            return;
        }


        public static void Echo3(object x, string category = "")
        {
            echoN(3, x, category);
            return;
        }


        public static void Echo4(object x, string category = "")
        {
            echoN(4, x, category);
            return;
        }


        private static void echoN(int n, object x, string category = null)
        {
        }
    }
}
