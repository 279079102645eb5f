/*
 * Plain export record pairing a code name and data path with a value.
 */
namespace ZenmeTix.MonteCarlo
{
    public class MetadataExport
    {
        public string CodeName { get; set; }
        public string DataPath { get; set; }
        public string Value { get; set; }
    }
}
