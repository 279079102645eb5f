/*
 * Edits the lower and upper limits of a distribution whose base parameters are a P01. Commands set
 * each limit from an absolute bound, from infinity, or from a percentile of the unlimited base
 * distribution. When BaseParameters or any of its properties change, a new distribution is built
 * and pushed into a private distribution view model. That view model's statistics feed
 * BaseDistributionStatistics and the percentile commands. ParametersChanged merges limit and base
 * changes raised while notifications are enabled, plus one event each time the combined command
 * runs.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using static ZenmeTix.MonteCarlo.Distributions.LognormalParameters;
using static ZenmeTix.MonteCarlo.Distributions.LognormalParameters.WithPercentileAndPercentileRatio;
using ZenmeTix.Utility;
using MathNet.Numerics.Distributions;
using ReactiveUI;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls
{
    public class WithP01AndPercentileRatioViewModel
        : ReactiveObject
            , IDistributionParameterViewModel
    {
        public WithP01AndPercentileRatioViewModel(ILimitingContinuousDistributionParameters distributionParameters
            , IDistributionViewModel distributionViewModel
            , IDistributionFactory distributionFactory = null
            , Func<Random> randomSourceProvider = null)
        {
            DistributionParameters = distributionParameters ?? throw new ArgumentNullException(nameof(distributionParameters));
            // A parameters object that does not implement IHasBaseDistributionParameters fails the
            // cast with InvalidCastException. A base distribution that is not a P01 throws
            // ArgumentNullException.
            BaseParameters = ((IHasBaseDistributionParameters)distributionParameters).BaseDistribution as P01 ?? throw new ArgumentNullException(nameof(IHasBaseDistributionParameters.BaseDistribution));
            DistributionViewModel = distributionViewModel ?? throw new ArgumentNullException(nameof(distributionViewModel));

            // The caller's factory is used first, then the current Monte Carlo factory, then the
            // default factory.
            distributionFactory = distributionFactory ?? ZenmeTixApp.CurrentMonteCarlo.DistributionFactory ?? DistributionFactory.Default;
            // Each call makes a new source with the same fixed seed, so every rebuilt distribution
            // starts from the same random sequence.
            randomSourceProvider = randomSourceProvider ?? (() => new MathNet.Numerics.Random.SystemRandomSource(24601));

            // StartWith builds the first distribution straight away, and each property change
            // rebuilds it and invalidates its statistics. Switch drops the subscription to a
            // previous parameters object, although this getter-only property emits only once here.
            this.WhenAnyValue(x => x.BaseParameters).Select(x => x.Changed().Select(_ => x).StartWith(x)).Switch().ToUnit()
                .Do(_ => _unlimitedDistributionViewModel.Distribution = distributionFactory.CreateDistribution<IContinuousDistribution>(BaseParameters, randomSourceProvider()))
                .InvokeCommand(_unlimitedDistributionViewModel, x => x.Invalidate);

            // BaseDistributionStatistics mirrors whatever statistics the private view model
            // publishes after each invalidation.
            _unlimitedDistributionViewModel.WhenAnyValue(x => x.Statistics).ToProperty(this, x => x.BaseDistributionStatistics, out _BaseDistributionStatistics);

            // Each single-limit command returns the limit read back after it is set, so
            // subscribers see the value the parameters object holds.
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

            // Both limits change inside one suppression scope, so ParametersChanged emits nothing
            // for either assignment, and emits once when the command has run.
            SetMinToP99AndMaxToP01 = ReactiveCommand.Create(() =>
            {
                using (SuppressChangeNotifications())
                {
                    setMinimumToP99();
                    setMaximumToP01();
                }
            });

            // Unlike the other maximum commands, this one does not bound the value by
            // AbsoluteMaximum.
            SetMaximumToInfinity = ReactiveCommand.Create(() => DistributionParameters.Maximum = double.PositiveInfinity);
        }

        private void setMinimumToP99()
        {
            // A NaN percentile falls back to the absolute minimum. Otherwise the clamp's upper
            // bound is double.MaxValue, so only the absolute minimum constrains the result. For
            // example, a P99 of -3 with an absolute minimum of 0 gives 0.
            DistributionParameters.Minimum = double.IsNaN(_unlimitedDistributionViewModel.Statistics.P99)
                ? DistributionParameters.AbsoluteMinimum
                : _unlimitedDistributionViewModel.Statistics.P99.Clamp(DistributionParameters.AbsoluteMinimum, double.MaxValue);
        }

        private void setMaximumToP01()
        {
            // This mirrors the minimum case. A NaN falls back to the absolute maximum, and a P01
            // of 120 with an absolute maximum of 100 gives 100.
            DistributionParameters.Maximum = double.IsNaN(_unlimitedDistributionViewModel.Statistics.P01)
                ? DistributionParameters.AbsoluteMaximum
                : _unlimitedDistributionViewModel.Statistics.P01.Clamp(double.MinValue, DistributionParameters.AbsoluteMaximum);
        }

        /// <summary>
        /// Created with no distribution; the base-parameters pipeline in the constructor assigns
        /// one and invalidates it.
        /// </summary>
        private readonly IDistributionViewModel _unlimitedDistributionViewModel
            = new DistributionViewModel(null);

        public ILimitingContinuousDistributionParameters DistributionParameters { get; }

        IDistributionParameters IDistributionParameterViewModel.DistributionParameters { get => DistributionParameters; }

        public P01 BaseParameters { get; }

        public IDistributionViewModel DistributionViewModel { get; }

        public ReactiveCommand<Unit, double> SetMinimumToP100 { get; }

        public ReactiveCommand<Unit, double> SetMinimumToP99 { get; }

        public ReactiveCommand<Unit, double> SetMaximumToP01 { get; }

        public ReactiveCommand<Unit, double> SetMaximumToP00 { get; }

        public ReactiveCommand<Unit, double> SetMaximumToInfinity { get; }

        public ReactiveCommand<Unit, Unit> SetMinToP99AndMaxToP01 { get; }

        private readonly ObservableAsPropertyHelper<DistributionStatistics> _BaseDistributionStatistics;

        public DistributionStatistics BaseDistributionStatistics { get => _BaseDistributionStatistics.Value; }

        /// <summary>
        /// Changes on either the limits or the base parameters, dropped while notifications are
        /// suppressed on this object; the combined limit command reports its changes once, after
        /// it has run.
        /// </summary>
        public IObservable<System.Reactive.EventPattern<PropertyChangedEventArgs>> ParametersChanged
            => DistributionParameters.Changed().Where(_ => AreChangeNotificationsEnabled())
            .Merge(BaseParameters.Changed().Where(_ => AreChangeNotificationsEnabled()))
            .Merge(SetMinToP99AndMaxToP01.Select(_ => new System.Reactive.EventPattern<PropertyChangedEventArgs>(DistributionParameters, new PropertyChangedEventArgs(string.Empty))));
    }
}
