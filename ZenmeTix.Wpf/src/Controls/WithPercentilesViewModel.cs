using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;

using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;

using ReactiveUI;

namespace ZenmeTix.Wpf.Controls {
    /// <summary>
    /// Exposes all relevant configurations options for <see cref="IContinuousDistributionParameters"/> along with
    /// the <see cref="IDistribution"/> constructed using those parameters. 
    /// </summary>
    public class WithPercentilesViewModel : ReactiveObject, IDistributionParameterViewModel {

        /// <summary>
        /// Holds the statistics of the base distribution with no limits applied, so the percentile
        /// commands can read cut points that do not depend on the current Minimum and Maximum.
        /// </summary>
        readonly ObservableAsPropertyHelper<DistributionStatistics> _BaseDistributionStatistics;
        bool _IsNewlyProbabilistic;
        readonly ObservableAsPropertyHelper<double> _PercentileRatio;
        /// <summary>
        /// A private view model with no parameters of its own, used only to compute statistics for
        /// the unlimited base distribution.
        /// </summary>
        readonly IDistributionViewModel _unlimitedDistributionViewModel = new DistributionViewModel(null);

        /// <summary>
        /// Initializes a new instance of <see cref="WithPercentilesViewModel"/>, providing it with a 
        /// <paramref name="distributionParameters"/> instance that it will use to change while allowing
        /// it to generate an <paramref name="distributionViewModel"/> accordingly. 
        /// </summary>
        /// <param name="distributionParameters">
        /// An <see cref="ILimitingContinuousDistributionParameters"/> object that will be used to 
        /// hold pertinent properties depending on the distribution used. 
        /// </param>
        /// <param name="distributionViewModel">
        /// An <see cref="IDistributionViewModel"/> that will be used by this <see cref="IDistributionParameterViewModel"/>
        /// to display the selected distribution. 
        /// </param>
        /// <param name="distributionFactory">
        /// An <see cref="IDistributionFactory"/> that is used to recreate the distribution when the 
        /// parameters are modified. 
        /// </param>
        /// <param name="randomSourceProvider">
        /// A delegate that Provides a method of accessing a random source used in instantiation of distributions. 
        /// If not specified, the <see cref="MathNet.Numerics.Random.SystemRandomSource"/> will be used. 
        /// </param>
        public WithPercentilesViewModel(ILimitingContinuousDistributionParameters distributionParameters,
            IDistributionViewModel distributionViewModel, IDistributionFactory distributionFactory = null, 
            Func<Random> randomSourceProvider = null) {
            DistributionParameters = distributionParameters;
            // Null when the base distribution is not configured by percentiles; every later use of
            // BaseParameters assumes it is set.
            BaseParameters = distributionParameters.BaseDistribution as IPercentilesDistributionParameters;
            DistributionViewModel = distributionViewModel ??
                throw new ArgumentNullException(nameof(distributionViewModel));
            // Order of fallback: the explicit factory argument, then the application's current
            // Monte Carlo factory, then the default.
            distributionFactory ??= ZenmeTixApp.CurrentMonteCarlo.DistributionFactory ?? DistributionFactory.Default;
            // A fixed seed keeps the unlimited distribution's sampled statistics repeatable
            // between runs for the same parameters.
            randomSourceProvider ??= () => new MathNet.Numerics.Random.SystemRandomSource(24601);
            
            // The distribution counts as new only while the minimum is still about zero (at most
            // 1e-9) and the maximum is still infinite; any limit already set clears the flag.
            IsNewlyProbabilistic = true;
            if (distributionParameters.Minimum > 1e-9 || !double.IsInfinity(distributionParameters.Maximum))
                IsNewlyProbabilistic = false;

            // Built once here so the statistics exist before the first change notification
            // arrives; the pipeline below rebuilds it on every valid change.
            _unlimitedDistributionViewModel.Distribution = distributionFactory.CreateDistribution<MathNet.Numerics.Distributions.IContinuousDistribution>(BaseParameters, randomSourceProvider());
            
            // Switch drops the subscription to the previous parameter object, so only the current
            // BaseParameters drives rebuilds. StartWith also fires once for the current value.
            // Invalid parameter sets are skipped, so the previous distribution and its statistics
            // stay in place.
            this.WhenAnyValue(x => x.BaseParameters)
                .Select(x => x.Changed().Select(_ => x).StartWith(x))
                .Switch()
                .Where(x => x.Validate().Success)
                .Do(x => _unlimitedDistributionViewModel.Distribution =
                    distributionFactory.CreateDistribution<MathNet.Numerics.Distributions.IContinuousDistribution>(x, randomSourceProvider()))
                .ToUnit()
                .InvokeCommand(_unlimitedDistributionViewModel, x => x.Invalidate);

            _BaseDistributionStatistics = _unlimitedDistributionViewModel
                .WhenAnyValue(x => x.Statistics)
                .ToProperty(this, x => x.BaseDistributionStatistics);

            // P100 is the lowest point of the range, so the minimum goes back to the absolute
            // lower bound, with no cut.
            SetMinimumToP100 = ReactiveCommand.Create(() => {
                DistributionParameters.Minimum = DistributionParameters.AbsoluteMinimum;
                return DistributionParameters.Minimum;
            });

            SetMinimumToP99 = ReactiveCommand.Create(() => {
                setMinimumToP99();
                return DistributionParameters.Minimum;
            });

            SetMinimumToP90 = ReactiveCommand.Create(() => {
                setMinimumToP90();
                return DistributionParameters.Minimum;
            });

            SetMaximumToP10 = ReactiveCommand.Create(() => {
                setMaximumToP10();
                return DistributionParameters.Maximum;
            });

            SetMaximumToP01 = ReactiveCommand.Create(() => {
                setMaximumToP01();
                return DistributionParameters.Maximum;
            });

            // P00 is the top of the range, so the maximum goes back to the absolute upper bound,
            // with no cut.
            SetMaximumToP00 = ReactiveCommand.Create(() => {
                DistributionParameters.Maximum = DistributionParameters.AbsoluteMaximum;
                return DistributionParameters.Maximum;
            });

            // Both child commands run, and the combined command emits their results once both have
            // finished; the flag is cleared only after that.
            SetMinToP100AndMaxToP00 = ReactiveCommand.CreateCombined(new[] { SetMaximumToP00, SetMinimumToP100 });
            SetMinToP100AndMaxToP00.Do(_ => IsNewlyProbabilistic = false).Subscribe();
            // Change notifications are suppressed so that the two limit changes do not each raise
            // ParametersChanged, which filters on AreChangeNotificationsEnabled. The flag is
            // cleared after, so views hear that the view model has left its newly-probabilistic
            // state.
            SetMinToP99AndMaxToP01 = ReactiveCommand.Create(() => {
                using (SuppressChangeNotifications()) {
                    setMinimumToP99();
                    setMaximumToP01();
                }
                IsNewlyProbabilistic = false;
            });
            // Unlike the P99/P01 command, this one leaves IsNewlyProbabilistic unchanged.
            SetMinToP90AndMaxToP10 = ReactiveCommand.Create(() => {
                using (SuppressChangeNotifications()) {
                    setMinimumToP90();
                    setMaximumToP10();
                }
            });

            SetMaximumToInfinity = ReactiveCommand.Create(() => {
                return DistributionParameters.Maximum = double.PositiveInfinity;
            });

            // Value1 is taken as P90 and Value2 as P10. For example, P90 = 50 and P10 = 200 gives
            // 4. The ratio is NaN until the first value arrives.
            _PercentileRatio = this.WhenAnyValue(x => x.BaseParameters.Value1, x => x.BaseParameters.Value2,
                            (p90, p10) => p10 / p90)
                .ToProperty(this, x => x.PercentileRatio, double.NaN);
        }

