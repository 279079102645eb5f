/*
 * A WPF control that shows a prospect's aggregate chance statistics: chance percentages, means,
 * gas-oil correlation and their unit labels. The non-generic base class lets the XAML partial
 * class derive from ReactiveUserControl typed to its view model. On each activation, view-model
 * values are bound one-way into text blocks, while the title, units and threshold are copied once.
 * Those bindings are disposed when the control deactivates.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics;

public class ChanceStatistics_AggregateViewBase : ReactiveUserControl<ChanceStatistics_AggregateViewModel>
{
    public ChanceStatistics_AggregateViewBase()
    {


    }
}
/// <summary>
/// Interaction logic for ChanceStatistics_AggregateView.xaml
/// </summary>
public partial class ChanceStatistics_AggregateView : ChanceStatistics_AggregateViewBase
{
    public ChanceStatistics_AggregateView()
    {
        InitializeComponent();
        // This body runs on every activation, and everything added to disposables is released on
        // deactivation.
        this.WhenActivated(disposables =>
        {
            // Copying ViewModel into DataContext lets the XAML's own bindings resolve against the
            // same view model.
            this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.AggregateTypeString, v => v.AggregateTypePc.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.AggregateTypeString, v => v.AggregateTypePg.Text).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.AggregateTypeString, v => v.AggregateTypePthreshold.Text).DisposeWith(disposables);
            // "P2" multiplies by 100 and keeps two decimals, so 0.1234 shows as about 12.34 %,
            // with the exact form set by the current culture.
            this.OneWayBind(ViewModel, vm => vm.AggregatePg, v => v.AggregatePg.Text, t => t.ToString("P2")).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.AggregatePthreshold, v => v.AggregatePthreshold.Text, t => t.ToString("P2")).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.AggregatePc, v => v.AggregatePc.Text, t => t.ToString("P2")).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.SharedChance, v => v.ImpliedProspectSharedChance.Text, t => t.ToString("P2")).DisposeWith(disposables);
            // "N2" adds group separators and two decimals, so 1234.5 shows as 1,234.50 in an
            // English culture.
            this.OneWayBind(ViewModel, vm => vm.GeologicMean, v => v.GeologicMean.Text, t => t.ToString("N2")).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.CommercialMean, v => v.CommercialMean.Text, t => t.ToString("N2")).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.ChanceWeightedMean, v => v.ChanceWeightedMean.Text, t => t.ToString("N2")).DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.CommercialChanceWeightedMean, v => v.CommercialChanceWeightedMean.Text, t => t.ToString("N2")).DisposeWith(disposables);
            // Collapsed takes the commercial panel out of the layout instead of leaving an empty
            // gap.
            this.OneWayBind(ViewModel, vm => vm.HasCommercial, v => v.CommercialPanel.Visibility, a => a ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
            // These plain assignments are one-time copies that do not follow later view-model
            // changes, and they require ViewModel to be non-null at activation.
            ChanceHeader.Text = ViewModel.Title;
            // The unit comes from the application's active prospect, and the leading space
            // separates it from the number beside it.
            ChanceWeightedMeanUnit.Text = " " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.EquivalentUnitStringAbrv;
            CommercialChanceWeightedMeanUnit.Text = " " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.EquivalentUnitStringAbrv;
            GeologicMeanUnit.Text = " " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.EquivalentUnitStringAbrv;
            CommercialMeanUnit.Text = " " + ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.EquivalentUnitStringAbrv;
            // The threshold and its unit come from the prospect held by the results view model,
            // not from the application's active prospect.
            ThresholdUnit.Text = " " + ViewModel.ResultsViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv;
            // ToString without a format uses the current culture's default number form.
            Threshold.Text = ViewModel.ResultsViewModel.Prospect.Config.ProspectThreshold.MMBOE_Limit.ToString();
            this.OneWayBind(ViewModel, vm => vm.OilGasCorrelation, v => v.GasOilCorrelation.Text, t => t.ToString("N2")).DisposeWith(disposables);
            EquivProd.Text = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.GetEquivalentResourceString;
            CommercialEquivProd2.Text = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.GetEquivalentResourceString;
            GeologicEquivProd.Text = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.GetEquivalentResourceString;
            CommercialEquivProd.Text = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Config.ProspectUnits.GetEquivalentResourceString;
        });
    }

    private void ScreenShot_Click(object sender, RoutedEventArgs e)
    {
        this.SaveUIElementAsPng();
    }
}
