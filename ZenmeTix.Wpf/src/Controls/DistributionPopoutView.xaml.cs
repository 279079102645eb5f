/*
 * Hosts a pop-out view of one distribution. On activation it fills the title, subtitle and
 * description, then builds a fresh statistics view for each non-null view model. It binds the flip
 * view's selected index both ways and the probit, histogram and reverse-cumulative chart models
 * one way. The optional converter and hint are captured by closures, so the statistics view and
 * the three charts' value-axis labels format numbers the same way. Every subscription is added to
 * the activation's disposables and ends on deactivation.
 */
using System;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf.Charting;
using MahApps.Metro.Controls;
using ReactiveUI;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
	public class DistributionPopoutViewBase
		: ReactiveUserControl<DistributionPopoutViewModel> { }

	public partial class DistributionPopoutView 
		: DistributionPopoutViewBase
	{
		public DistributionPopoutView(DistributionPopoutViewModel viewModel, string title, object conversionHint = null, IBindingTypeConverter vmToViewConverterOverride = null, string subtitle = null)
		{
			InitializeComponent();
			// ViewModel is assigned before activation, so the WhenActivated block below can read
			// it directly.
			if (viewModel != null) ViewModel = viewModel;
			this.WhenActivated((CompositeDisposable disposables) =>
			{
				// DataContext follows ViewModel, so XAML bindings resolve against the same model
				// as these code bindings.
				this.WhenAnyValue(v => v.ViewModel).BindTo<DistributionPopoutViewModel, DistributionPopoutView, object>(this, v => v.DataContext).DisposeWith(disposables);

				// set header
				TitleBlock.Text = title;

				// set subtitle
				SubtitleBlock.Text = subtitle;
				// A blank or whitespace-only subtitle collapses the block rather than leaving an
				// empty line; the description callout below follows the same rule.
				SubtitleBlock.Visibility = string.IsNullOrWhiteSpace(subtitle) ? Visibility.Collapsed : Visibility.Visible;

				// set description
				DescriptionCallout.Visibility = string.IsNullOrWhiteSpace(ViewModel.Description) ? Visibility.Collapsed : Visibility.Visible;
				DescriptionText.Text = ViewModel.Description;

				// The statistics view is built from each emitted view model, so a later
				// ViewModel swap shows the new distribution.
				this.WhenAnyValue(x => x.ViewModel)
				.WhereNotNull()
				.Select(x => new DistributionStatisticsView(x.DistributionVM, conversionHint, vmToViewConverterOverride) 
				{ StDevVisibility = ZenmeTixApp.UiConfig.DistributionPopout_StDevVisibility })
				.Do((view) =>
				{
					// Replacing the site's content drops the previous statistics view. The header
					// and label width are set on each new view because every emission creates a
					// fresh one.
					DistributionStatisticSite.Content = view;
					view.HeaderVisibility = Visibility.Visible;
					view.LabelWidth = 0;
				})
				.Subscribe()
				.DisposeWith(disposables);

				// Two-way, so flipping in the view updates ChartViewModelIndex and setting the
				// index from the model flips the view.
				this.Bind(ViewModel, vm => vm.ChartViewModelIndex, v => v.FlipView.SelectedIndex)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.ProbitVM, v => v.ProbitChart.ViewModel)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.HistogramVM, v => v.Histogram.ViewModel)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.ReverseCumulativeProbabilityVM, v => v.ReverseCumulativeProbability.ViewModel)
					.DisposeWith(disposables);

				// Each formatter falls back to value.ToString() when no converter is given or
				// TryConvert returns false. The three lambdas are identical, so a change to one
				// axis format usually needs the same change in the other two.
				ProbitChart.ValueAxisFormatter = (value) => vmToViewConverterOverride == null ? value.ToString() : vmToViewConverterOverride.TryConvert(value, typeof(string), conversionHint, out var converted) ? (string)converted : value.ToString();
				Histogram.ValueAxisFormatter = (value) => vmToViewConverterOverride == null ? value.ToString() : vmToViewConverterOverride.TryConvert(value, typeof(string), conversionHint, out var converted) ? (string)converted : value.ToString();
				ReverseCumulativeProbability.ValueAxis.LabelFormatter = (value) => vmToViewConverterOverride == null ? value.ToString() : vmToViewConverterOverride.TryConvert(value, typeof(string), conversionHint, out var converted) ? (string)converted : value.ToString();

				// The view model creates a new probit model for each sample set, so the axis title
				// must be set again on every new chart model.
				this.WhenAnyValue(x => x.ProbitChart.ViewModel)
					.WhereNotNull()
					.Subscribe(a => 
					{ 
						// The title joins the title argument and Unit with one space; e.g. "Rate"
						// and "m3/d" give "Rate m3/d". Unit is read at that moment, so a later
						// Unit change shows only with the next chart model.
						ProbitChart.ViewModel.XAxisTitle = title + " " + ViewModel.Unit; 
					}).DisposeWith(disposables);
			});
		}


		public object ExtraContent
		{
			get { return GetValue(ExtraContentProperty); }
			set { SetValue(ExtraContentProperty, value); }
		}

		/// <summary>
		/// Registered so ExtraContent can be set or bound from XAML; the default value is null.
		/// </summary>
		public static readonly DependencyProperty ExtraContentProperty =
			DependencyProperty.Register("ExtraContent", typeof(object), typeof(DistributionPopoutView), new PropertyMetadata(null));

	}
}