        /// <inheritdoc/>
        public ILimitingContinuousDistributionParameters DistributionParameters { get; }

        IDistributionParameters IDistributionParameterViewModel.DistributionParameters => DistributionParameters;

        /// <summary>
        /// Gets the base distribution that is configured using percentiles. 
        /// </summary>
        public IPercentilesDistributionParameters BaseParameters { get; }
        /// <inheritdoc/>
        public IDistributionViewModel DistributionViewModel { get; }

        /// <summary>
        /// Gets a command that fits the distribution along the P100 percentile. 
        /// </summary>
        public ReactiveCommand<Unit, double> SetMinimumToP100 { get; }
        /// <summary>
        /// Gets a command that fits the distribution along the P99 percentile. 
        /// </summary>
        public ReactiveCommand<Unit, double> SetMinimumToP99 { get; }
        /// <summary>
        /// Gets a command that fits the distribution along the P90 percentile. 
        /// </summary>
        public ReactiveCommand<Unit, double> SetMinimumToP90 { get; }
        /// <summary>
        /// Gets a command that fits the distribution along the P10 percentile. 
        /// </summary>
        public ReactiveCommand<Unit, double> SetMaximumToP10 { get; }
        /// <summary>
        /// Gets a command that fits the distribution along the P01 percentile. 
        /// </summary>
        public ReactiveCommand<Unit, double> SetMaximumToP01 { get; }
        /// <summary>
        /// Gets a command that fits the distribution along the P00 percentile. 
        /// </summary>
        public ReactiveCommand<Unit, double> SetMaximumToP00 { get; }
        /// <summary>
        /// Gets a command that sets the maximum of the distribution to positive infinity.
        /// </summary>
        public ReactiveCommand<Unit, double> SetMaximumToInfinity { get; }
        /// <summary>
        /// Gets a command that fits the distribution between the P100 and P00 percentiles. 
        /// </summary>
        public CombinedReactiveCommand<Unit, double> SetMinToP100AndMaxToP00 { get; }
        /// <summary>
        /// Gets a command that fits the distribution between the P99 and P01 percentiles. 
        /// </summary>
        public ReactiveCommand<Unit, Unit> SetMinToP99AndMaxToP01 { get; }
        /// <summary>
        /// Gets a command that fits the distribution between the P90 and P10 percentiles. 
        /// </summary>
        public ReactiveCommand<Unit, Unit> SetMinToP90AndMaxToP10 { get; }

