/*
 * Holds one row of distribution statistics for display, copied from a ResultStatisticsModel. The
 * constructor fills the descriptive fields once. It then subscribes to its own Statistics
 * property, so assigning a new statistics object later refreshes every numeric field through
 * change notifications. Assigning null restores the model's original statistics. Without a model,
 * only Mean is set, to NaN, and nothing is subscribed.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models.Options;
using static ZenmeTix.Volumetrics.Models.Zone;
using ZenmeTix.Volumetrics.Wpf.Views.Results.ResultStatistics;
using ZenmeTix.Wpf;
using ReactiveUI;
using System;
using System.Reactive.Linq;

#nullable enable
namespace ZenmeTix.Volumetrics.Wpf.Views.Controls
{
    /// <inheritdoc/>
    public class DumbStatsOneLineViewModel : ReactiveObject
    {
        // Fields
        private double _Min;
        private double _Max;
        private double _Mean;
        private double _ClippedMean;
        private double _P01;
        private double _P10;
        private double _P50;
        private double _P90;
        private double _P99;
        private double _P10P90Ratio;
        private double _PMean;
        private IDistributionStatistics? _Statistics;

        // Properties

        public string BackgroundColorHex { get; set; } = "#FAFAFA";

        public string MeanColorHex { get; set; } = "#D0E4F2";

        /// <summary>
        /// Default display format, e.g. 1234.56 is shown as "1,235" in an en-US culture; the
        /// constructor replaces it when the model gives a format.
        /// </summary>
        public Func<double, string> InstanceToViewConversion { get; set; } = (x) => x.ToString("N0");

        /// <summary>
        /// Description, ToolTip and the other plain auto-properties raise no change notification,
        /// so bindings miss later assignments to them.
        /// </summary>
        public string? Description { get; set; }

        public string? ToolTip { get; set; }

        public string? HeaderTitle { get; set; }

        /// <summary>
        /// The numeric properties raise PropertyChanged only when the new value differs from the
        /// stored one.
        /// </summary>
        public double Min { get => _Min; set => this.RaiseAndSetIfChanged(ref _Min, value); }

        public double Max { get => _Max; set => this.RaiseAndSetIfChanged(ref _Max, value); }

        public double Mean { get => _Mean; set => this.RaiseAndSetIfChanged(ref _Mean, value); }

        public double ClippedMean { get => _ClippedMean; set => this.RaiseAndSetIfChanged(ref _ClippedMean, value); }

        public double P01 { get => _P01; set => this.RaiseAndSetIfChanged(ref _P01, value); }

        public double P10 { get => _P10; set => this.RaiseAndSetIfChanged(ref _P10, value); }

        public double P50 { get => _P50; set => this.RaiseAndSetIfChanged(ref _P50, value); }

        public double P90 { get => _P90; set => this.RaiseAndSetIfChanged(ref _P90, value); }

        public double P99 { get => _P99; set => this.RaiseAndSetIfChanged(ref _P99, value); }

        public double P10P90Ratio { get => _P10P90Ratio; set => this.RaiseAndSetIfChanged(ref _P10P90Ratio, value); }

        public double PMean { get => _PMean; set => this.RaiseAndSetIfChanged(ref _PMean, value); }

        public PropertyStatus PropertyStatus { get; set; }

        public string? DistributionShape { get; set; }

        public DistributionMeanType DistributionMean { get; set; }

        public bool IsInput { get; set; }

        private bool _ShowPmean = true;
        /// <summary>
        /// Defaults to true and, unlike the plain properties, notifies bindings when changed.
        /// </summary>
        public bool ShowPmean { get => _ShowPmean; set => this.RaiseAndSetIfChanged(ref _ShowPmean, value); }

        public string? Correlations { get; set; }

        public IDistributionStatistics? Statistics { get => _Statistics; set => this.RaiseAndSetIfChanged(ref _Statistics, value); }

        public DumbStatsOneLineViewModel(ResultStatisticsModel? model = null)
        {
            // The numeric fields other than Mean stay 0, Statistics stays null and no subscription
            // is made.
            if (model is null)
            {
                Mean = double.NaN;
                return;
            }
            Statistics = model.Statistics;

            // Only an override of true forces AverageOfAll; otherwise the app-wide distribution
            // setting applies.
            if (model.MeanOverride == true)
            {
                DistributionMean = DistributionMeanType.AverageOfAll;
            }
            else
            {
                DistributionMean = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.DistributionSettings.DistributionMean;
            }

            // E.g. name "Area" and unit "acres" give "Area (acres)".
            Description = model.Name + " (" + model.Unit + ")";
            ToolTip = model.ToolTip;
            Min = model.Statistics.Minimum;
            Max = model.Statistics.Maximum;
            Mean = model.Statistics.Mean;
            ClippedMean = model.Statistics.ClippedMean;
            P01 = model.Statistics.P01;
            P10 = model.Statistics.P10;
            P50 = model.Statistics.P50;
            P90 = model.Statistics.P90;
            P99 = model.Statistics.P99;
            P10P90Ratio = model.Statistics.P10P90Ratio;
            PMean = model.Statistics.PMean;
            PropertyStatus = model.PropertyStatus;
            DistributionShape = model.DistributionShape;
            // An empty format keeps the N0 default; "N2" would show 1234.5 as "1,234.50" in an
            // en-US culture. The lambda captures model, so it reads model.NumberFormat each time
            // it is called.
            if (model.NumberFormat != "")
            {
                this.InstanceToViewConversion = x => x.ToString(model.NumberFormat);
            }
            IsInput = model.IsInput;
            Correlations = model.CorrelString;

            // WhenAnyValue emits the current value on subscribe, so this also runs once right
            // away, repeating the assignments above.
            this.WhenAnyValue(x => x.Statistics).Subscribe(stats =>
            {
                // A null Statistics falls back to the model's statistics instead of clearing the
                // fields.
                var current = stats ?? model.Statistics;
                this.Min = current.Minimum;
                this.Max = current.Maximum;
                this.Mean = current.Mean;
                this.ClippedMean = current.ClippedMean;
                this.P01 = current.P01;
                this.P10 = current.P10;
                this.P50 = current.P50;
                this.P90 = current.P90;
                this.P99 = current.P99;
                this.P10P90Ratio = current.P10P90Ratio;
                this.PMean = current.PMean;
                // These come from the model, not from stats, so new statistics leave them
                // unchanged.
                this.IsInput = model.IsInput;
                this.Correlations = model.CorrelString;
            });
        }

        private void NaNCheck(ResultStatisticsModel model)
        {
            if (Double.IsNaN(model.Statistics.Mean))
            {
                model.Statistics = new DistributionStatistics();
            }
        }
    }
}
