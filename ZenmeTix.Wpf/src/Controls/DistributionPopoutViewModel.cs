/*
 * Holds the state behind a distribution pop-out: the distribution, its description and unit, the
 * selected chart index and three chart view models. All three charts come from one filtered stream
 * of the distribution's Samples. Each non-empty array therefore produces a new probit, histogram
 * and cumulative-probability model, and the ObservableAsPropertyHelpers raise change notifications
 * that the view follows. Until the first valid array arrives, the three chart properties hold
 * their default null.
 */
using ZenmeTix.Wpf.Charting;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls
{
	public class DistributionPopoutViewModel
		:ReactiveUI.ReactiveObject
	{
		public IDistributionViewModel DistributionVM { get; }
		public string Description { get; } = "";

		private string _Unit = "";
		public string Unit
		{
			get => _Unit;
			set => this.RaiseAndSetIfChanged(ref _Unit, value);
		}

		private int _ChartViewModelIndex;
		public int ChartViewModelIndex
		{
			get => _ChartViewModelIndex;
			set => this.RaiseAndSetIfChanged(ref _ChartViewModelIndex, value);
		}

		private readonly ReactiveUI.ObservableAsPropertyHelper<ProbitChartViewModel> _ProbitVM;
		public ProbitChartViewModel ProbitVM => _ProbitVM.Value;

		private readonly ReactiveUI.ObservableAsPropertyHelper<HistogramViewModel> _HistogramVM;
		public HistogramViewModel HistogramVM => _HistogramVM.Value;

		private readonly ReactiveUI.ObservableAsPropertyHelper<ReverseCumulativeProbabilityChartViewModel> _ReverseCumulativeProbabilityVM;
		public ReverseCumulativeProbabilityChartViewModel ReverseCumulativeProbabilityVM => _ReverseCumulativeProbabilityVM.Value;

		public DistributionPopoutViewModel(IDistributionViewModel distributionVM, object conversionHint = null, ReactiveUI.IBindingTypeConverter converter = null, HistogramBoundsRoundingMethod histogramBoundsRoundingMethod = HistogramBoundsRoundingMethod.NearestDecade, string description = "", string unit = "")
		{
			// A null distribution is rejected at once, because every chart stream is built from
			// it.
			DistributionVM = distributionVM ?? throw new ArgumentNullException(nameof(distributionVM));
			Description = description;
			Unit = unit;
			// WhenAnyValue follows the Samples property of DistributionVM, so replacing the array
			// triggers rebuilding the charts. The Where drops null and empty arrays, so the charts
			// keep their last values instead of receiving no data.
			var samples = this.WhenAnyValue(x => x.DistributionVM.Samples).Where(x => x != null && x.Length > 0);
			_ProbitVM = samples
				.Select(x => new ProbitChartViewModel(x, conversionHint, converter))
				.ToProperty(this, nameof(ProbitVM));
			// The histogram gets one series built from a list copy of the samples. The hint is
			// passed as a string and the rounding method comes from the constructor argument,
			// NearestDecade by default.
			_HistogramVM = samples.Select(x => new HistogramViewModel(new HistogramSeriesCollection(false)
				{
					new HistogramSeries(x.ToList(), conversionHint:conversionHint?.ToString()) {RoundingMethod = histogramBoundsRoundingMethod}
				}))
				.ToProperty(this, nameof(HistogramVM));
			// UnitService.P10IsLargerValue is read each time samples arrive: true selects
			// ReverseCumulative, false selects Cumulative.
			_ReverseCumulativeProbabilityVM = samples
				.Select(x => new ReverseCumulativeProbabilityChartViewModel(x, UnitService.P10IsLargerValue ? CumulativeProbabilityMode.ReverseCumulative : CumulativeProbabilityMode.Cumulative, conversionHint, converter))
				.ToProperty(this, nameof(ReverseCumulativeProbabilityVM));
		}


	}
}
