/*
 * Lets the user pick a range of raw values for filtering trial data. The view binds two validated
 * text inputs to the view model's LowerLimit and UpperLimit, shows the minimum and maximum from
 * the parent selector's statistics, and displays the percentile found for each limit. Both limits
 * start as NaN, which keeps Filter null. Once the statistics arrive, the view seeds any still-NaN
 * limit with the minimum or maximum. From then on the view model builds a RangeOfValuesFilter and
 * looks up percentiles among the parent viewer's unfiltered trials. All bindings live inside
 * WhenActivated and are disposed when the view deactivates.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for RangeOfValuesFilterView
    /// </summary>
    public partial class RangeOfValuesFilterView : RangeOfValuesFilterViewBase
    {
        #region Constructor
        public RangeOfValuesFilterView()
        {
            InitializeComponent();

            this.WhenActivated( disposables =>
            {
                // Mirrors ViewModel into DataContext, so bindings in the markup resolve against
                // the same view model.
                this.WhenAnyValue( x => x.ViewModel ).BindTo( this, x => x.DataContext ).DisposeWith( disposables );

                this.OneWayBind( ViewModel, vm => vm.ParentVm.FilteringPropertyValueStatistics.Minimum, view => view.MinimumText.Text ).DisposeWith( disposables );

                this.OneWayBind( ViewModel, vm => vm.LowerLimitPValue, view => view.LowerLimitPValue.Text, x => UnitService.GetPercentileString( x, "N2" ) ).DisposeWith( disposables );
                // Fills LowerLimit only while it is still NaN, so a value the user typed is not
                // overwritten when the minimum changes later.
                this.WhenAnyValue( x => x.ViewModel.ParentVm.FilteringPropertyValueStatistics.Minimum ).Where( x => double.IsNaN( this.ViewModel.LowerLimit ) ).Do( x => this.ViewModel.LowerLimit = x ).Subscribe().DisposeWith( disposables );

                // Input below the minimum, rounded to four decimals, fails validation; with no
                // view model or parent the bound is 0.
                this.BindTextInput( ViewModel, vm => vm.LowerLimit, view => view.LowerLimitInput.Text, null, null, NumericConverter.Instance, NumericConverter.Instance,
                    validator: ( double x ) =>
                    {
                        var helper = ValidationHelper.Initialize( x );
                        return helper.IsGreaterThanOrEqualTo( Math.Round( this.ViewModel?.ParentVm?.FilteringPropertyValueStatistics.Minimum ?? 0, 4 ) ).Validate();
                    } ).DisposeWith( disposables );
                // The upper input mirrors this, with the rounded maximum as a ceiling.
                this.BindTextInput( ViewModel, vm => vm.UpperLimit, view => view.UpperLimitInput.Text, null, null, NumericConverter.Instance, NumericConverter.Instance,
                    validator: ( double x ) =>
                    {
                        var helper = ValidationHelper.Initialize( x );
                        return helper.IsLessThanOrEqualTo( Math.Round( this.ViewModel?.ParentVm?.FilteringPropertyValueStatistics.Maximum ?? 0, 4 ) ).Validate();
                    } ).DisposeWith( disposables );

                this.OneWayBind( ViewModel, vm => vm.UpperLimitPValue, view => view.UpperLimitPValue.Text, x => UnitService.GetPercentileString( x, "N2" ) ).DisposeWith( disposables );
                this.OneWayBind( ViewModel, vm => vm.ParentVm.FilteringPropertyValueStatistics.Maximum, view => view.MaximumText.Text ).DisposeWith( disposables );
                // Seeds UpperLimit from the maximum in the same way, only while it is NaN.
                this.WhenAnyValue( x => x.ViewModel.ParentVm.FilteringPropertyValueStatistics.Maximum ).Where( x => double.IsNaN( this.ViewModel.UpperLimit ) ).Do( x => this.ViewModel.UpperLimit = x ).Subscribe().DisposeWith( disposables );

            } );
        }
        #endregion
    }

    /* ############################# VIEW MODEL ############################### */
    public class RangeOfValuesFilterViewModel : ReactiveObject, ITrialDataFilterViewModel
    {
        #region Fields
        private double _LowerLimit;
        private readonly ObservableAsPropertyHelper<double> _LowerLimitPValue;

        private double _UpperLImit;
        private readonly ObservableAsPropertyHelper<double> _UpperLimitPValue;

        private FilterSelectorViewModel _ParentVm;

        private string _FilteredProperty;
        #endregion

        #region Properties
        public double LowerLimit
        {
            get => _LowerLimit;
            set => this.RaiseAndSetIfChanged( ref _LowerLimit, value );
        }
        public double UpperLimit
        {
            get => _UpperLImit;
            set => this.RaiseAndSetIfChanged( ref _UpperLImit, value );
        }

        public double LowerLimitPValue => _LowerLimitPValue.Value;
        public double UpperLimitPValue => _UpperLimitPValue.Value;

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
        /// Copies the limits as entered, with no percentile inversion.
        /// </summary>
        private ITrialInfoFilter buildFilter()
        {
            return new RangeOfValuesFilter { LowerLimit = this.LowerLimit, UpperLimit = this.UpperLimit };
        }
        #endregion

        #region Constructor
        public RangeOfValuesFilterViewModel()
        {
            // NaN limits keep Filter null and let the view tell that the limits are unset, so it
            // can seed them.
            UpperLimit = double.NaN;
            LowerLimit = double.NaN;

            _Filter = this.WhenAnyValue( x => x.LowerLimit, x => x.UpperLimit, ( lower, upper ) => !double.IsNaN( lower ) && !double.IsNaN( upper ) )
                              .Select( x => x ? buildFilter() : null ).ToProperty( this, nameof( Filter ), out _Filter, null );

            // Percentile lookups wait for ParentVm, since they read its viewer's trials; until
            // then both report 0.
            _LowerLimitPValue = this.WhenAnyValue( x => x.ParentVm, x => x.LowerLimit, ( parent, lowerLimit ) => new { parent, lowerLimit } )
                .Where( x => x.parent != null ).Select( x => findFirstTrialPercentageThatDoesNotExceedValue( x.lowerLimit ) ).ToProperty( this, nameof( LowerLimitPValue ), out _LowerLimitPValue, () => 0 );

            _UpperLimitPValue = this.WhenAnyValue( x => x.ParentVm, x => x.UpperLimit, ( parent, upperLimit ) => new { parent, upperLimit } )
                .Where( x => x.parent != null ).Select( x => findFirstTrialPercentageThatDoesNotExceedValue( x.upperLimit ) ).ToProperty( this, nameof( UpperLimitPValue ), out _UpperLimitPValue, () => 0 );
        }

        /// <summary>
        /// Scans UnfilteredTrialInfos in list order and needs at least one trial. Example with
        /// trial values 1, 3, 5: value 4 first meets &gt;= at index 2, so the percentile of index 1
        /// is returned. Value 0 matches index 0, which is bumped to 1, so index 0's percentile is
        /// returned. Value 9 matches nothing, so the index falls back to Count - 1 = 2 and index
        /// 1's percentile is returned.
        /// </summary>
        private double findFirstTrialPercentageThatDoesNotExceedValue( double value )
        {
            // on the upper side of the curve, we want to return the first trial greater than or equal to our value
            // on the lower side of the curve, we want to return the first trial at or less than our value
            //                  these are both represented by the first trial deemed 'equal' or 'greater than'
            //                  if greater than, we also want the previous trial
            var possibleUpperFirstTrial = ParentVm.Viewer.UnfilteredTrialInfos.ToList().FindIndex( info => info.Value >= value );
            if ( possibleUpperFirstTrial == -1 ) possibleUpperFirstTrial = ParentVm.Viewer.UnfilteredTrialInfos.Count - 1;
            if ( possibleUpperFirstTrial == 0 ) possibleUpperFirstTrial = 1; // to avoid -1 below

            // now, we want the trial before the returned trial, unless the very first trial already exceeds it
            return ParentVm.Viewer.UnfilteredTrialInfos[ possibleUpperFirstTrial - 1 ].Percentile;
        }
        #endregion
    }

    /* ############################## VIEW BASE ############################### */

    public class RangeOfValuesFilterViewBase : ReactiveUserControl<RangeOfValuesFilterViewModel>
    {
        #region Constructor
        /// <summary>
        /// Gives the partial view class a non-generic base tied to RangeOfValuesFilterViewModel,
        /// which supplies the ViewModel property its bindings use.
        /// </summary>
        public RangeOfValuesFilterViewBase()
        {
        }
        #endregion
    }
}
