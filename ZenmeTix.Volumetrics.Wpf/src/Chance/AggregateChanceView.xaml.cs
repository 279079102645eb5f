/*
 * Shows and edits a zone's aggregate geologic chance. When the view activates, it does four things
 * in order. First it makes the view model the DataContext. Next it replaces the zone's chance tree
 * with a copy of the "Universal" template if their shapes differ. Then it binds the name, chance,
 * component list, add command and P-value fields. Last it fills the unit labels from the active
 * prospect's config. The Zone dependency property is the input: its Type is shown, and each
 * non-null value is pushed into the view model.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Modernizer;
using ZenmeTix.Wpf;
using ReactiveUI;
using System;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
    /// <summary>
    /// Interaction logic for AggregateChanceView.xaml
    /// </summary>
    public partial class AggregateChanceView : AggregateChanceViewBase, IComponentConnector
    {
        /// <summary>
        /// Defaults to null and has no change callback, so a new Zone reaches the view model only
        /// through the WhenAnyValue subscription made at activation.
        /// </summary>
        public static readonly DependencyProperty
         ZoneProperty = DependencyProperty.Register("Zone", typeof(IZone), typeof(AggregateChanceView), new PropertyMetadata(null));

        public IZone Zone { 
            get { return ((IZone)GetValue(ZoneProperty)); }
            set { SetValue(ZoneProperty, value); }
        }

        public AggregateChanceView()
        {
            this.InitializeComponent();

            this.WhenActivated(d =>
            {
                // Setting DataContext to the view model lets plain XAML bindings in the markup
                // resolve against it as well as the ReactiveUI bindings below.
                d(this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext));

                // Runs before the bindings are created, so the bindings start from any rebuilt
                // model. It reads this.Zone directly, so Zone must already be set when the view
                // activates with an active prospect that has zones.
                CheckForNewModel();

                d(this.OneWayBind(ViewModel, vm => vm.ChanceModel.Name, v => v.Name.Text, x=>x));


                // "P1" formats the fraction as a percentage with one decimal, so 0.253 is shown as
                // 25.3 percent.
                d(this.OneWayBind(ViewModel, vm => vm.Chance, v => v.Chance.Text, x => x.ToString("P1")));

                d(this.OneWayBind(ViewModel, vm => vm.ViewModels, v => v.SharedChanceComponents.ItemsSource));

                d(this.BindCommand(ViewModel, vm => vm.AddComponent, v => v.AddSubComponent));

                // WhereNotNull skips null zones, so ZoneType keeps its last text when Zone is
                // cleared.
                d(this.WhenAnyValue(x => x.Zone)
                    .WhereNotNull()
                    .Select(x => x.Type)
                    .BindTo(this, x => x.ZoneType.Text));

                d(this.WhenAnyValue(x => x.Zone)
                    .WhereNotNull()
                    .BindTo(ViewModel, x => x.Zone));

                // "N1" adds group separators and one decimal, e.g. 12345.67 becomes "12,345.7"
                // under en-US culture.
                d(this.OneWayBind(ViewModel, vm => vm.Zone.Chances.GeologicChance.EUR_P99, v => v.EURP99.Text, n => n.ToString("N1")));
                d(this.OneWayBind(ViewModel, vm => vm.Zone.Chances.GeologicChance.Area_P90, v => v.AreaP90.Text, n => n.ToString("N1")));
                d(this.OneWayBind(ViewModel, vm => vm.Zone.Chances.GeologicChance.NetPay_P90, v => v.NetPayP90.Text, n => n.ToString("N1")));
                d(this.OneWayBind(ViewModel, vm => vm.Zone.Chances.GeologicChance.NRV_P90, v => v.NRVP90.Text, n => n.ToString("N1")));

                SetUnits();
            });
        }

        private void SetUnits()
        {
            // Each label is the config's unit string wrapped as " (X)". The prospect is cast with
            // `as` for every label.
            var app = ZenmeTixApp.GetCurrent<Volumetrics.App>();
            var prospect = app.Prospects.Active;
            EUR_P99_Units.Text = " (" + (prospect as IMonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>).Config.ProspectUnits.EquivalentUnitStringAbrv + ")";
            Area_P90_Units.Text = " (" + (prospect as IMonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>).Config.ProspectUnits.AreaUnitsString + ")";
            NetPay_P90_Units.Text = " (" + (prospect as IMonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>).Config.ProspectUnits.DepthAndThicknessUnitsString + ")";
            NRV_P90_Units.Text = " (" + (prospect as IMonteCarloPortfolio<IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>).Config.ProspectUnits.RockVolumeUnitsString + ")";
        }

        public void CheckForNewModel()
        {
            var model_same = true;
            // Does nothing unless the active prospect exists and has zones, and the file named by
            // the PrimaryConfigFile app setting exists. A null Active makes the comparison false.
            if (ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active?.Data.Zones.Count > 0 && File.Exists(System.Configuration.ConfigurationManager.AppSettings["PrimaryConfigFile"]))
            {
                var aggChance = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.LocalGeologicChanceTemplates["Universal"];
                // Shapes are compared by counts only: the number of rows, then the number of
                // sub-components in each row. Names and values are not compared, so matching
                // counts keep the zone's existing values.
                if (this.Zone.Chances.GeologicChance.Components.Count != aggChance.Components.Count)
                {
                    model_same = false;
                }

                // The model_same guard stops the loop when the row counts already differ, so
                // aggChance is never indexed past its end.
                for (int i = 0; model_same && i < this.Zone.Chances.GeologicChance.Components.Count; i++)
                {
                    if (this.Zone.Chances.GeologicChance.Components[i].Components.Count != aggChance.Components[i].Components.Count)
                    {
                        model_same = false;
                        break;
                    }
                }

                if (!model_same)
                {
                    // Replaces the zone's whole tree and discards its previous values. Rows copy
                    // name, description and notes from the template; leaves also copy its chance
                    // values.
                    this.Zone.Chances.GeologicChance = new AggregateChance<AggregateChance<SimpleChance>>();
                    foreach (var comp in aggChance.Components)
                    {
                        var rowChance = new AggregateChance<SimpleChance>
                        {
                            Name = comp.Name,
                            Description = comp.Description,
                            Notes = comp.Notes
                        };
                        foreach(var subComp in comp.Components)
                        {
                            var subChance = new SimpleChance
                            {
                                Name = subComp.Name,
                                Description = subComp.Description,
                                Notes = subComp.Notes,
                                Chance = subComp.Chance

                            };
                            rowChance.Components.Add(subChance);
                        }
                        this.Zone.Chances.GeologicChance.Components.Add(rowChance);
                    }
                    // Only a rebuilt tree is handed to the view model, which lets the bindings
                    // created afterwards show it.
                    ViewModel.ChanceModel = this.Zone.Chances.GeologicChance;
                }
            }
            
        }
    }
}
