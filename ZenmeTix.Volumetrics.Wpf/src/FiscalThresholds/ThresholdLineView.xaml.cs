/*
 * Code-behind for one threshold row. On activation it mirrors the view model into DataContext,
 * shows the prospect's equivalent-unit abbreviation and edits the zone's MMBOE limit, and every
 * binding is disposed on deactivation.
 */
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Extensions;
using MathNet.Numerics.Distributions;
using ReactiveUI;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using ZenmeTix.Volumetrics.Wpf.Views.FiscalThresholds;

namespace ZenmeTix.Volumetrics.Wpf.Views.FiscalThresholds
{
    /// <summary>
    /// Interaction logic for ThresholdLineView.xaml
    /// </summary>
    public partial class ThresholdLineView : ThresholdLineViewBase
    {
        public ThresholdLineView()
        {
            InitializeComponent();
            this.WhenActivated((dispo) =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(dispo);

                this.OneWayBind(ViewModel,
                        vm => vm.Zone.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv,
                        v => v.EURAbbrv.Text)
                    .DisposeWith(dispo);

                // Two-way: text typed here writes to the zone's ZoneThreshold.MMBOE_Limit, and
                // changes to that limit update the text box.
                this.Bind(ViewModel,
                        vm => vm.Zone.ZoneThreshold.MMBOE_Limit,
                        v => v.MMBOE_Value.Text)
                    .DisposeWith(dispo);
            });
        }
    }
}