        /// <inheritdoc/>
        public DistributionStatistics BaseDistributionStatistics => _BaseDistributionStatistics.Value;
        /// <summary>
        /// Gets or sets a value indicating whether the probabilistic distribution is new, i.e. its
        /// limits have not been set yet. 
        /// </summary>
        public bool IsNewlyProbabilistic {
            get => _IsNewlyProbabilistic;
            set => this.RaiseAndSetIfChanged(ref _IsNewlyProbabilistic, value);
        }
        /// <summary>
        /// Gets the ratio of the P10 percentile with respect to the P90 percentile (i.e. P10 / P90). 
        /// </summary>
        public double PercentileRatio => _PercentileRatio.Value;

        /// <summary>
        /// When the base is configured at exactly P99, its Value1 is used directly. Otherwise the
        /// sampled P99 is used, clamped to at least AbsoluteMinimum. When P99 is NaN, the minimum
        /// falls back to AbsoluteMinimum, which leaves the range uncut.
        /// </summary>
        void setMinimumToP99() {
            if (BaseParameters.Percentile1.AlmostEquals(0.99, 1e-9)) {
                DistributionParameters.Minimum = BaseParameters.Value1;
            } else {
                DistributionParameters.Minimum = double.IsNaN(_unlimitedDistributionViewModel.Statistics.P99) ?
                    DistributionParameters.AbsoluteMinimum :
                    _unlimitedDistributionViewModel.Statistics.P99.Clamp(DistributionParameters.AbsoluteMinimum, double.MaxValue);
            }
        }

        /// <summary>
        /// This mirrors setMinimumToP99 for the upper limit. It uses Value2 when Percentile2 is
        /// 0.01, and otherwise the sampled P01 capped at AbsoluteMaximum.
        /// </summary>
        void setMaximumToP01() {
            if (BaseParameters.Percentile2.AlmostEquals(0.01, 1e-9)) {
                DistributionParameters.Maximum = BaseParameters.Value2;
            } else {
                DistributionParameters.Maximum = double.IsNaN(_unlimitedDistributionViewModel.Statistics.P01) ?
                    DistributionParameters.AbsoluteMaximum :
                    _unlimitedDistributionViewModel.Statistics.P01.Clamp(double.MinValue, DistributionParameters.AbsoluteMaximum);
            }
        }

        /// <summary>
        /// Same rule as setMinimumToP99 at the 0.9 percentile.
        /// </summary>
        void setMinimumToP90() {
            if (BaseParameters.Percentile1.AlmostEquals(0.9, 1e-9)) {
                DistributionParameters.Minimum = BaseParameters.Value1;
            } else {
                DistributionParameters.Minimum = double.IsNaN(_unlimitedDistributionViewModel.Statistics.P90) ?
                    DistributionParameters.AbsoluteMinimum :
                    _unlimitedDistributionViewModel.Statistics.P90.Clamp(DistributionParameters.AbsoluteMinimum, double.MaxValue);
            }
        }

        /// <summary>
        /// Same rule as setMaximumToP01 at the 0.1 percentile.
        /// </summary>
        void setMaximumToP10() {
            if (BaseParameters.Percentile2.AlmostEquals(0.1, 1e-9)) {
                DistributionParameters.Maximum = BaseParameters.Value2;
            } else {
                DistributionParameters.Maximum = double.IsNaN(_unlimitedDistributionViewModel.Statistics.P10) ?
                    DistributionParameters.AbsoluteMaximum :
                    _unlimitedDistributionViewModel.Statistics.P10.Clamp(double.MinValue, DistributionParameters.AbsoluteMaximum);
            }
        }

        /// <inheritdoc/>
        public IObservable<System.Reactive.EventPattern<PropertyChangedEventArgs>> ParametersChanged =>
            DistributionParameters.Changed()
                .Where(_ => AreChangeNotificationsEnabled())
                .Merge(BaseParameters.Changed().Where(_ => AreChangeNotificationsEnabled()))
                .Merge(SetMinToP99AndMaxToP01.Merge(SetMinToP90AndMaxToP10).Select(_ => new System.Reactive.EventPattern<PropertyChangedEventArgs>(DistributionParameters, new PropertyChangedEventArgs(string.Empty))));
    }
}
