/*
 * Computes distribution statistics for one data set in the background and exposes them, with
 * matching transformed probability levels, as reactive properties for a chart. Nothing is computed
 * at construction. Each run of Invalidate triggers GetValueStatistics, which feeds both
 * ValueStatistics and TransformedPercentages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

using ZenmeTix.MonteCarlo;
using ReactiveUI;

namespace ZenmeTix.Wpf.Charting
{
	public class ValueColumnProbabilityLineSeries : ReactiveObject
	{
		/// <summary>
		/// Enumerated again on every recomputation, so a lazy or changing sequence gives fresh
		/// statistics each time.
		/// </summary>
		private readonly IEnumerable<double> _data;
		private readonly Func<double, double> _valueTransform;
		private readonly Func<double, double> _percentTransform;

		private readonly ObservableAsPropertyHelper<DistributionStatistics> _ValueStatistics;
		public DistributionStatistics ValueStatistics => _ValueStatistics.Value;

		private readonly ObservableAsPropertyHelper<DistributionStatistics> _TransformedPercentages;
		public DistributionStatistics TransformedPercentages => _TransformedPercentages.Value;




		public ReactiveCommand<Unit, Unit> Invalidate { get; }

		private string _Title;
		public string Title
		{
			get => _Title;
			set => this.RaiseAndSetIfChanged(ref _Title, value);
		}

		private bool _IsEnabled;
		public bool IsEnabled
		{
			get => _IsEnabled;
			set => this.RaiseAndSetIfChanged(ref _IsEnabled, value);
		}

		private UnitOfMeasurement _UnitOfMeasurement;
		public UnitOfMeasurement UnitOfMeasurement
		{
			get => _UnitOfMeasurement;
			set => this.RaiseAndSetIfChanged(ref _UnitOfMeasurement, value);
		}

		private string _ColorHex;
		public string ColorHex
		{
			get => _ColorHex;
			set => this.RaiseAndSetIfChanged(ref _ColorHex, value);
		}

		public object Key { get; set; }

		public ValueColumnProbabilityLineSeries(IEnumerable<double> data, string title = default, Func<double, double> valueTransform = default, Func<double, double> percentTransform = default)
		{
			_data = data ?? throw new ArgumentNullException(nameof(data));
			Title = title;
			IsEnabled = true;
			// A missing transform becomes the identity.
			_valueTransform = valueTransform ?? (x => x);
			_percentTransform = percentTransform ?? (x => x);

			GetValueStatistics = ReactiveCommand.CreateFromObservable(getValueStatisticsAsync);

			GetValueStatistics.ToProperty(this, nameof(ValueStatistics), out _ValueStatistics);

			// Each statistics result also yields the probability levels, where the mean's level
			// comes from PMean.
			GetValueStatistics.Select(stats => transformPercentages(stats.PMean))
							  .ToProperty(this, nameof(TransformedPercentages), out _TransformedPercentages);

			Invalidate = ReactiveCommand.Create(RxUiHelpers.NoOp);

			// Invalidate does no work itself; its only effect is to start a fresh statistics
			// calculation.
			Invalidate.InvokeCommand(GetValueStatistics);
		}

		private ReactiveCommand<Unit, DistributionStatistics> GetValueStatistics { get; }
		
		/// <summary>
		/// Defer postpones the array copy and calculation until subscription, and SubscribeOn runs
		/// them on the task pool instead of the UI thread.
		/// </summary>
		private IObservable<DistributionStatistics> getValueStatisticsAsync() =>
			Observable.Defer(() => Observable.Return(_data.ToArray().GetStatistics(_valueTransform)))
					  .SubscribeOn(RxApp.TaskpoolScheduler);

		/// <summary>
		/// Slots get transformed levels 0.99, 0.9, 0.5, PMean twice, 0.1 and 0.01, and the rest get
		/// NaN. With no transform and PMean 0.42, they read 0.99, 0.9, 0.5, 0.42, 0.42, 0.1, 0.01.
		/// </summary>
		private DistributionStatistics transformPercentages(double pMean) =>
			new DistributionStatistics(
				double.NaN,
				_percentTransform(0.99),
				_percentTransform(0.9),
				_percentTransform(0.5),
				_percentTransform(pMean),
				_percentTransform(pMean),
				double.NaN,
				_percentTransform(0.1),
				_percentTransform(0.01),
				double.NaN,
				double.NaN);
	}
}
