/*
 * Hosts the cumulative probability stacked column chart. On activation it binds the view model as
 * DataContext, copies the chart's current renderable series into a list and subscribes to non-null
 * DataSeries changes. The screenshot button saves this control as a PNG through UiHelpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.ZoneCombinationCharts
{
    /// <summary>
    /// Interaction logic for ZC_CumulativeProbabilityChartView.xaml
    /// </summary>
    public class ZC_CumulativeProbabilityChartViewBase : ReactiveUserControl<ZC_CumulativeProbabilityChartViewModel> { }

    public partial class ZC_CumulativeProbabilityChartView : ZC_CumulativeProbabilityChartViewBase
    {
        private List<SciChart.Charting.Visuals.RenderableSeries.IRenderableSeries> MasterStackedColumnRenderableSeries { get; set; }

        public ZC_CumulativeProbabilityChartView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // ToList copies the series present at activation, so later edits to the chart's
                // collection do not change this list.
                MasterStackedColumnRenderableSeries =  stackedColumnChart.RenderableSeries.ToList();

                // WhereNotNull skips the null the view model assigns at the start of each rebuild.
                this.WhenAnyValue(x => x.ViewModel.DataSeries)
                        .WhereNotNull()
                        .Subscribe(dataSeries =>
                        {
                        })
                        .DisposeWith(disposables);

            });

        }

        private void ScreenShot_Click(object sender, RoutedEventArgs e)
        {
            UiHelpers.SaveUIElementAsPng(this, null);
        }
    }
}
