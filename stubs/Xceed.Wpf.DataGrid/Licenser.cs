// Stand-in for the Xceed grid's licence entry point: it accepts a key and grants nothing.
namespace Xceed.Wpf.DataGrid
{
    public static class Licenser
    {
        /// <summary>Holds the key it is given; nothing reads it and it unlocks nothing.</summary>
        public static string LicenseKey { get; set; }
    }
}
