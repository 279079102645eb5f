/*
 * Gives the allowed-units view the app's shared custom configuration, adding a default prospect
 * config and allowed-units model when they are missing, so the view's nested binding paths
 * resolve.
 */
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Units
{
    public class AllowedUnitsViewModel : ReactiveObject
    {
        public AllowedUnitsViewModel()
        {
            Config = UIHelpers.CurrentApp().CustomConfig;

            if (Config.CustomProspectConfig == null)
                Config.CustomProspectConfig = new ProspectConfig();

            // Only AllowedUnits is filled in here; ProspectUnits must already be non-null.
            if (Config.CustomProspectConfig.ProspectUnits.AllowedUnits == null)
                Config.CustomProspectConfig.ProspectUnits.AllowedUnits = new AllowedUnitsModel();
        }


        public AppConfig Config { get; set; }
    }
}
