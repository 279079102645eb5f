/*
 * Draws a probit (normal-probability) chart. The view model keeps ProbitSeries models in an
 * observable collection, and a DynamicData change set turns each one into an OxyPlot WPF
 * ScatterSeries whose items, title, colours and visibility follow the model through reactive
 * bindings. ProbitAxis is the WPF wrapper: it creates a ProbitAxisModel and copies IsP10Large into
 * it whenever OxyPlot asks for the model. ProbitAxisModel puts ticks at fixed standard-normal
 * quantiles and turns a z value into a percentile through the normal CDF, flipped when IsP10Large
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Reactive.Linq;
using DynamicData.Binding;
using DynamicData;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using ReactiveUI;
using ZenmeTix.Extensions;
using System.Windows.Documents;
using Axis = OxyPlot.Wpf.Axis;

namespace ZenmeTix.Wpf.Charting {
	/// <summary>
	/// View model for a probit chart. It keeps ProbitSeries models in ZenmeTixSeries and mirrors
	/// them as OxyPlot ScatterSeries in OxySeries.
	/// </summary>
	public class ProbitChartViewModel : ReactiveObject, IChartViewModel {
		/// <summary>
		/// Wraps the data in one ProbitSeries; the same title names both the series and the chart.
		/// </summary>
		public ProbitChartViewModel(IEnumerable<double> data, Func<double, double> transform = null, string title = null)
			: this(new[] { new ProbitSeries(data, title, transform) }, title) { }

		public ProbitChartViewModel(IEnumerable<double> data, object conversionHint = null, IBindingTypeConverter converter = null, string title = null)
			: this(new[] { new ProbitSeries(data, title, conversionHint, converter) }, title) { }

		public ProbitChartViewModel(IEnumerable<ProbitSeries> initialContents = null, string title = null) {
			// A null initialContents gives an empty collection, so the change-set pipeline below
			// always has a source.
			this.ZenmeTixSeries = new ObservableCollectionExtended<ProbitSeries>(initialContents ?? Enumerable.Empty<ProbitSeries>());

			// Each add or remove in ZenmeTixSeries adds or drops a converted ScatterSeries in
			// OxySeries. With transformOnRefresh false, refresh notifications keep the existing
			// scatter series and its bindings. The value 25 is the reset threshold: larger change
			// batches are applied as one reset.
			ZenmeTixSeries.ToObservableChangeSet()
				.Transform(zenmetixSeries => convertSeries(zenmetixSeries), transformOnRefresh: false)
				.Bind(out _OxySeries, 25)
				.Subscribe();

			Title = title;
		}

		#region Model-Oxy Conversion
		private OxyPlot.Wpf.ScatterSeries convertSeries(ProbitSeries zenmetixProbit) {
			OxyPlot.Wpf.ScatterSeries newSeries = new OxyPlot.Wpf.ScatterSeries() {
				TrackerFormatString = zenmetixProbit.TrackerFormatString ?? "{0}\nP{4:N1} = {2:N1}",
				MarkerType = zenmetixProbit.MarkerType,
				MarkerSize = zenmetixProbit.MarkerSize,
				MarkerStrokeThickness = zenmetixProbit.MarkerStrokeThickness
			};

			// Changed pushes the same Points collection again so ItemsSource updates. StartWith
			// sets it at once, before the first change.
			zenmetixProbit.Points.Changed.Select(_ => zenmetixProbit.Points).StartWith(zenmetixProbit.Points).BindTo(newSeries, x => x.ItemsSource);
			zenmetixProbit.WhenAnyValue(x => x.Title).BindTo(newSeries, x => x.Title);

			// White marker colour counts as unset. This is checked once, at conversion, so a later
			// change to or from white does not switch branches.
			if(zenmetixProbit.MarkerColor != Colors.White) {
				zenmetixProbit.WhenAnyValue(x => x.MarkerColor).BindTo(newSeries, x => x.MarkerFill);
				zenmetixProbit.WhenAnyValue(x => x.MarkerColor).BindTo(newSeries, x => x.MarkerStroke);
			} else {
				// Color and MarkerStroke hold observables. WhereNotNull skips null ones, and
				// Switch follows only the latest.
				zenmetixProbit.WhenAnyValue(x => x.Color).WhereNotNull().Switch().BindTo(newSeries, x => x.MarkerFill);
				zenmetixProbit.WhenAnyValue(x => x.MarkerStroke).WhereNotNull().Switch().BindTo(newSeries, x => x.MarkerStroke);
			}

			// Disabled series are Hidden, not Collapsed.
			zenmetixProbit.WhenAnyValue(x => x.IsEnabled).Select(x => x ? Visibility.Visible : Visibility.Hidden).BindTo(newSeries, x => x.Visibility);

			return newSeries;
		}
		#endregion

		#region Property Change Handler
		private string _Title;
		public string Title {
			get { return _Title;}
			set {this.RaiseAndSetIfChanged(ref _Title, value);}
		}

		private string _XAxisTitle;
		public string XAxisTitle {
			get { return _XAxisTitle;}
			set {this.RaiseAndSetIfChanged(ref _XAxisTitle, value);}
		}

		private Func<double, string> _ValueFormatter;
		public Func<double, string> ValueFormatter {
			get {return _ValueFormatter;}
			set {this.RaiseAndSetIfChanged(ref _ValueFormatter, value);}
		}

		/// <summary>
		/// The value axis is logarithmic unless set otherwise.
		/// </summary>
		private bool _XAxisIsLogarithmic = true;
		public bool XAxisIsLogarithmic {
			get { return _XAxisIsLogarithmic;}
			set {this.RaiseAndSetIfChanged(ref _XAxisIsLogarithmic, value);}
		}

		private bool _IsLegendVisible;
		public bool IsLegendVisible {
			get {return _IsLegendVisible;}
			set {this.RaiseAndSetIfChanged(ref _IsLegendVisible, value);}
		}

		private bool _ShouldRedraw;
		public bool ShouldRedraw {
			get {return _ShouldRedraw;}
			set {this.RaiseAndSetIfChanged(ref _ShouldRedraw, value);}
		}

		public ObservableCollectionExtended<ProbitSeries> ZenmeTixSeries { get; }

		private readonly ReadOnlyObservableCollection<OxyPlot.Wpf.ScatterSeries> _OxySeries;
		public ReadOnlyObservableCollection<OxyPlot.Wpf.ScatterSeries> OxySeries => _OxySeries;
		#endregion
	}

	public class ProbitAxis : Axis {
		public static readonly DependencyProperty IsP10LargeProperty = DependencyProperty.Register("IsP10Large", typeof(bool), typeof(ProbitAxis), new PropertyMetadata(true));
		public bool IsP10Large {
			get { return (bool)GetValue(IsP10LargeProperty); }
			set { SetValue(IsP10LargeProperty, value); }
		}
		public ProbitAxis() {
			// Pan and zoom are off so the probability range stays fixed. ±2.34 lies just beyond
			// the outermost ticks at about ±2.326 (P1/P99), so both end ticks show.
			this.InternalAxis = new ProbitAxisModel();
			this.IsPanEnabled = false;
			this.IsZoomEnabled = false;
			this.Minimum = -2.34;
			this.Maximum = 2.34;
		}
		public override OxyPlot.Axes.Axis CreateModel() {
			// Syncing first makes the returned model carry the current IsP10Large.
			SynchronizeProperties();
			return this.InternalAxis;
		}
		protected override void SynchronizeProperties() {
			base.SynchronizeProperties();
			((ProbitAxisModel)this.InternalAxis).IsP10Large = IsP10Large;
		}
	}

	public class ProbitAxisModel : OxyPlot.Axes.Axis {
		public bool IsP10Large { get; set; } = true;

		/// <summary>
		/// Keys are z-scores and values are 1 − CDF(key). For example, -1.28155 has CDF ≈ 0.10, so
		/// its value is 0.90.
		/// </summary>
		private IDictionary<double, double> Labels = new Dictionary<double, double> {
			{ -2.32635, 0.99 },
			{ -2.05375, 0.98 },
			{ -1.64485, 0.95 },
			{ -1.28155, 0.90 },
			{ -0.84162, 0.80 },
			{ -0.52440, 0.70 },
			{ -0.25335, 0.60 },
			{  0.00000, 0.50 },
			{  0.25335, 0.40 },
			{  0.52440, 0.30 },
			{  0.84162, 0.20 },
			{  1.281552, 0.10 },
			{  1.64485, 0.05 },
			{  2.05375, 0.02 },
			{  2.326348, 0.01 }
		};

		/// <summary>
		/// Major ticks sit at the z-scores for P90, P50 and P10; all other keys are minor ticks.
		/// </summary>
		private List<double> majorTicks = new List<double> { -1.28155, 0.0, 1.281552 };
		private List<double> minorTicks = new List<double> { -2.32635, -2.05375, -1.64485, -0.84162, -0.52440, -0.25335, 0.25335, 0.52440, 0.84162, 1.64485, 2.05375, 2.326348 };

		public override bool IsXyAxis() {
			return true;
		}

		public override void GetTickValues(out IList<double> majorLabelValues, out IList<double> majorTickValues, out IList<double> minorTickValues) {
			majorTickValues = this.majorTicks;
			minorTickValues = this.minorTicks;
			// Every one of the 15 keys gets a label.
			majorLabelValues = this.Labels.Keys.ToList();
		}

		public override object GetValue(double x) {
			return calculateLocation(x);
		}

		/// <summary>
		/// Example: x = 1.281552 gives a CDF of about 0.90. With IsP10Large this becomes 0.10 and
		/// shows "P10"; without it, "P90".
		/// </summary>
		protected override string FormatValueOverride(double x) {
			var zenmetixX = MathNet.Numerics.Distributions.Normal.CDF(0, 1, x);
			if(this.IsP10Large) zenmetixX = 1 - zenmetixX;
			return "P" + (zenmetixX * 100).ToString("00");
		}

		/// <summary>
		/// Returns a percentile from 0 to 100. For example, x = 0 gives 50 either way.
		/// </summary>
		private double calculateLocation(double x) {
			var zenmetixX = MathNet.Numerics.Distributions.Normal.CDF(0, 1, x);
			if(this.IsP10Large) zenmetixX = 1 - zenmetixX;
			return zenmetixX * 100;
		}
	}
}
