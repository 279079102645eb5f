/*
 * Draws a horizontal stacked bar chart of each active zone's share of the prospect's aggregate
 * EUR, one bar per percent step of exceedance probability. When the view activates, the
 * constructor sets up both axes and then rebuilds the plot each time a non-null view model
 * arrives. CreateBarSeries reads the stored trials, sorts the successful ones from largest to
 * smallest aggregate EUR, samples about one trial per percent, and returns one stacked series per
 * active zone. Each bar segment is a StackedBarItem that carries the trial label, the prospect
 * total and a per-zone breakdown for the tracker popup. Legend entries are rebuilt from the
 * resulting series, and a toggle shows or hides the legend.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Charting;
using OxyPlot;
using OxyPlot.Wpf;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#nullable enable

namespace ZenmeTix.Volumetrics.Wpf.Views.Charts
{
    /// <summary>
    /// Bar segment whose extra properties are read by name through the series' tracker format
    /// string: Discription, Total and GetNameAndTotalStrings.
    /// </summary>
    public class StackedBarItem : OxyPlot.Series.BarItem
    {
        public double Total { get; set; }
        public int Pvalue { get; set; }
        public string? Discription { get; set; }
        public List<string> NameAndTotalStrings { get; set; } = new List<string>();

        /// <summary>
        /// Puts a newline after every line, including the last; an empty list gives an empty
        /// string.
        /// </summary>
        public string GetNameAndTotalStrings
        {
            get
            {
                string temp = "";
                foreach (string s in NameAndTotalStrings)
                {
                    temp += s + Environment.NewLine;
                }
                return temp;
            }
        }
    }
    /// <inheritdoc/>
    public class StackedHorizontalBarChartBase : ReactiveUserControl<ResultsViewModel> {}

    /// <summary>
    /// Interaction logic for StackedHorizontalBarChart.xaml
    /// </summary>
    public partial class StackedHorizontalBarChart : StackedHorizontalBarChartBase
    {
        /// <summary>
        /// Static, so rebuilds from all chart instances are serialized against each other, not only
        /// within one control.
        /// </summary>
        private static readonly object LockObj = new object();

        public List<LegendItemViewModel> LegendItems { get; set; } = new();

        public StackedHorizontalBarChart()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                this.CategoryAxis.GapWidth = 0;

                this.CategoryAxis.Position = OxyPlot.Axes.AxisPosition.Left;
                this.CategoryAxis.Title = "Cumulative Probability of Exceeding";
                this.CategoryAxis.MinorStep = 5;
                this.CategoryAxis.MajorStep = 20;
                this.CategoryAxis.TickStyle = OxyPlot.Axes.TickStyle.Inside;
                // Category positions stand for percents, so position 20 becomes 0.20 and is shown
                // as 20 percent.
                this.CategoryAxis.LabelFormatter = (y) => (y / 100).ToString("P0");
                // The visible range starts at category 1; category 0 only repeats category 1's
                // item, which is copied over at the end of CreateBarSeries.
                this.CategoryAxis.Minimum = 1;

                this.LinearAxis.AbsoluteMinimum = 0;
                this.LinearAxis.MaximumPadding = 0.06;
                this.LinearAxis.MinimumPadding = 0;
                this.LinearAxis.Position = OxyPlot.Axes.AxisPosition.Bottom;
                // Reads ViewModel directly, so a view model with a prospect must already be set
                // when the view activates, or this line throws.
                this.LinearAxis.Title = "Prospect Aggregate EUR [" + ViewModel.Prospect.Config.ProspectUnits.EquivalentUnitStringAbrv + "]";

                this.ThePlot.Title = "Zone Contributions to Prospect Aggregate EUR";
                this.ThePlot.TitleHorizontalAlignment = TitleHorizontalAlignment.CenteredWithinView;

                this.WhenAnyValue(x => x.ViewModel)
                    .WhereNotNull()
                    .Subscribe(_ =>
                    {
                        lock (LockObj)
                        {
                            this.CategoryAxis.Labels.Clear();
                            this.ThePlot.Series.Clear();
                            // A fresh list is assigned to ItemsSource below, since a List raises
                            // no change notifications the legend could follow.
                            LegendItems = new List<LegendItemViewModel>();
                            foreach (var series in CreateBarSeries())
                            {
                                this.ThePlot.Series.Add(series);
                            }

                            // Builds one legend entry per plot series, in plot order, after all
                            // series are added.
                            foreach (Series series in this.ThePlot.Series)
                            {
                                LegendItems.Add(new LegendItemViewModel(series));
                            }

                            this.Legend.ItemsSource = LegendItems;
                        }
                    });

                //binding legend visibility to the toggle
                this.WhenAnyValue(view => view.IsLegendEnabledToggle.IsChecked)
                    .Where(maybeEnabled => maybeEnabled != null)
                    .Select(enabled => enabled.Value ? Visibility.Visible : Visibility.Collapsed)
                    .BindTo(this, view => view.LegendContainer.Visibility)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Returns one stacked series per active zone with 101 items each, or an empty list when
        /// there are too few trials or any step throws.
        /// </summary>
        private List<BarSeries> CreateBarSeries()
        {
            var bars = new List<BarSeries>();

            // Drops the first stored trial before sorting.
            List<IProspectResult> trialResults = ViewModel.UnfilteredTrialDataStorage.GetTrialData(ViewModel.Prospect, x => x.Results).Skip(1).OrderBy(r => r.Resources.HCEquivalentEUR).ToList();

            // `null == false` is false, so trials with null Notes are dropped as well as "LocFail"
            // ones. The descending sort puts the largest total at index 0, so a low index means a
            // low chance of exceeding.
            List<IProspectResult> filteredResults = trialResults.Where(x => x.GeologicOutcome.IsSuccessful && x.GeologicOutcome.Notes?.Contains("LocFail") == false).OrderByDescending(r => r.Resources.HCEquivalentEUR).ToList();

            List<double> vals = filteredResults.Select(x => x.Resources.HCEquivalentEUR).ToList();

            // More than 100 trials are needed so that point below is at least 1.
            if (filteredResults.Count() <= 100) { return bars; }

            try
            {
                foreach (var zone in ViewModel.Prospect.Data.Zones.Where(i => i.IsActive))
                {
                    BarSeries series = new BarSeries();

                    series.IsStacked = (true);
                    series.Title = zone.Name;
                    // A ColorHex that won't parse throws, and the catch then returns no series.
                    series.FillColor = (Color)ColorConverter.ConvertFromString(zone.ColorHex);
                    // The zone Guid is stored as text and parsed back below to find each zone's
                    // result.
                    series.Tag = zone.Guid.ToString();
                    series.TrackerFormatString = "{Discription}" + Environment.NewLine + "P{1:N0} " + Environment.NewLine + "Prospect Total: {Total:N1}" + Environment.NewLine + "{GetNameAndTotalStrings}";
                    bars.Add(series);
                }

                // Example: with 1000 trials point is 10, so categories 0 to 99 take trials 0, 10,
                // ..., 990.
                int point = filteredResults.Count() / 100;
                int start = 0;
                // Items use CategoryIndex -1, so they are placed by their order; each series must
                // get exactly one item per pass, which is why a zero item is added for failed
                // zones.
                for (int i = 0; i <= 100; i++)
                {

                    // j runs over the trial's zone results but indexes bars (one per active zone),
                    // so extra zone results throw and end in the empty list.
                    for (int j = 0; j < filteredResults[start].ZoneResults.Count; j++)
                    {
                        if (filteredResults[start].ZoneResults[new Guid(bars[j].Tag.ToString())].GeologicOutcome.IsSuccessful)
                        {

                            double value = filteredResults[start].ZoneResults[new Guid(bars[j].Tag.ToString())].Resources.HCEquivalentEUR;
                            var item = new StackedBarItem { Value = value, CategoryIndex = -1 };
                            item.Total = filteredResults[start].Resources.HCEquivalentEUR;
                            item.Discription = "Trial: " + filteredResults[start].PseudoTrialNumber;

                            // Stops at the first unsuccessful zone, so zones listed after it are
                            // left out of the popup even if they succeeded.
                            foreach (var res in filteredResults[start].ZoneResults)
                            {
                                if (!res.GeologicOutcome.IsSuccessful) { break; }
                                // Names come from the app's currently active prospect by
                                // SourceUid, not from ViewModel.Prospect.
                                string name = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active.Data.Zones[res.SourceUid].Name;
                                item.NameAndTotalStrings.Add(name + ": " + res.Resources.HCEquivalentEUR.ToString("N1"));
                            }

                            bars[j].Items.Add(item);

                        }
                        else
                        {
                            // Zero height keeps this zone's items aligned by category with the
                            // other series.
                            var vm = new StackedBarItem { Value = 0, CategoryIndex = -1 };
                            bars[j].Items.Add(vm);
                        }
                    }

                    start += point;

                    // Example: with 1000 trials, start reaches 1000 after pass 99 and steps back
                    // to 999, so category 100 shows the smallest trial. With 250 trials (point 2),
                    // it shows index 200.
                    if (start == filteredResults.Count()) { start--; }
                }

                foreach (BarSeries series in bars)
                {
                    // Replaces the largest-trial item at category 0 with category 1's item in
                    // every series.
                    series.Items[0] = series.Items[1];
                }
            }
            catch (Exception)
            {
                // Any exception gives an empty chart, not a partial one.
                return new List<BarSeries>();
            }
            return bars;
        }
    }

    /// <inheritdoc/>
    public class StackedHorizontalBarChartViewModel
    {
        public StackedHorizontalBarChartViewModel() {}
    }
}
