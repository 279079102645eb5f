/*
 * Returns the data path unchanged; this is the default prettifier of ParameterService.
 */
namespace ZenmeTix.Wpf
{
    public class PassThroughDataPathPrettifier : IDataPathPrettifier
    {
        public string Prettify(string dataPath)
        {
            return dataPath;
        }
    }
}
