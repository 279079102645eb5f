/*
 * Shows a list of per-line chance editors for a prospect and rebuilds them on demand. The view
 * model turns the prospect's zones into VariableChanceLineViewModel lines according to
 * ChanceDependenceType, and it recomputes shared chance whenever a line changes. The view binds
 * only DataContext and the item list, and its refresh button calls BuildVMs. Prospect mode builds
 * a single line, and zone mode builds one line per geologic chance component of the first zone,
 * followed by a Products totals line. UpdateTotals multiplies the component lines together and
 * writes the results into each zone, into the totals line and into Prospect.Data.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using static ZenmeTix.Volumetrics.Models.Options.ProductTypes;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;



namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{   
    public partial class VariableConditionalDependenceView:VariableConditionalDependenceViewBase
    {
        public VariableConditionalDependenceView()
        {
            InitializeComponent();
            // Bindings are created on each activation and disposed on deactivation; DataContext
            // follows ViewModel so the XAML bindings resolve against the current view model.
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);
      
                             
                this.OneWayBind(this.ViewModel, vm => vm.ChanceLineViewModels, v => v.ChanceLines.ItemsSource)
                .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Rebuilds every line from the data stored on the prospect; does nothing until a view
        /// model is assigned.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if(ViewModel!= null)
            {
                ViewModel.BuildVMs();
            }
        }
    }

    public class VariableConditionalDependenceViewModel : ReactiveObject
    {

        private IProspect _Prospect;
        public IProspect Prospect
        {
            get { return _Prospect; }
            set { this.RaiseAndSetIfChanged(ref _Prospect, value); }
        }

        private IZoneCollection _Zones;
        public IZoneCollection Zones
        {
            get { return _Zones; }
            set { this.RaiseAndSetIfChanged(ref _Zones, value); }
        }

        private ChanceDependence _ChanceDependenceType;
        public ChanceDependence ChanceDependenceType
        {
            get { return _ChanceDependenceType; }
            set { this.RaiseAndSetIfChanged(ref _ChanceDependenceType, value); }
        }

        /// <summary>
        /// Change tracking makes ItemChanged fire when a property of a contained line changes; the
        /// constructor's ItemChanged subscription is attached to this initial list instance.
        /// </summary>
        private ReactiveUI.Legacy.ReactiveList<VariableChanceLineViewModel> _ChanceLineViewModels = new ReactiveUI.Legacy.ReactiveList<VariableChanceLineViewModel>() { ChangeTrackingEnabled = true};
        public ReactiveUI.Legacy.ReactiveList<VariableChanceLineViewModel> ChanceLineViewModels
        {
            get { return _ChanceLineViewModels; }
            set { this.RaiseAndSetIfChanged(ref _ChanceLineViewModels , value); }
        }

        /// <summary>
        /// Prospect is assigned before subscribing, and WhenAnyValue emits the current value at
        /// once, so a prospect with zones is built during construction; ChanceDependenceType is
        /// assigned inside the callback because the assignment after it runs only after that first
        /// build.
        /// </summary>
        public VariableConditionalDependenceViewModel(IProspect prospect, ChanceDependence chanceDependence)
        {


            this.Prospect = prospect;
            
            // Runs again on every later Prospect change, each time restoring ChanceDependenceType
            // to the constructor's value and rebuilding the lines.
            this.WhenAnyValue(x => x.Prospect).Subscribe((p) =>
            {
                if (Prospect == null || Prospect.Data.Zones == null)
                {
 
                    return;
                }
            Zones = Prospect.Data.Zones;
            ChanceDependenceType = chanceDependence;
            ChanceLineViewModels.ChangeTrackingEnabled = true;
            this.BuildVMs();
            });
            ChanceDependenceType = chanceDependence;

            // Update Total Shared Chance and Zone



            ChanceLineViewModels.ItemChanged.Subscribe(_ => UpdateTotals());





        }

        /// <summary>
        /// Returns with the list untouched when there is no prospect; otherwise the list is cleared
        /// first, so any later early return leaves it empty. At most one of the two mode branches
        /// can match, and other dependence types leave the list empty.
        /// </summary>
        public void BuildVMs()
        {
            
            if (Prospect == null)
            {

                return;
            }
            
            ChanceLineViewModels.Clear();
            if (ChanceDependenceType == ChanceDependence.VariableConditionalProspect)
            {
                if (Zones == null)
                {
                    return;
                }
                if (Zones.Count > 0)
                {
                    var vm = new VariableChanceLineViewModel(VariableChanceLineViewModel.LineType.Prospect,
                        Prospect, 0, Prospect.Data.DependenceValue);
                    vm.Zones = this.Zones;
                    vm.Name = "Prospect";
                    ChanceLineViewModels.Add(vm);
                }
            }

            if (ChanceDependenceType == ChanceDependence.VariableConditionalZone)
            {
                if (Zones == null || Zones.Count == 0)
                {
                    return;
                }
                var useProspectSharedChanceDistribution = ZenmeTix.Wpf.ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Config.ExcludeSharedChance;
                // The first zone's component list fixes the number, order and names of the
                // component lines; UpdateTotals later indexes every zone's components by the same
                // line index.
                var components = Zones.First().Chances.GeologicChance.Components;

                // With no stored values, both values and results are replaced by zero lists of the
                // component count, even if results already existed.
                if(Prospect.Data.ComponentDependenceValues == null || 
                    Prospect.Data.ComponentDependenceValues.Count == 0)
                {
                    Prospect.Data.ComponentDependenceValues = new List<double>();
                    Prospect.Data.ComponentDependenceResults = new List<double>();
                    for (int i = 0; i < components.Count; i++)
                    {
                        Prospect.Data.ComponentDependenceValues.Add(0);
                        Prospect.Data.ComponentDependenceResults.Add(0);
                    }
                }
                // Results are filled separately when only they are missing, so existing values are
                // kept.
                if (Prospect.Data.ComponentDependenceResults == null ||
                    Prospect.Data.ComponentDependenceResults.Count == 0)
                {
                    Prospect.Data.ComponentDependenceResults = new List<double>();
                    for (int i = 0; i < components.Count; i++)
                    {
                        Prospect.Data.ComponentDependenceResults.Add(0);
                    }
                }
                // Stored values and results shorter than the component list are padded with zeros.
                while (Prospect.Data.ComponentDependenceValues.Count < components.Count)
                {
                    Prospect.Data.ComponentDependenceValues.Add(0);
                }
                while (Prospect.Data.ComponentDependenceResults.Count < components.Count)
                {
                    Prospect.Data.ComponentDependenceResults.Add(0);
                }
                // Get Chance distributions from Defaults
                var chanceDefs = ZenmeTix.Wpf.ZenmeTixApp.GetCurrent<ZenmeTix.Volumetrics.App>().Config.SharedChanceTemplates;
                var universalChanceFormat = chanceDefs["Universal"];
                // A template whose component count differs from the zones' ends the build with an
                // empty list, unless ExcludeSharedChance is set, in which case the template is
                // never indexed.
                if ((universalChanceFormat.Components.Count != components.Count) && 
                    (useProspectSharedChanceDistribution is false)) 
                {
                    return;
                }
                for (int i = 0; i < components.Count; i++)
                {
                    if (Zones.Count > 0)
                    {
                        var vm = new VariableChanceLineViewModel(VariableChanceLineViewModel.LineType.Components,
                            Prospect, i, Prospect.Data.ComponentDependenceValues[i]);
                        // Only the first component line shows the column header.
                        if(i>0)
                        {
                            vm.ShowHeader = false;
                        }
                        vm.Name = components[i].Name;
                        // With ExcludeSharedChance set each line gets 1; otherwise it takes the
                        // template component's chance at the same index.
                        var sc = useProspectSharedChanceDistribution == true ? 1 : universalChanceFormat.Components[i].Chance;
                        vm.Zones = this.Zones;
                        vm.ProspectSharedChance = sc;
                        vm.ComponentIndex = i;
                        ChanceLineViewModels.Add(vm);
                    }
                }
                // The totals line must stay last: UpdateTotals treats every earlier line as a
                // component line and writes the product into the last one.
                var vm2 = new VariableChanceLineViewModel(VariableChanceLineViewModel.LineType.Totals,
                            Prospect, 0,0);
                vm2.ShowHeader = false;
                vm2.Name = "Products";
                vm2.Zones = this.Zones;
                vm2.ShowSlider = false;
                ChanceLineViewModels.Add(vm2);
                // Totals are computed here because ItemChanged reacts only to later property
                // changes on lines, not to lines being added.
                UpdateTotals();

            }
            

        }

        /// <summary>
        /// Each zone's geologic VariableChanceDependence is reset to 1 before the count checks, so
        /// with one line or none, as in prospect mode, zones end at 1 and nothing else is written.
        /// For each component line i, sc multiplies in that line's SharedChance and each zone
        /// multiplies in its component i dependence. For example, lines of 0.9 and 0.5 give an sc
        /// of 0.45, and zone component dependences of 0.8 and 0.5 give a zone value of 0.4. The
        /// final sc goes to every zone's DependenceValue, the totals line and
        /// Prospect.Data.ComponentImpliedSharedChance.
        /// </summary>
        private void UpdateTotals()
        {
            var sharedChanceModel = this.Prospect.Data.SharedChance;
            var sc = 1.0;
            foreach (var zone in Zones)
            {
                zone.Chances.GeologicChance.VariableChanceDependence = 1d;
            }

            if(ChanceLineViewModels == null)
            {
                return;
            }

            if (ChanceLineViewModels?.Count <= 1) { return; }

            for (int i = 0; i < ChanceLineViewModels.Count - 1; i++)
            {
                sc = sc * ChanceLineViewModels[i].SharedChance;

                foreach (var zone in Zones)
                {
                    zone.Chances.GeologicChance.VariableChanceDependence = zone.Chances.GeologicChance.VariableChanceDependence *
                        zone.Chances.GeologicChance.Components[i].VariableChanceDependence;
                    // Overwritten on each pass, so it ends holding the full product over all
                    // component lines.
                    zone.Chances.ZoneVariableChanceDependence = zone.Chances.GeologicChance.VariableChanceDependence;
                }
            }
            foreach (var zone in Zones)
            {
                zone.Chances.DependenceValue = sc;

            }

            ChanceLineViewModels.Last().SharedChance = sc;
            this.Prospect.Data.ComponentImpliedSharedChance = sc;
        }

    }
}
