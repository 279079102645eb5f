/*
 * Two static doubles, Gross and Commercial, shared by all code in the process.
 */
namespace ZenmeTix.Volumetrics.Models
{
    public static class Result
    {
        public static double Gross { get; set; }
        public static double Commercial { get; set; }
    }
}
