/*
 * Lets the user pick one of three trial-data filter kinds (window around percentiles, range of
 * percentiles, range of values) and shows the editor for the chosen filter. Three boolean
 * dependency properties decide which kinds are offered. On activation the view wires each
 * selection button to the view model's ChangeFilter command, hosts the resulting FilterVm, and
 * hides the buttons unless at least two kinds are enabled. It also recalculates statistics
 * whenever the viewer ranks, initializes or pre-filters its data. Finally it runs ChangeFilter
 * once with the first enabled kind, so a filter is selected before any click.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Wpf.Controls
{
	/// <summary>
	/// A <see cref="UserControl"/> derived View for data filter selection.
	/// </summary>
	public class FilterSelectorViewBase : ReactiveUserControl<FilterSelectorViewModel>
	{ }

	/// <summary>
	/// Interaction logic for FilterSelectorView.xaml
	/// </summary>
	public partial class FilterSelectorView : FilterSelectorViewBase
	{
		/// <summary>
		/// Identifies the <see cref="WindowAroundPercentilesIsEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WindowAroundPercentilesIsEnabledProperty = DependencyProperty.Register(
			nameof(WindowAroundPercentilesIsEnabled), typeof(bool), typeof(FilterSelectorView),
			new PropertyMetadata(true));

		/// <summary>
		/// Identifies the <see cref="RangeOfPercentilesIsEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty RangeOfPercentilesIsEnabledProperty = DependencyProperty.Register(
			nameof(RangeOfPercentilesIsEnabled), typeof(bool), typeof(FilterSelectorView),
			new PropertyMetadata(true));

		/// <summary>
		/// Identifies the <see cref="RangeOfValuesIsEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty RangeOfValuesIsEnabledProperty = DependencyProperty.Register(
			nameof(RangeOfValuesIsEnabled), typeof(bool), typeof(FilterSelectorView),
			new PropertyMetadata(true));

		/// <summary>
		/// A value indicating if the 'WindowAroundPercentiles' view is enabled.
		/// </summary>
		public bool WindowAroundPercentilesIsEnabled
		{
			// Stored in the registered dependency property, so XAML bindings and styles can set
			// it; the metadata default is true, so all three kinds are offered unless turned off.
			get { return (bool)GetValue(WindowAroundPercentilesIsEnabledProperty); }
			set { SetValue(WindowAroundPercentilesIsEnabledProperty, value); }
		}

		/// <summary>
		/// A value indicating if the 'RangeOfPercentiles' view is enabled.
		/// </summary>
		public bool RangeOfPercentilesIsEnabled
		{
			get { return (bool)GetValue(RangeOfPercentilesIsEnabledProperty); }
			set { SetValue(RangeOfPercentilesIsEnabledProperty, value); }
		}

		/// <summary>
		/// A value indicating if the 'RangeOfValues' view is enabled.
		/// </summary>
		public bool RangeOfValuesIsEnabled
		{
			get { return (bool)GetValue(RangeOfValuesIsEnabledProperty); }
			set { SetValue(RangeOfValuesIsEnabledProperty, value); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterSelectorView"/> class.
		/// </summary>
		public FilterSelectorView()
		{
			this.InitializeComponent();
			// Every subscription below is made on activation and added to disposables, so it is
			// torn down on deactivation and rebuilt on the next activation.
			this.WhenActivated(disposables =>
			{
				// Setting DataContext to the ViewModel lets plain XAML bindings in the markup
				// resolve against the same view model that the ReactiveUI bindings use.
				this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);

				// The host picks the editor view for whichever filter view model ChangeFilter last
				// returned.
				this.OneWayBind(this.ViewModel, vm => vm.FilterVm, view => view.FilterViewHost.ViewModel)
					.DisposeWith(disposables);

				// This writes into the current FilterVm, so the label is pushed again into each
				// new filter instance that ChangeFilter produces.
				this.OneWayBind(this.ViewModel, vm => vm.FilteredPropertyLabelString,
					view => view.ViewModel.FilterVm.FilteredPropertyLabelString).DisposeWith(disposables);

				// The parameter stream starts with one new filter view model and emits another
				// after every ChangeFilter result, so each click hands the command a fresh
				// instance instead of reusing the previous filter.
				this.BindCommand(this.ViewModel, vm => vm.ChangeFilter, view => view.PercentileWindowSelection,
					this.WhenAnyObservable(x => x.ViewModel.ChangeFilter)
						.Select(_ => new WindowAroundPercentilesFilterViewModel())
						.StartWith(new WindowAroundPercentilesFilterViewModel()))
					.DisposeWith(disposables);
				this.BindCommand(this.ViewModel, vm => vm.ChangeFilter, view => view.PercentileRangeSelection,
					this.WhenAnyObservable(x => x.ViewModel.ChangeFilter)
						.Select(_ => new RangeOfPercentilesFilterViewModel())
						.StartWith(new RangeOfPercentilesFilterViewModel()))
					.DisposeWith(disposables);
				this.BindCommand(this.ViewModel, vm => vm.ChangeFilter, view => view.ValueRangeSelection,
					this.WhenAnyObservable(x => x.ViewModel.ChangeFilter)
						.Select(_ => new RangeOfValuesFilterViewModel())
						.StartWith(new RangeOfValuesFilterViewModel()))
					.DisposeWith(disposables);

				// A button counts as enabled only if its own kind is on and at least one other
				// kind is on. For example, window=true, percentile range=false, value range=false
				// gives all three false, so nothing is shown when there is no choice to make.
				var filterIsEnabled = this.WhenAnyValue(x => x.WindowAroundPercentilesIsEnabled,
					x => x.RangeOfPercentilesIsEnabled, x => x.RangeOfValuesIsEnabled, (window, rangeOfPct,
						rangeOfValue) => (windowEnabled: window && (rangeOfPct || rangeOfValue),
						rangeOfPctEnabled:  rangeOfPct && (window || rangeOfValue),
						rangeOfValueEnabled: rangeOfValue && (window || rangeOfPct)));

				// The window option collapses the button itself, while the other two collapse
				// their containers.
				filterIsEnabled.Select(x => x.windowEnabled ? Visibility.Visible : Visibility.Collapsed)
					.BindTo(this, x => x.PercentileWindowSelection.Visibility).DisposeWith(disposables);
				filterIsEnabled.Select(x => x.rangeOfPctEnabled ? Visibility.Visible : Visibility.Collapsed)
					.BindTo(this, x => x.PercentileRangeSelectionContainer.Visibility).DisposeWith(disposables);
				filterIsEnabled.Select(x => x.rangeOfValueEnabled ? Visibility.Visible : Visibility.Collapsed)
					.BindTo(this, x => x.ValueRangeSelectionContainer.Visibility).DisposeWith(disposables);

				// SET UP STATISTICS TO BE CALCULATED WHENEVER TRIALS DATA IS UPDATED
				this.WhenAnyObservable(x => x.ViewModel.Viewer.Changed)
					.Where(x => x.Action == TrialDataViewerAction.Ranked ||
						x.Action == TrialDataViewerAction.Initialized ||
						x.Action == TrialDataViewerAction.PreFiltered).ToUnit()
					.InvokeCommand(this, x => x.ViewModel.CalculateStatistics).DisposeWith(disposables);

				// INITIALIZE THE BUTTON SELECTIONS
				this.WhenAnyValue(x => x.ViewModel.ChangeFilter).Select(_ =>
				{
					// DEFAULT TO THE FIRST ENABLED SELECTION
					if (this.WindowAroundPercentilesIsEnabled) return (ITrialDataFilterViewModel)new WindowAroundPercentilesFilterViewModel();
					// The order checked here decides the default: window first, then percentile
					// range; if neither flag is set, value range is used even when its own flag is
					// off.
					if (this.RangeOfPercentilesIsEnabled) return new RangeOfPercentilesFilterViewModel();
					return new RangeOfValuesFilterViewModel();
				}).Do(x =>
				{
					// Checks the button that matches the default just chosen, in the same order,
					// so the visible selection agrees with the filter sent to ChangeFilter.
					if (this.WindowAroundPercentilesIsEnabled)
						this.PercentileWindowSelection.IsChecked = true;
					else if (this.RangeOfPercentilesIsEnabled)
						this.PercentileRangeSelection.IsChecked = true;
					else this.ValueRangeSelection.IsChecked = true;
				})
					.InvokeCommand(this, x => x.ViewModel.ChangeFilter).DisposeWith(disposables);
			});
		}
	}
}
