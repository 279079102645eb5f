/*
 * Edits the lower and upper limits of a distribution whose base is a Beta-PERT given by
 * percentiles. A second, unlimited distribution is rebuilt from the base parameters each time they
 * change and validate, and its statistics supply the percentile values that the limit commands
 * copy into Minimum or Maximum. Single-limit commands return the new limit. The combined commands
 * set both limits and then clear IsNewlyProbabilistic. ParametersChanged merges the per-property
 * changes with one event from each paired command, so a paired change is seen as a single step.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Random;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls {
	public class ModeAndPercentilesViewModel : ReactiveObject, IDistributionParameterViewModel {
		private bool _IsNewlyProbabilistic = false;
		private readonly ObservableAsPropertyHelper<DistributionStatistics> _BaseDistributionStatistics;
		private readonly ObservableAsPropertyHelper<double> _PercentileRatio;
		/// <summary>
		/// Holds the base distribution without limits; its Statistics are the source for every
		/// percentile-derived limit below.
		/// </summary>
		private readonly IDistributionViewModel _unlimitedDistributionViewModel = new DistributionViewModel(null);

		public ModeAndPercentilesViewModel(
			ILimitingContinuousDistributionParameters distributionParameters,
			IDistributionViewModel distributionViewModel,
			IDistributionFactory distributionFactory = null,
			Func<Random> randomSourceProvider = null)
		{
			DistributionParameters = distributionParameters;
			// The cast throws if the parameters do not expose a base distribution, while the 'as'
			// leaves BaseParameters null when that base is some other kind of parameters.
			BaseParameters = ((IHasBaseDistributionParameters)distributionParameters).BaseDistribution as BetaPertParameters.WithPercentiles;
			DistributionViewModel = distributionViewModel ?? throw new ArgumentNullException(nameof(distributionViewModel));
			distributionFactory = distributionFactory ?? ZenmeTixApp.CurrentMonteCarlo.DistributionFactory ?? DistributionFactory.Default;
			// Each call builds a new source with the same fixed seed, so distributions rebuilt
			// from equal parameters draw the same sequence.
			randomSourceProvider = randomSourceProvider ?? (() => new SystemRandomSource(24601));

			// True only when Minimum is at most 1e-9 and Maximum is infinite: Minimum 0 with
			// Maximum +∞ gives true, while Minimum 5 or Maximum 100 gives false.
			IsNewlyProbabilistic = !(distributionParameters.Minimum > 1e-9d || !double.IsInfinity(distributionParameters.Maximum));
			// Built once up front without validation, so the unlimited view model has a
			// distribution before the pipeline's first valid value arrives.
			_unlimitedDistributionViewModel.Distribution = distributionFactory.CreateDistribution<IContinuousDistribution>((IDistributionParameters)BaseParameters, randomSourceProvider());
			// Re-emits the base parameters on each of their changes; Switch drops earlier
			// subscriptions, invalid states are skipped, and each valid state rebuilds the
			// distribution and then invokes Invalidate so that Statistics are recomputed.
			this.WhenAnyValue(x => x.BaseParameters)
				.Select(x => x.Changed().Select(_ => x).StartWith(x))
				.Switch()
				.Where(x => x.Validate().Success)
				.Do(x => _unlimitedDistributionViewModel.Distribution = distributionFactory.CreateDistribution<IContinuousDistribution>(x, randomSourceProvider()))
				.ToUnit()
				.InvokeCommand(_unlimitedDistributionViewModel, x => x.Invalidate);
			_unlimitedDistributionViewModel.WhenAnyValue(x => x.Statistics).ToProperty(this, nameof(BaseDistributionStatistics), out _BaseDistributionStatistics);
			// Value2 over Value1, as the percentiles view model computes it (with P90 = 50 and
			// P10 = 200 the ratio is 4); NaN until the first values arrive.
			_PercentileRatio = this.WhenAnyValue(x => x.BaseParameters.Value1, x => x.BaseParameters.Value2, (p90, p10) => p10 / p90)
				.ToProperty(this, x => x.PercentileRatio, double.NaN);
			// P100 is treated as the lowest possible value, so the minimum goes straight to
			// AbsoluteMinimum without consulting the statistics.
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
			SetMaximumToP00 = ReactiveCommand.Create(() => {
				DistributionParameters.Maximum = DistributionParameters.AbsoluteMaximum;
				return DistributionParameters.Maximum;
			});
			// The array sets the maximum before the minimum. Subscribing to the combined results
			// clears IsNewlyProbabilistic after each execution, just as the other paired commands
			// do.
			SetMinToP100AndMaxToP00 = ReactiveCommand.CreateCombined(new[] { SetMaximumToP00, SetMinimumToP100 });
			SetMinToP100AndMaxToP00
				.Do(_ => IsNewlyProbabilistic = false)
				.Subscribe();
			SetMinToP99AndMaxToP01 = ReactiveCommand.Create(() => {
				// Notifications are suppressed so both limits change as one step, and
				// ParametersChanged skips the intermediate state. The flag is cleared after, so
				// views hear that the view model has left its newly-probabilistic state.
				using(SuppressChangeNotifications()) {
					setMinimumToP99();
					setMaximumToP01();
				}
				IsNewlyProbabilistic = false;
			});
			SetMinToP90AndMaxToP10 = ReactiveCommand.Create(() => {
				using(SuppressChangeNotifications()) {
					setMinimumToP90();
					setMaximumToP10();
				}
				IsNewlyProbabilistic = false;
			});
			// Unlike the paired commands, this leaves IsNewlyProbabilistic unchanged.
			SetMaximumToInfinity = ReactiveCommand.Create(() => DistributionParameters.Maximum = double.PositiveInfinity);
		}

		public bool IsNewlyProbabilistic {
			get => _IsNewlyProbabilistic;
			set => this.RaiseAndSetIfChanged(ref _IsNewlyProbabilistic, value);
		}

		public ILimitingContinuousDistributionParameters DistributionParameters { get; }
		IDistributionParameters IDistributionParameterViewModel.DistributionParameters => DistributionParameters;
		public BetaPertParameters.WithPercentiles BaseParameters { get; }
		public IDistributionViewModel DistributionViewModel { get; }
		public ReactiveCommand<Unit, double> SetMinimumToP100 { get; }
		public ReactiveCommand<Unit, double> SetMinimumToP99 { get; }
		public ReactiveCommand<Unit, double> SetMinimumToP90 { get; }
		public ReactiveCommand<Unit, double> SetMaximumToP10 { get; }
		public ReactiveCommand<Unit, double> SetMaximumToP01 { get; }
		public ReactiveCommand<Unit, double> SetMaximumToP00 { get; }
		public ReactiveCommand<Unit, double> SetMaximumToInfinity { get; }
		public CombinedReactiveCommand<Unit, double> SetMinToP100AndMaxToP00 { get; }
		public ReactiveCommand<Unit, Unit> SetMinToP99AndMaxToP01 { get; }
		public ReactiveCommand<Unit, Unit> SetMinToP90AndMaxToP10 { get; }

		/// <summary>
		/// When the first given percentile is already 0.99, its stated value is used exactly rather
		/// than a computed one. Otherwise P99 of the unlimited distribution is raised to at least
		/// AbsoluteMinimum, so with AbsoluteMinimum 0 and P99 −3 the minimum becomes 0. A NaN
		/// statistic falls back to AbsoluteMinimum.
		/// </summary>
		private void setMinimumToP99() {
			if(BaseParameters.Percentile1.AlmostEquals(0.99d, 1e-9)) {
				DistributionParameters.Minimum = BaseParameters.Value1;
				return;
			}
			DistributionParameters.Minimum = double.IsNaN(_unlimitedDistributionViewModel.Statistics.P99) ? DistributionParameters.AbsoluteMinimum
				: _unlimitedDistributionViewModel.Statistics.P99.Clamp(DistributionParameters.AbsoluteMinimum, double.MaxValue);
		}
		/// <summary>
		/// Mirrors setMinimumToP99 for the upper limit: a stated 0.01 percentile wins, otherwise
		/// P01 is capped at AbsoluteMaximum, and NaN gives AbsoluteMaximum.
		/// </summary>
		private void setMaximumToP01() {
			if(BaseParameters.Percentile1.AlmostEquals(0.01d, 1e-9)) {
				DistributionParameters.Maximum = BaseParameters.Value1;
				return;
			}
			DistributionParameters.Maximum = double.IsNaN(_unlimitedDistributionViewModel.Statistics.P01) ? DistributionParameters.AbsoluteMaximum
				: _unlimitedDistributionViewModel.Statistics.P01.Clamp(double.MinValue, DistributionParameters.AbsoluteMaximum);
		}
		/// <summary>
		/// Same pattern with the 0.9 percentile and P90, clamped from below by AbsoluteMinimum.
		/// </summary>
		private void setMinimumToP90() {
			if(BaseParameters.Percentile1.AlmostEquals(0.9d, 1e-9)) {
				DistributionParameters.Minimum = BaseParameters.Value1;
				return;
			}
			DistributionParameters.Minimum = double.IsNaN(_unlimitedDistributionViewModel.Statistics.P90) ? DistributionParameters.AbsoluteMinimum
				: _unlimitedDistributionViewModel.Statistics.P90.Clamp(DistributionParameters.AbsoluteMinimum, double.MaxValue);
		}
		/// <summary>
		/// Same pattern with the 0.1 percentile and P10, clamped from above by AbsoluteMaximum.
		/// </summary>
		private void setMaximumToP10() {
			if(BaseParameters.Percentile1.AlmostEquals(0.1d, 1e-9)) {
				DistributionParameters.Maximum = BaseParameters.Value1;
				return;
			}
			DistributionParameters.Maximum = double.IsNaN(_unlimitedDistributionViewModel.Statistics.P10) ? DistributionParameters.AbsoluteMaximum
				: _unlimitedDistributionViewModel.Statistics.P10.Clamp(double.MinValue, DistributionParameters.AbsoluteMaximum);
		}

		/// <summary>
		/// Follows the unlimited distribution's Statistics, so it updates after each valid
		/// base-parameter change.
		/// </summary>
		public DistributionStatistics BaseDistributionStatistics => _BaseDistributionStatistics.Value;
		public double PercentileRatio => _PercentileRatio.Value;

		/// <summary>
		/// Merges changes to the limits and to the base parameters, dropping any raised while
		/// notifications are suppressed; the combined limit commands report their changes once,
		/// after they have run.
		/// </summary>
		public IObservable<System.Reactive.EventPattern<System.ComponentModel.PropertyChangedEventArgs>> ParametersChanged =>
			Observable.Merge(DistributionParameters.Changed().Where(_ => AreChangeNotificationsEnabled()),
							 BaseParameters.Changed().Where(_ => AreChangeNotificationsEnabled()),
							 SetMinToP99AndMaxToP01.Merge(SetMinToP90AndMaxToP10).Select(_ => new System.Reactive.EventPattern<System.ComponentModel.PropertyChangedEventArgs>(DistributionParameters, new System.ComponentModel.PropertyChangedEventArgs(string.Empty))));
	}
}
