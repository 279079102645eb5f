/*
 * Reaches the running App and looks up distribution display names in its custom config.
 */
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf
{
    public static class UIHelpers
    {
        public static string GetDistibutionName(string key)
        {
            try
            {
                return CurrentApp().CustomConfig.AllowedDistributions[key].Name;
            }
            catch
            {
                // A missing key or any other failure gives an empty name.
                return "";
            }
        }

        public static App CurrentApp()
        {
            return (App.Current as App);
        }
    }
}
