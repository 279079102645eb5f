/*
 * Splits the application's correlation definitions into five family lists and wraps each list in a
 * titled family view model for display. The constructor does all of the work. It reads the app's
 * custom config and the MainViewModel's CorrelationInfos from the service locator, sorts each
 * entry by its Family string, and then builds AllFamilies in a fixed display order.
 */
using ReactiveUI;

using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using System.Collections.Generic;
using System.Windows.Controls;

using MahApps.Metro.Controls.Dialogs;

using Newtonsoft.Json;

using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ReactiveUI.Legacy;
using Splat;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Distribution
{
    public class CorrelationSettingsViewModel : ReactiveObject
    {
        public AppConfig Config { get; set; }
        public List<CorrelationInfo> CorrelationInfos = new List<CorrelationInfo>();
        public List<CorrelationFamilyViewModel> AllFamilies = new List<CorrelationFamilyViewModel>();

        /// <summary>
        /// Change tracking lets these lists report changes made inside their items, not only items
        /// being added or removed.
        /// </summary>
        public ReactiveList<CorrelationItemViewModel> AxNP_Family = new ReactiveList<CorrelationItemViewModel> { ChangeTrackingEnabled = true };
        public ReactiveList<CorrelationItemViewModel> GRV_Family = new ReactiveList<CorrelationItemViewModel> { ChangeTrackingEnabled = true };
        public ReactiveList<CorrelationItemViewModel> AvD_Family = new ReactiveList<CorrelationItemViewModel> { ChangeTrackingEnabled = true };
        public ReactiveList<CorrelationItemViewModel> NRV_Family = new ReactiveList<CorrelationItemViewModel> { ChangeTrackingEnabled = true };
        public ReactiveList<CorrelationItemViewModel> Yield_Family = new ReactiveList<CorrelationItemViewModel> { ChangeTrackingEnabled = true };

        public CorrelationSettingsViewModel()
        {
            this.Config = UIHelpers.CurrentApp().CustomConfig;
            // The field now points at the MainViewModel's own list object, so the item view models
            // edit the same CorrelationInfo objects the main view model holds.
            this.CorrelationInfos = Splat.Locator.Current.GetService<MainViewModel>().CorrelationInfos;

            // Family names are compared exactly and case-sensitively. An entry whose Family is
            // none of the five strings gets no row and never appears in any card.
            foreach (var correl in CorrelationInfos)
            {
                if (correl.Family == "axnp")
                {
                    AxNP_Family.Add(new CorrelationItemViewModel(correl));
                }
                else if (correl.Family == "grv")
                {
                    GRV_Family.Add(new CorrelationItemViewModel(correl));
                }
                else if (correl.Family == "avd")
                {
                    AvD_Family.Add(new CorrelationItemViewModel(correl));
                }
                else if (correl.Family == "nrv")
                {
                    NRV_Family.Add(new CorrelationItemViewModel(correl));
                }
                else if (correl.Family == "yield")
                {
                    Yield_Family.Add(new CorrelationItemViewModel(correl));
                }
            }

            // The cards appear in this order, which differs from the order of the sorting branches
            // above. Area vs Depth comes first even though "avd" is checked third.
            AllFamilies.Add(new CorrelationFamilyViewModel("Area vs Depth", AvD_Family));
            AllFamilies.Add(new CorrelationFamilyViewModel("GRV vs Depth", GRV_Family));
            AllFamilies.Add(new CorrelationFamilyViewModel("Area x Net Pay", AxNP_Family));
            AllFamilies.Add(new CorrelationFamilyViewModel("Net Rock Volume", NRV_Family));
            AllFamilies.Add(new CorrelationFamilyViewModel("Oil & Gas Yield", Yield_Family));
        }

    }
}
