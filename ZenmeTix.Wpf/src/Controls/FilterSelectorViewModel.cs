using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using ReactiveUI;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf.Controls
{
	/// <summary>
	/// A ViewModel for the <see cref="FilterSelectorView"/>
	/// </summary>
	public class FilterSelectorViewModel : ReactiveObject
	{
		private readonly ObservableAsPropertyHelper<ITrialDataFilterViewModel> _FilterVm;

		private string _FilteredPropertyLabelString;

		private readonly ObservableAsPropertyHelper<DistributionStatistics> _FilteringPropertyValueStatistics;

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterSelectorViewModel"/> class.
		/// </summary>
		public FilterSelectorViewModel(TrialDataViewer viewer)
		{
			Viewer = viewer ?? throw new ArgumentNullException(nameof(viewer));

			this.ChangeFilter = ReactiveCommand.CreateFromObservable((ITrialDataFilterViewModel newFilterVm) =>
				Observable.Return(changeFilter(newFilterVm)));

			// FilterVm is null until ChangeFilter first runs; the view invokes it once on
			// activation.
			this.ChangeFilter.ToProperty(this, x => x.FilterVm, out _FilterVm, initialValue: default, false);

			this.CalculateStatistics = ReactiveCommand.CreateFromObservable((Unit _) => Observable.Defer(() =>
			{
				// The values are copied to an array once per run, so the statistics come from a
				// single snapshot of the viewer. The Defer makes each run read the viewer's
				// current values instead of those present when the command was built.
				var statistics = Viewer.FilteringPropertyValues.ToArray().GetStatistics();
				return Observable.Return(statistics);
			}));

			// Until the first calculation, the statistics are DistributionStatistics.NaN rather
			// than null, so bindings to Minimum and Maximum do not dereference null.
			this.CalculateStatistics.ToProperty(this, x => x.FilteringPropertyValueStatistics,
				out _FilteringPropertyValueStatistics, DistributionStatistics.NaN, false);
		}

		public TrialDataViewer Viewer { get; }

		/// <summary>
		/// A view model instance of <see cref="ITrialDataFilter"/>.
		/// </summary>
		public ITrialDataFilterViewModel FilterVm => _FilterVm.Value;

		/// <summary>
		/// A human readable string representation of the trials data property that is being filtered.
		/// </summary>
		public string FilteredPropertyLabelString
		{
			get { return _FilteredPropertyLabelString; }
			set { this.RaiseAndSetIfChanged(ref _FilteredPropertyLabelString, value); }
		}

		/// <summary>
		/// An observable ReactiveCommand that returns the specified <see cref="ITrialDataFilter"/>.
		/// </summary>
		public ReactiveCommand<ITrialDataFilterViewModel, ITrialDataFilterViewModel> ChangeFilter { get; }

		private ITrialDataFilterViewModel changeFilter(ITrialDataFilterViewModel newFilter)
		{
			// previousFilterType is read before the change but is not used afterwards.
			var previousFilterType = this.FilterVm;

			// The parent must be set before the filter is published through FilterVm, since filter
			// views bind through ParentVm.
			newFilter.ParentVm = this;
			switch (newFilter)
			{
				case RangeOfPercentilesFilterViewModel rangeOfPercentilesFilterSelectorViewModel:
					return rangeOfPercentilesFilterSelectorViewModel;
				case RangeOfValuesFilterViewModel rangeOfValuesFilterSelectorViewModel:
					return rangeOfValuesFilterSelectorViewModel;
				case WindowAroundPercentilesFilterViewModel windowAroundPercentilesFilterViewModel:
					return windowAroundPercentilesFilterViewModel;
			}

			// Any filter type not listed above yields null, which clears FilterVm.
			return null;

		}

		/// <summary>
		/// An observable ReactiveCommand that computes statistics from <see cref="TrialData"/>.
		/// </summary>
		public ReactiveCommand<Unit, DistributionStatistics> CalculateStatistics { get; }

		public DistributionStatistics FilteringPropertyValueStatistics =>
			_FilteringPropertyValueStatistics.Value;
	}
}
