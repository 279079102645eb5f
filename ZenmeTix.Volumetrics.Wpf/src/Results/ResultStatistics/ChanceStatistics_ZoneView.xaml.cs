/*
 * Shows a zone's chance and volume statistics from its view model and lets the user save the
 * control as a PNG. All wiring happens inside WhenActivated: probabilities and means are one-way
 * bound with fixed formats, and HasCommercial toggles three commercial panels. Unit and product
 * labels are copied once per activation from the prospect configuration. A subscription on
 * ResultsViewModel hides the volume panels when the selected zone has neither primary gas nor
 * primary oil.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ZenmeTix.Volumetrics.Wpf.Views.Chance;
using ZenmeTix.Extensions;
using ZenmeTix;
using ZenmeTix.Wpf;
using Serilog;
using ZenmeTix.Volumetrics.Wpf.Views;
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics
{
    // This shouldn't be needed, but if you delete it; you get really weird compile errors.

    public class ChanceStatistics_ZoneViewBase 
        : ReactiveUserControl<ChanceStatistics_ZoneViewModel>
    { }

    public partial class ChanceStatistics_ZoneView : ChanceStatistics_ZoneViewBase
    {
        /// <summary>
        /// The control is driven entirely by its ViewModel, which must be assigned before
        /// activation because several lines below read it directly.
        /// </summary>
        public ChanceStatistics_ZoneView()
        {   
            InitializeComponent();
            // Everything registered with disposables is torn down on deactivation and rebuilt on
            // the next activation, so the labels set here are refreshed each time the view is
            // shown again.
            this.WhenActivated(disposables =>
            {
                // Mirrors ViewModel into DataContext so that plain XAML bindings resolve against
                // the same view model as these code bindings.
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

                // P2 formats a fraction as a percentage with two decimals; in an en-US culture
                // 0.1234 shows as 12.34%.
                this.OneWayBind(ViewModel, vm => vm.ZonePg, v => v.ZonePg.Text, t => t.ToString("P2")).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.SharedChance, v => v.ImpliedSharedChance.Text, t => t.ToString("P2")).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ZoneConditionalPg, v => v.ConditionalZonePg.Text, t => t.ToString("P2")).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ZonePthreshold, v => v.ZonePthreshold.Text, t => t.ToString("P2")).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ZonePCommercialSuccess, v => v.ZonePCommercialSuccess.Text, t => t.ToString("P2")).DisposeWith(disposables);
                // N2 gives two decimals with group separators, so 1234.5 shows as 1,234.50.
                this.OneWayBind(ViewModel, vm => vm.GeologicMean, v => v.GeologicMean.Text, t => t.ToString("N2")).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.CommercialMean, v => v.CommercialMean.Text, t => t.ToString("N2")).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.ChanceWeightedMean, v => v.ChanceWeightedMean.Text, t => t.ToString("N2")).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.CommercialChanceWeightedMean, v => v.CommercialChanceWeightedMean.Text, t => t.ToString("N2")).DisposeWith(disposables);

                // Only these three commercial panels follow HasCommercial; the threshold and
                // commercial mean panels are controlled solely by the subscription below.
                this.OneWayBind(ViewModel, vm => vm.HasCommercial, v => v.PthresholdPanel.Visibility, a => a ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.HasCommercial, v => v.PCommercialSuccessPanel.Visibility, a => a ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.HasCommercial, v => v.CommercialChanceWeightedMeanPanel.Visibility, a => a ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);

                // These unit strings come from the app's active prospect and are read once, so a
                // later unit change shows only after reactivation.
                GeologicMeanUnit.Text = " " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.EquivalentUnitStringAbrv;
                CommercialMeanUnit.Text = " " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.EquivalentUnitStringAbrv;
               
                this.OneWayBind(ViewModel, vm => vm.Title, v => v.ChanceHeader.Text).DisposeWith(disposables);
                ChanceWeightedMeanUnit.Text = " " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.EquivalentUnitStringAbrv;
                CommercialChanceWeightedMeanUnit.Text = " " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.EquivalentUnitStringAbrv;
                // Unlike the lines above, the threshold unit comes from the view model's own
                // prospect, not the app's active prospect.
                ThresholdUnit.Text = " " + ViewModel.ResultsViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv;
                Threshold.Text = ViewModel.ZoneThreshold.ToString();

                EquivProd.Text = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.GetEquivalentResourceString;
                EquivProd2.Text = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.GetEquivalentResourceString;
                GeologicEquivProd.Text = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.GetEquivalentResourceString;
                CommercialEquivProd.Text = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.GetEquivalentResourceString;

                this.OneWayBind(ViewModel, vm => vm.OilGasCorrelation, v => v.GasOilCorrelation.Text, t => t.ToString("N2")).DisposeWith(disposables);

                // Fires once a non-null ResultsViewModel is present and again each time it is
                // replaced. The zone is looked up by the selected result's Guid.
                this.WhenAnyValue(x => x.ViewModel.ResultsViewModel)
                    .WhereNotNull()
                    .Subscribe(_ =>
                   {
                       if (!ZenmeTix.Volumetrics.Products.HasPrimaryGas(ViewModel.ResultsViewModel.Prospect.Data.Zones[ViewModel.SelectedResult.Guid].ProductIdentification.Products) &&
                           !ZenmeTix.Volumetrics.Products.HasPrimaryOil(ViewModel.ResultsViewModel.Prospect.Data.Zones[ViewModel.SelectedResult.Guid].ProductIdentification.Products))
                       {
                           // Nothing in this handler makes the panels visible again. The
                           // HasCommercial bindings also write the visibility of three of these
                           // panels, so whichever runs last decides them.
                           GeologicMeanPanel.Visibility = Visibility.Collapsed;
                           ChanceWeightedMeanPanel.Visibility = Visibility.Collapsed;
                           ThresholdPanel.Visibility = Visibility.Collapsed;
                           PthresholdPanel.Visibility = Visibility.Collapsed;
                           PCommercialSuccessPanel.Visibility = Visibility.Collapsed;
                           CommercialMeanPanel.Visibility = Visibility.Collapsed;
                           CommercialChanceWeightedMeanPanel.Visibility = Visibility.Collapsed;
                       }

                   })
                   .DisposeWith(disposables);


                
            });
        }

        /// <summary>
        /// Passes the whole control to the SaveUIElementAsPng extension.
        /// </summary>
        private void ScreenShot_Click(object sender, RoutedEventArgs e)
        {
            this.SaveUIElementAsPng();
        }
    }
}
