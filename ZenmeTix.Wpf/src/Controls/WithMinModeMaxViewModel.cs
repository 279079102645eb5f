/*
 * Wraps min/mode/max distribution parameters for the views and adds two commands. One copies the
 * shared distribution view model's P99 into Minimum, and the other copies its P01 into Maximum.
 * Both commands can execute only while that view model's Statistics differ from
 * DistributionStatistics.NaN.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;

namespace ZenmeTix.Wpf.Controls
{
    public class WithMinModeMaxViewModel : ReactiveObject, IDistributionParameterViewModel
    {
        public WithMinModeMaxViewModel(IMinModeMaxDistributionParameters parameters, IDistributionViewModel distributionViewModel)
        {
            DistributionParameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            DistributionViewModel = distributionViewModel ?? throw new ArgumentNullException(nameof(distributionViewModel));
            // Emits true whenever Statistics is not the NaN sentinel, and re-emits each time the
            // distribution view model reports a new Statistics value; this value gates both
            // commands.
            var isStatisticsNull = this.WhenAnyValue(x => x.DistributionViewModel.Statistics).Select(x => x != DistributionStatistics.NaN);
            // A NaN P99 writes NaN into Minimum here, unlike the AbsoluteMinimum fallback in
            // WithMeanAndPercentileRatioViewModel; otherwise P99 is clamped from below by
            // AbsoluteMinimum.
            SetMinimumToP99 = ReactiveCommand.Create(() =>
                    DistributionParameters.Minimum = double.IsNaN(DistributionViewModel.Statistics.P99)
                        ? double.NaN
                        : DistributionViewModel.Statistics.P99.Clamp(DistributionParameters.AbsoluteMinimum, double.MaxValue), isStatisticsNull);
            SetMaximumToP01 = ReactiveCommand.Create(() =>
                    DistributionParameters.Maximum = double.IsNaN(DistributionViewModel.Statistics.P01)
                        ? double.NaN
                        : DistributionViewModel.Statistics.P01.Clamp(double.MinValue, DistributionParameters.AbsoluteMaximum), isStatisticsNull);
        }

        public IMinModeMaxDistributionParameters DistributionParameters { get; }
        IDistributionParameters IDistributionParameterViewModel.DistributionParameters => DistributionParameters;

        public IDistributionViewModel DistributionViewModel { get; }
        /// <summary>Mutates <see cref="DistributionParameters"/>' Minimum property, setting it to the P99 of the distribution.</summary>
        public ReactiveCommand<Unit,double> SetMinimumToP99 { get; }
        /// <summary>Mutates <see cref="DistributionParameters"/>' Maximum property, setting it to the P01 of the distribution.</summary>
        public ReactiveCommand<Unit,double> SetMaximumToP01 { get; }

        /// <summary>
        /// Passes the parameters' change stream through unfiltered, since this type never
        /// suppresses notifications.
        /// </summary>
        public IObservable<System.Reactive.EventPattern<System.ComponentModel.PropertyChangedEventArgs>> ParametersChanged => DistributionParameters.Changed();
    }
}
