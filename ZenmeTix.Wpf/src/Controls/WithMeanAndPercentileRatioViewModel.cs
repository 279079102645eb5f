/*
 * Exposes a limited continuous distribution whose base is set by mean and percentile ratio, and
 * keeps a private, unlimited copy of that base for reference statistics. Each time the base
 * parameters change, the factory rebuilds the unlimited distribution from BaseParameters alone and
 * the private view model is invalidated; its Statistics then flow into BaseDistributionStatistics.
 * Commands move Minimum or Maximum to the absolute bounds, to the unlimited distribution's P99 or
 * P01, or to infinity. ParametersChanged merges both parameter streams, gated by the suppression
 * state.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;

namespace ZenmeTix.Wpf.Controls
{
    public class WithMeanAndPercentileRatioViewModel : ReactiveObject, IDistributionParameterViewModel
    {
        private readonly ObservableAsPropertyHelper<DistributionStatistics> _BaseDistributionStatistics;
        private readonly IDistributionViewModel _unlimitedDistributionViewModel = new DistributionViewModel();

        public WithMeanAndPercentileRatioViewModel
            ( ILimitingContinuousDistributionParameters distributionParameters
            , IDistributionViewModel distributionViewModel
            , IDistributionFactory? distributionFactory = null
            , Func<System.Random>? randomSourceProvider = null
            )
        {
            DistributionParameters = distributionParameters ?? throw new ArgumentNullException(nameof(distributionParameters));
            // The as-cast yields null both when BaseDistribution is null and when it is another
            // parameter type, so either case throws here.
            BaseParameters = distributionParameters.BaseDistribution as IMeanPercentileRatioParameters ?? throw new ArgumentNullException(nameof(distributionParameters.BaseDistribution));
            DistributionViewModel = distributionViewModel ?? throw new ArgumentNullException(nameof(distributionViewModel));
            // Falls back first to the current Monte Carlo factory, then to
            // DistributionFactory.Default.
            distributionFactory ??= ZenmeTixApp.CurrentMonteCarlo.DistributionFactory ?? DistributionFactory.Default;
            // The default provider builds a new source with a fixed seed on every call, so each
            // rebuild draws from the same sequence.
            randomSourceProvider ??= () => new SystemRandomSource(24601);

            // BaseParameters is get-only, so the outer stream emits once; Switch then follows that
            // instance's Changed stream, and StartWith builds the distribution at construction. Do
            // assigns the new distribution before InvokeCommand runs Invalidate, so invalidation
            // sees the distribution just built from BaseParameters, without the Minimum and
            // Maximum limits.
            this.WhenAnyValue(x => x.BaseParameters)
                .Select(x =>
                    x.Changed()
                        .Select(_ => x)
                        .StartWith(x))
                .Switch()
                .Do(_ => _unlimitedDistributionViewModel.Distribution = distributionFactory.CreateDistribution<IContinuousDistribution>(BaseParameters, randomSourceProvider()))
                .ToUnit()
                .InvokeCommand(_unlimitedDistributionViewModel, x => x.Invalidate);

            // BaseDistributionStatistics therefore tracks the unlimited distribution, not
            // DistributionViewModel.
            _unlimitedDistributionViewModel.WhenAnyValue(x => x.Statistics)
                .ToProperty(this, x => x.BaseDistributionStatistics, out _BaseDistributionStatistics);

            SetMinimumToP100 = ReactiveCommand.Create(() =>
            {
                DistributionParameters.Minimum = DistributionParameters.AbsoluteMinimum;
                return DistributionParameters.Minimum;
            });

            SetMinimumToP99 = ReactiveCommand.Create(() =>
            {
                setMinimumToP99();
                return DistributionParameters.Minimum;
            });
            
            SetMaximumToP01 = ReactiveCommand.Create(() =>
            {
                setMaximumToP01();
                return DistributionParameters.Maximum;
            });

            SetMaximumToP00 = ReactiveCommand.Create(() =>
            {
                DistributionParameters.Maximum = DistributionParameters.AbsoluteMaximum;
                return DistributionParameters.Maximum;
            });

            SetMinToP99AndMaxToP01 = ReactiveCommand.Create(() =>
            {
                // Notifications resume when the lambda returns, before the command emits its
                // result, so ParametersChanged drops both individual edits and sees only the
                // command's single event.
                using var _ = SuppressChangeNotifications();
                setMinimumToP99();
                setMaximumToP01();
            });

            // The value of the assignment, positive infinity, becomes the command's result.
            SetMaximumToInfinity = ReactiveCommand.Create(() =>
                    DistributionParameters.Maximum = double.PositiveInfinity);
        }

        public ILimitingContinuousDistributionParameters DistributionParameters { get; }
        IDistributionParameters IDistributionParameterViewModel.DistributionParameters => DistributionParameters;

        public IMeanPercentileRatioParameters BaseParameters { get; }

        public IDistributionViewModel DistributionViewModel { get; }

        /// <summary>Mutates <see cref="DistributionParameters"/>' Minimum property, setting it to parameter's absolute minimum.</summary>
        public ReactiveCommand<Unit,double> SetMinimumToP100 { get; }
        /// <summary>Mutates <see cref="DistributionParameters"/>' Minimum property, setting it to the P99 of the unlimited base distribution.</summary>
        public ReactiveCommand<Unit,double> SetMinimumToP99 { get; }
        /// <summary>Mutates <see cref="DistributionParameters"/>' Maximum property, setting it to the P01 of the unlimited base distribution.</summary>
        public ReactiveCommand<Unit,double> SetMaximumToP01 { get; }
        /// <summary>
        /// Sets Maximum to AbsoluteMaximum and returns the value now stored.
        /// </summary>
        public ReactiveCommand<Unit, double> SetMaximumToP00 { get; }
        /// <summary>Mutates <see cref="DistributionParameters"/>' Maximum property, setting it to Positive Infinity.</summary>
        public ReactiveCommand<Unit,double> SetMaximumToInfinity { get; }

        public ReactiveCommand<Unit,Unit> SetMinToP99AndMaxToP01 { get; }

        public DistributionStatistics BaseDistributionStatistics => _BaseDistributionStatistics.Value;

        /// <summary>
        /// Filters on the current suppression state, so changes made inside SetMinToP99AndMaxToP01
        /// are not reported one by one; the command reports them once, after it has run.
        /// </summary>
        public IObservable<System.Reactive.EventPattern<System.ComponentModel.PropertyChangedEventArgs>> ParametersChanged => (
                                                        DistributionParameters.Changed().Where(_ => AreChangeNotificationsEnabled())
                                                        .Merge(BaseParameters.Changed().Where(_ => AreChangeNotificationsEnabled()))
                                                        .Merge(SetMinToP99AndMaxToP01.Select(_ => new System.Reactive.EventPattern<System.ComponentModel.PropertyChangedEventArgs>(DistributionParameters, new System.ComponentModel.PropertyChangedEventArgs(string.Empty)))));

        /// <summary>
        /// Reads the unlimited distribution's statistics, not DistributionViewModel's. A NaN P99
        /// falls back to AbsoluteMinimum; otherwise the value is clamped only from below. With
        /// AbsoluteMinimum 0, a P99 of -2 gives 0, and a P99 of 7.5 stays 7.5.
        /// </summary>
        private void setMinimumToP99()
            => DistributionParameters.Minimum = double.IsNaN(_unlimitedDistributionViewModel.Statistics.P99)
                ? DistributionParameters.AbsoluteMinimum
                : _unlimitedDistributionViewModel.Statistics.P99.Clamp(DistributionParameters.AbsoluteMinimum, double.MaxValue);
        /// <summary>
        /// Mirrors setMinimumToP99: a NaN P01 gives AbsoluteMaximum; otherwise P01 is clamped only
        /// from above, so 120 with AbsoluteMaximum 100 becomes 100.
        /// </summary>
        private void setMaximumToP01()
            => DistributionParameters.Maximum = double.IsNaN(_unlimitedDistributionViewModel.Statistics.P01)
                ? DistributionParameters.AbsoluteMaximum
                : _unlimitedDistributionViewModel.Statistics.P01.Clamp(double.MinValue, DistributionParameters.AbsoluteMaximum);
    }
}
