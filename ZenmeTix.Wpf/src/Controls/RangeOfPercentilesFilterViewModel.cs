/*
 * Holds a pair of percentile limits for a percentile-range filter on trial data. Whenever both
 * limits are numbers, it publishes a RangeOfPercentilesFilter. Once a parent selector is attached,
 * it also publishes the data values that sit at each limit. WhenAnyValue streams set up in the
 * constructor recompute Filter, LowerLimitValue and UpperLimitValue on each change to LowerLimit,
 * UpperLimit or ParentVm. ParentVm must be set before the two value properties move off their
 * initial 0.
 */
using ZenmeTix.MonteCarlo;
using MathNet.Numerics.Statistics;
using ReactiveUI;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
    /* ############################# VIEW MODEL ############################### */
    public class RangeOfPercentilesFilterViewModel : ReactiveObject, ITrialDataFilterViewModel
    {
        #region Fields
        private double _LowerLimit;
        private readonly ObservableAsPropertyHelper<double> _LowerLimitValue;

        private double _UpperLImit;
        private readonly ObservableAsPropertyHelper<double> _UpperLimitValue;

        private FilterSelectorViewModel _ParentVm;

        private string _FilteredProperty;
        #endregion

        #region Properties
        public double LowerLimit
        {
            get => _LowerLimit;
            set => this.RaiseAndSetIfChanged( ref _LowerLimit, value );
        }
        public double LowerLimitValue => _LowerLimitValue.Value;

        public double UpperLimit
        {
            get => _UpperLImit;
            set => this.RaiseAndSetIfChanged( ref _UpperLImit, value );
        }
        public double UpperLimitValue => _UpperLimitValue.Value;

        public FilterSelectorViewModel ParentVm
        {
            get => _ParentVm;
            set => this.RaiseAndSetIfChanged( ref _ParentVm, value );
        }

        public string FilteredPropertyLabelString
        {
            get => _FilteredProperty;
            set => this.RaiseAndSetIfChanged( ref _FilteredProperty, value );
        }

        public ITrialInfoFilter Filter => _Filter.Value;
        private readonly ObservableAsPropertyHelper<ITrialInfoFilter> _Filter;
        /// <summary>
        /// Copies the limits into a new filter, replacing each limit p with 1 - p when
        /// UnitService.P10IsLargerValue is false; for example, limits 0.9 and 0.1 become 0.1 and
        /// 0.9.
        /// </summary>
        private ITrialInfoFilter buildFilter()
        {
            var filter = new RangeOfPercentilesFilter();
            filter.LowerLimit = LowerLimit;
            filter.UpperLimit = UpperLimit;
            if ( !UnitService.P10IsLargerValue )
            {
                filter.LowerLimit = 1 - LowerLimit;
                filter.UpperLimit = 1 - UpperLimit;
            }
            return filter;
        }
        #endregion

        #region Constructor
        public RangeOfPercentilesFilterViewModel()
        {
            // Starting at lower 1 and upper 0 gives non-NaN limits, so Filter is built at once;
            // they also map to quantiles 0 and 1, the smallest and largest values.
            UpperLimit = 0;
            LowerLimit = 1;

            _Filter = this.WhenAnyValue( x => x.LowerLimit, x => x.UpperLimit, (lower, upper) => !double.IsNaN( lower ) && !double.IsNaN( upper ) )
                              .Select( x => x ? buildFilter() : null ).ToProperty( this, nameof( Filter ), out _Filter, null );

            // Each limit is read as the quantile at 1 - limit of the parent viewer's
            // FilteringPropertyValues, using the Excel definition. ToArray gives the in-place
            // quantile its own copy to reorder. With LowerLimit 0.9 this is the 0.1 quantile, and
            // with the initial LowerLimit of 1 it is the smallest value.
            _LowerLimitValue = this.WhenAnyValue( x => x.ParentVm, x => x.LowerLimit, ( parent, lowerLimit ) => new { parent, lowerLimit } )
                .Where( x => x.parent != null ).Select( x => ArrayStatistics.QuantileCustomInplace( x.parent.Viewer.FilteringPropertyValues.ToArray(),
                1 - x.lowerLimit, QuantileDefinition.Excel ) ).ToProperty( this, nameof( LowerLimitValue ), out _LowerLimitValue, () => 0 );

            _UpperLimitValue = this.WhenAnyValue( x => x.ParentVm, x => x.UpperLimit, ( parent, upperLimit ) => new { parent, upperLimit } )
                .Where( x => x.parent != null ).Select( x => ArrayStatistics.QuantileCustomInplace( x.parent.Viewer.FilteringPropertyValues.ToArray(),
                1 - x.upperLimit, QuantileDefinition.Excel ) ).ToProperty( this, nameof( UpperLimitValue ), out _UpperLimitValue, () => 0 );
        }
        #endregion
    }
}
