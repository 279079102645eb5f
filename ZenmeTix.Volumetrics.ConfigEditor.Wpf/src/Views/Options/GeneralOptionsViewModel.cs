/*
 * Supplies the options view with the running app's CustomConfig as Config. It also makes sure
 * CustomProspectConfig exists, so the view's bindings through the prospect units have an object to
 * reach.
 */
using System.Reactive.Linq;
using ReactiveUI;
using ZenmeTix.Volumetrics.Wpf;
using System.Reactive.Disposables;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Options
{
    public class GeneralOptionsViewModel : ReactiveObject
    {
        /***** PROPERTIES *****/

        #region Configs

        public AppConfig Config { get; set; }

        #endregion

        /***** CONSTRUCTOR *****/

        public GeneralOptionsViewModel()
        {
            this.Config = UIHelpers.CurrentApp().CustomConfig;

            if (Config.CustomProspectConfig == null) Config.CustomProspectConfig = new Models.ProspectConfig();
        }
    }
}
