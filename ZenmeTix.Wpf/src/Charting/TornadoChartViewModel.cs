/*
 * Turns a set of TornadoBar statistics into the two stacked OxyPlot bar series that TornadoChart
 * draws. The input bars live in ZenmeTixSeries, and RebuildSeries rebuilds everything whenever
 * that collection or BarLimit changes. The single bar flagged IsParent supplies the mean and the
 * last row; the others become high-side and low-side items stored as offsets from that mean. A
 * rebuild ends by incrementing ShouldUpdateView, the counter the view watches to redraw, and
 * changes to XAxisMax or XAxisMin bump the same counter. TornadoBar is a reactive holder for one
 * input's percentiles, title and display settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ZenmeTix.MonteCarlo;
using OxyPlot;
using OxyPlot.Wpf;
using ReactiveUI.Legacy;
using ZenmeTix.Wpf.Converters;
using System.Windows.Input;
using System.Windows;
using Newtonsoft.Json;
using ZenmeTix.Extensions;
using Axis = OxyPlot.Wpf.Axis;
using LinearAxis = OxyPlot.Wpf.LinearAxis;

namespace ZenmeTix.Wpf.Charting
{
    public class
        TornadoChartViewModel : ReactiveObject, IChartViewModel 
    {
        string _Title;

        public string Title
        {
            get => _Title;
            set => this.RaiseAndSetIfChanged(ref _Title, value);
        }

        string _ParentName;

        public string ParentName
        {
            get => _ParentName;
            set => this.RaiseAndSetIfChanged(ref _ParentName, value);
        }

        /// <summary>
        /// Holds the title of the last parent bar passed through convertToBarItem. RebuildSeries
        /// appends it to every non-parent description.
        /// </summary>
        string ParentTitle { get; set; }

        bool _IsNoteVisible;

        public bool IsNoteVisible
        {
            get => _IsNoteVisible;
            set => this.RaiseAndSetIfChanged(ref _IsNoteVisible, value);
        }

        bool _IsActive;

        public bool IsActive
        {
            get => _IsActive;
            set => this.RaiseAndSetIfChanged(ref _IsActive, value);
        }

        string _XAxisTitle;
        public string XAxisTitle { get => _XAxisTitle;
            set => this.RaiseAndSetIfChanged(ref _XAxisTitle, value); }

        double _Mean;
        public double Mean {
            get => _Mean;
            set => this.RaiseAndSetIfChanged(ref _Mean, value);
        }

        /// <summary>
        /// Works as a change signal rather than as state: the view redraws whenever it changes, so
        /// writers only increment it.
        /// </summary>
        int _ShouldUpdateView = 0;
        public int ShouldUpdateView {
            get => _ShouldUpdateView;
            set => this.RaiseAndSetIfChanged(ref _ShouldUpdateView, value);
        }

        Func<double, string> _ValueFormatter;
        public Func<double, string> ValueFormatter
        {
            get => _ValueFormatter;
            set => this.RaiseAndSetIfChanged(ref _ValueFormatter, value);
        }

        /// <summary>
        /// Zero here and in XAxisMin means no explicit bound, and the view leaves that end of the
        /// axis to auto-range.
        /// </summary>
        double _XAxisMax = 0;
        public double XAxisMax
        {
            get => _XAxisMax;
            set => this.RaiseAndSetIfChanged(ref _XAxisMax, value);
        }

        double _XAxisMin = 0;
        public double XAxisMin
        {
            get => _XAxisMin;
            set => this.RaiseAndSetIfChanged(ref _XAxisMin, value);
        }

        /// <summary>
        /// Once enough bars exist, this is the number of rows drawn, parent row included; see the
        /// trimming in RebuildSeries.
        /// </summary>
        int _BarLimit = 8;
        public int BarLimit
        {
            get => _BarLimit;
            set => this.RaiseAndSetIfChanged(ref _BarLimit, value);
        }

        /// <summary>
        /// Input bars; each change to this collection triggers a full rebuild of the series.
        /// </summary>
        public TornadoBarItemCollection ZenmeTixSeries { get; }

        /// <summary>
        /// The bars are rebuilt from the inputs at once, and again whenever the inputs or BarLimit
        /// change; a change of either axis bound asks the view to redraw.
        /// </summary>
        public TornadoChartViewModel(IEnumerable<TornadoBar> initialContents = null, string title = null, int barLimit = 8)
        {
            // A null argument gives an empty collection, and RebuildSeries returns at once for an
            // empty collection.
            ZenmeTixSeries = new TornadoBarItemCollection(initialContents ?? Enumerable.Empty<TornadoBar>());
            Title = title;
            BarLimit = barLimit;

            ZenmeTixSeries.CollectionChanged += (_, __) => RebuildSeries(ZenmeTixSeries);
            // WhenAnyValue emits the current BarLimit when subscribed, so this line also performs
            // the first build from the initial contents.
            this.WhenAnyValue(x => x.BarLimit).Subscribe(_ => RebuildSeries(ZenmeTixSeries));
            // Skip(1) drops the value emitted on subscribe, so only later changes to either bound
            // trigger a redraw.
            this.WhenAnyValue(x => x.XAxisMax).Skip(1).Subscribe(UpdateViewOnValueChanged);
            this.WhenAnyValue(x => x.XAxisMin).Skip(1).Subscribe(UpdateViewOnOtherValueChanged);
        }

        /// <summary>
        /// RebuildSeries replaces these with new objects instead of mutating them, which is why the
        /// view clears its plot before adding them again.
        /// </summary>
        public BarSeries HighSideSeries { get; set; }
        public BarSeries LowSideSeries { get; set; }
        public TornadoBarItem ParentHighSideBarItem { get; set; }
        public TornadoBarItem ParentLowSideBarItem { get; set; }

        ReactiveUI.Legacy.ReactiveList<TornadoBarItem> _HighSideBarItems;

        /// <summary>
        /// After a rebuild, holds the kept non-parent items with the parent last. The view reads it
        /// for category labels and to check whether there is anything to draw.
        /// </summary>
        public ReactiveUI.Legacy.ReactiveList<TornadoBarItem> HighSideBarItems { get => _HighSideBarItems;
            set => this.RaiseAndSetIfChanged(ref _HighSideBarItems, value);
        }

        ReactiveUI.Legacy.ReactiveList<TornadoBarItem> _LowSideBarItems;
        public ReactiveUI.Legacy.ReactiveList<TornadoBarItem> LowSideBarItems
        {
            get => _LowSideBarItems;
            set => this.RaiseAndSetIfChanged(ref _LowSideBarItems, value);
        }

        /// <summary>
        /// Builds one side of a bar. The high side starts with P10 as its Value and the low side
        /// with P90 negated; RebuildSeries later overwrites Value with a mean-relative offset.
        /// Converting a parent also records its title in ParentTitle.
        /// </summary>
        TornadoBarItem convertToBarItem(TornadoBar zenmetixTornado, bool isHighSide)
        {
            var chartBarItem = new TornadoBarItem();
            if (zenmetixTornado.IsParent)
            {
                chartBarItem.IsParent = true;
                ParentTitle = zenmetixTornado.Title;
            }
            else
            {
                chartBarItem.IsParent = false;
            }

            chartBarItem.Title = zenmetixTornado.Title;

            // A parent gets "Simulated X". Other bars get "X's Ranged ", which RebuildSeries
            // completes by appending the parent title, for example "Price's Ranged NPV".
            chartBarItem.Discription = chartBarItem.IsParent?"Simulated "+ zenmetixTornado.Title : zenmetixTornado.Title+"'s Ranged ";
            if (isHighSide)
                chartBarItem.Value = zenmetixTornado.PercentileValues.P10;
            else
                chartBarItem.Value = zenmetixTornado.PercentileValues.P90 *-1;

          
            
            // Converts the WPF color to an OxyColor through its string form. MarkerColor, not the
            // Color observable, decides the bar color.
            chartBarItem.Color = OxyColor.Parse(zenmetixTornado.MarkerColor.ToString());
            return chartBarItem;
        }

        /// <summary>
        /// Rescales v by the ratio of the parent mean (the Mean property) to this bar's own mean:
        /// with Mean 100, bar mean 50 and v 60 the result is 120. A bar mean of zero gives an
        /// infinite or NaN result.
        /// </summary>
        double calculateBarValue(double v, double mean)
        {
            return Mean / mean * v;
        }


        /// <summary>
        /// This handler and the next only bump the counter, so the view redraws with the new axis
        /// bounds.
        /// </summary>
        void UpdateViewOnValueChanged(double value)
        {
            ShouldUpdateView++;
        }

        void UpdateViewOnOtherValueChanged(double value)
        {
            ShouldUpdateView++;
        }

        /// <summary>
        /// Creates fresh series and item lists, converts the parent into the last row, turns each
        /// other bar that has a P01 or P99 into a high/low pair, trims to BarLimit and then signals
        /// the view.
        /// </summary>
        void RebuildSeries(TornadoBarItemCollection collection)
        {
            // An empty input leaves the previous series and lists untouched.
            if(ZenmeTixSeries.Count == 0)
                return;
            HighSideSeries = new BarSeries();
            LowSideSeries = new BarSeries();
            HighSideBarItems = new ReactiveUI.Legacy.ReactiveList<TornadoBarItem>();
            LowSideBarItems = new ReactiveUI.Legacy.ReactiveList<TornadoBarItem>();

            HighSideSeries.IsStacked = true;
            LowSideSeries.IsStacked = true;

            HighSideSeries.MaxWidth = 15;
            LowSideSeries.MaxWidth = 15;

            // The placeholders name TornadoBarItem properties. The low-side string swaps
            // AbsolutePValue and AbsoluteOppositePValue, so both halves of a row show the same low
            // and high values in the same order.
            HighSideSeries.TrackerFormatString = "{Discription}"
                                                 + Environment.NewLine +
                                                 "{PLowValueString} = {AbsoluteOppositePValue:N0}" + Environment.NewLine +
                                                 "{PHighValueString} = {AbsolutePValue:N0}" + Environment.NewLine +
                                        "P10:P90 = {P10P90ratio:N2}";

            LowSideSeries.TrackerFormatString = "{Discription}"
                                                 + Environment.NewLine +
                 "{PLowValueString} = {AbsolutePValue:N0}" + Environment.NewLine +
                 "{PHighValueString} = {AbsoluteOppositePValue:N0}" + Environment.NewLine +
            "P10:P90 = {P10P90ratio:N2}";


            HighSideBarItems.Clear();
            LowSideBarItems.Clear();
            HighSideSeries.Items.Clear();
            LowSideSeries.Items.Clear();
            // Without a parent the method stops here with empty lists and no counter bump, so the
            // view's empty check skips drawing.
            var parent = ZenmeTixSeries.FirstOrDefault(f => f.IsParent);
            if (parent == null)
                return;
            // The parent mean is the base for every bar: it becomes both series' BaseValue, the
            // gridline on the x axis and the scale target in calculateBarValue.
            Mean = parent.PercentileValues.Mean;
            ParentHighSideBarItem = convertToBarItem(parent, true);
            ParentLowSideBarItem = convertToBarItem(parent, false);
            // Example: Mean 100, P10 130 and P90 70 give Pvalues 130 and -70, Values 30 and -30,
            // and a Delta of 60 on both items.
            ParentHighSideBarItem.Pvalue = parent.PercentileValues.P10;
            ParentLowSideBarItem.Pvalue = parent.PercentileValues.P90 * -1;
            ParentHighSideBarItem.OppositePvalue = ParentLowSideBarItem.Pvalue;
            ParentLowSideBarItem.OppositePvalue = ParentHighSideBarItem.Pvalue;
            ParentHighSideBarItem.Value = ParentHighSideBarItem.Pvalue - Mean;

            // Abs removes the sign given to the low-side Pvalue, so for a positive P90 the low
            // Value is P90 minus Mean.
            ParentLowSideBarItem.Value = (Mean - System.Math.Abs(ParentLowSideBarItem.Pvalue)) * -1;
            ParentHighSideBarItem.Color = OxyColor.FromRgb(0, 0, 0);
            ParentLowSideBarItem.Color = OxyColor.FromRgb(0, 0, 0);
            ParentHighSideBarItem.Delta = ParentHighSideBarItem.Value - ParentLowSideBarItem.Value;
            ParentLowSideBarItem.Delta = ParentHighSideBarItem.Value - ParentLowSideBarItem.Value;
            ParentHighSideBarItem.P10P90ratio = parent.PercentileValues.P10P90Ratio;
            ParentLowSideBarItem.P10P90ratio = parent.PercentileValues.P10P90Ratio;
            HighSideSeries.BaseValue = Mean;
            LowSideSeries.BaseValue = Mean;
            foreach (var zenmetixTornadoBar in ZenmeTixSeries)
                if (!zenmetixTornadoBar.IsParent)
                {
                    // Bars whose P01 and P99 are both zero are left out entirely.
                    if (zenmetixTornadoBar.PercentileValues.P01 != 0 || zenmetixTornadoBar.PercentileValues.P99 != 0)
                    {
                        TornadoBarItem chartHighBarItem = convertToBarItem(zenmetixTornadoBar, true);
                        TornadoBarItem chartLowBarItem = convertToBarItem(zenmetixTornadoBar, false);
                        // Both sides are first rescaled to the parent mean: Mean 100, bar mean 50,
                        // P10 60 and P90 40 give Pvalues 120 and -80.
                        chartHighBarItem.Pvalue = calculateBarValue(chartHighBarItem.Value, zenmetixTornadoBar.PercentileValues.Mean);
                        chartLowBarItem.Pvalue = calculateBarValue(chartLowBarItem.Value, zenmetixTornadoBar.PercentileValues.Mean);
                        chartHighBarItem.OppositePvalue = chartLowBarItem.Pvalue;
                        chartLowBarItem.OppositePvalue = chartHighBarItem.Pvalue;
                        //check for blank tornado bars
                        if (chartHighBarItem.Pvalue != -chartLowBarItem.Pvalue)
                        {
                            // Continuing the example, the Values become 20 and -20 and the shared
                            // Delta is 40.
                            chartHighBarItem.Value = chartHighBarItem.Pvalue - Mean;
                            chartLowBarItem.Value = (Mean - System.Math.Abs(chartLowBarItem.Pvalue)) * -1;

                        }
                        else
                        {
                            // The two Pvalues are equal in size only when the scaled P10 and P90
                            // coincide, so the row gets zero length on both sides.
                            chartHighBarItem.Value = 0;
                            chartLowBarItem.Value = 0;
                          
                        }

                         var delta = chartHighBarItem.Value - chartLowBarItem.Value;
                        chartHighBarItem.Delta = delta;
                        chartLowBarItem.Delta = delta;
                        chartHighBarItem.P10P90ratio = zenmetixTornadoBar.PercentileValues.P10P90Ratio;
                        chartLowBarItem.P10P90ratio = zenmetixTornadoBar.PercentileValues.P10P90Ratio;
                        HighSideBarItems.Add(chartHighBarItem);
                        LowSideBarItems.Add(chartLowBarItem);
                        
                    }
                }

            //add parent title to discription
            foreach (var item in HighSideBarItems)
            {
                // ParentTitle was set when the parent was converted above. The parent items are
                // added only after these loops, so their own descriptions stay unchanged.
                item.Discription += ParentTitle;
               
            }
            foreach (var item in LowSideBarItems)
            {
                item.Discription += ParentTitle;
            }

           // Trimming keeps BarLimit - 1 bars, so the parent added later brings the total to
           // BarLimit rows. With 10 bars and a limit of 8, overFLowCount is 2; the loop removes
           // items while the counter is 2, 1 and 0, dropping the three lowest P10P90ratio bars and
           // keeping 7. Below the limit, -1 keeps every bar.
           var overFLowCount = HighSideBarItems.Count >= BarLimit ? HighSideBarItems.Count - BarLimit : -1;
            // The sorted ToList snapshot allows removal from HighSideBarItems during the loop.
            // Kept items go into the series in ascending ratio order, the same order the view uses
            // for its labels.
            foreach (var barItem in HighSideBarItems.OrderBy(x => x.P10P90ratio).ToList())
            {
                if (overFLowCount < 0) HighSideSeries.Items.Add(barItem);
                else
                {
                    HighSideBarItems.Remove(barItem);
                    overFLowCount--;

                }
            }
            // Both lists were filled in the same order with the same ratios, so the same bars
            // survive on each side.
            overFLowCount = LowSideBarItems.Count >= BarLimit ? LowSideBarItems.Count - BarLimit : -1;
            foreach (var barItem in LowSideBarItems.OrderBy(x => x.P10P90ratio).ToList())
            {
                if (overFLowCount < 0) LowSideSeries.Items.Add(barItem);
                else
                {
                    LowSideBarItems.Remove(barItem);
                    overFLowCount--;

                }
            }
            // Appending the parent last to both lists and both series makes it the final category,
            // which the view also labels last.
            HighSideBarItems.Add(ParentHighSideBarItem);
            LowSideBarItems.Add(ParentLowSideBarItem);
            HighSideSeries.Items.Add(ParentHighSideBarItem);

            LowSideSeries.Items.Add(ParentLowSideBarItem);
            // Signals the view to redraw with the new series.
            ShouldUpdateView++;
        }
    }

    /// <summary>
    /// One input row: a title, its distribution percentiles and display settings, each raising
    /// change notifications.
    /// </summary>
    public class TornadoBar : ReactiveObject
    {
        private readonly Func<double, double> _transform;

        string _Title;
        bool _IsEnabled;
        bool _IsParent;
        DistributionStatistics _PercentileValues;
        UnitOfMeasurement _UnitOfMeasurement;
        MarkerType _MarkerType;
        double _MarkerSize;
        /// <summary>
        /// Starts as white. convertToBarItem turns MarkerColor into the bar color, so a non-parent
        /// bar whose MarkerColor is never set is drawn white.
        /// </summary>
        Color _MarkerColor = Colors.White;
        double _MarkerStrokeThickness;
        string _TrackerFormatString;
        IObservable<Color> _Color;
        IObservable<Color> _MarkerStroke;

        public TornadoBar(DistributionStatistics statistics, string title = null, bool calculateBaseValue = false,
            Func<double, double> transform = null)
        {
            _transform = transform;
            PercentileValues = statistics;

            Title = title;
            IsEnabled = true;

            // Color is still null at this point, so every new bar gets an observable that starts
            // with black. It then maps each non-null Title through FuzzyKeyToBrushConverter to a
            // brush and emits that brush's Color.
            if (Color == null)
                Color = this.WhenAnyValue(x => x.Title)
                    .WhereNotNull()
                    .Select(x => FuzzyKeyToBrushConverter.Instance.Convert(x))
                    .Select(x => x.Color)
                    .StartWith(Colors.Black);
        }

        public string Title
        {
            get => _Title;
            set => this.RaiseAndSetIfChanged(ref _Title, value);
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            set => this.RaiseAndSetIfChanged(ref _IsEnabled, value);
        }

        public bool IsParent
        {
            get => _IsParent;
            set => this.RaiseAndSetIfChanged(ref _IsParent, value);
        }

        /// <summary>
        /// Gives the P01-to-P99 range as a positive number; for example P01 20 and P99 80 give 60.
        /// It is computed on each read and raises no change notification.
        /// </summary>
        public double Delta
        {
            get => System.Math.Abs(PercentileValues.P01 - PercentileValues.P99);
        }

        public DistributionStatistics PercentileValues
        {
            get => _PercentileValues;
            set => this.RaiseAndSetIfChanged(ref _PercentileValues, value);
        }

        public UnitOfMeasurement UnitOfMeasurement
        {
            get => _UnitOfMeasurement;
            set => this.RaiseAndSetIfChanged(ref _UnitOfMeasurement, value);
        }

        public MarkerType MarkerType
        {
            get => _MarkerType;
            set => this.RaiseAndSetIfChanged(ref _MarkerType, value);
        }

        public double MarkerSize
        {
            get => _MarkerSize;
            set => this.RaiseAndSetIfChanged(ref _MarkerSize, value);
        }

        public Color MarkerColor
        {
            get => _MarkerColor;
            set => this.RaiseAndSetIfChanged(ref _MarkerColor, value);
        }

        public double MarkerStrokeThickness
        {
            get => _MarkerStrokeThickness;
            set => this.RaiseAndSetIfChanged(ref _MarkerStrokeThickness, value);
        }

        public string TrackerFormatString
        {
            get => _TrackerFormatString;
            set => this.RaiseAndSetIfChanged(ref _TrackerFormatString, value);
        }

        public object Key { get; set; }

        /// <summary>
        /// Observables are not serialized: JsonIgnore keeps Json.NET from writing or reading this
        /// property or MarkerStroke.
        /// </summary>
        [JsonIgnore]
        public IObservable<Color> Color
        {
            get => _Color;
            set => this.RaiseAndSetIfChanged(ref _Color, value);
        }

        [JsonIgnore]
        public IObservable<Color> MarkerStroke
        {
            get => _MarkerStroke;
            set => this.RaiseAndSetIfChanged(ref _MarkerStroke, value);
        }
    }
}
