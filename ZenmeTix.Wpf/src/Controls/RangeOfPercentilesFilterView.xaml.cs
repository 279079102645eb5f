/*
 * Edits a filter bounded by lower and upper percentile limits. On activation it shows the parent's
 * minimum and maximum statistics, binds each limit to a text box through PercentileConverter with
 * validation, and shows the data value each limit corresponds to.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;

namespace ZenmeTix.Wpf.Controls
{
	/// <summary>
	/// A <see cref="ReactiveUserControl"/> derived class for 'Range Of Percentiles' editing.
	/// </summary>
	public class RangeOfPercentilesFilterViewBase : ReactiveUserControl<RangeOfPercentilesFilterViewModel>
	{ }

	/// <summary>
	/// Interaction logic for RangeOfPercentilesFilterView.xaml
	/// </summary>
	public partial class RangeOfPercentilesFilterView : RangeOfPercentilesFilterViewBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RangeOfPercentilesFilterView"/> class.
		/// </summary>
		public RangeOfPercentilesFilterView()
		{
			this.InitializeComponent();

			this.WhenActivated(disposables =>
			{
				this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

				// Before CalculateStatistics first runs, the parent's statistics are
				// DistributionStatistics.NaN, so this text can show NaN at first.
				this.OneWayBind(this.ViewModel, vm => vm.ParentVm.FilteringPropertyValueStatistics.Minimum,
						view => view.MinimumText.Text).DisposeWith(disposables);

				// The same converter handles both directions of the binding. The validation lambda
				// reads this.ViewModel.UpperLimit each time it runs, so it checks against the
				// current upper limit rather than the value at setup. Messages format numbers with
				// N0.
				this.BindTextInput(this.ViewModel, vm => vm.LowerLimit, view => view.LowerLimitInput.Text, null, null,
						Converters.PercentileConverter.Instance, Converters.PercentileConverter.Instance, 
						x => x.Initialize().IsGreaterThanOrEqualTo(0, null, "N0")
						.IsGreaterThanOrEqualTo(this.ViewModel.UpperLimit, "Must be less than Upper Limit", "N0").Validate());

				// N2 gives two decimals with group separators for the current culture, e.g. 1234.5
				// becomes "1,234.50" in English cultures.
				this.OneWayBind(this.ViewModel, vm => vm.LowerLimitValue,
						view => view.LowerLimitValue.Text, x => x.ToString("N2")).DisposeWith(disposables);

				this.BindTextInput(this.ViewModel, vm => vm.UpperLimit, view => view.UpperLimitInput.Text, null, null,
						Converters.PercentileConverter.Instance, Converters.PercentileConverter.Instance,
						x => x.Initialize().IsGreaterThanOrEqualTo(0, null, "N0")
						.IsLessThanOrEqualTo(this.ViewModel.LowerLimit, "Must be greater than Lower Limit", "N0").Validate());

				this.OneWayBind(this.ViewModel, vm => vm.UpperLimitValue,
						view => view.UpperLimitValue.Text, x => x.ToString("N2")).DisposeWith(disposables);

				this.OneWayBind(this.ViewModel, vm => vm.ParentVm.FilteringPropertyValueStatistics.Maximum,
						view => view.MaximumText.Text).DisposeWith(disposables);
			});
		}
	}
}
