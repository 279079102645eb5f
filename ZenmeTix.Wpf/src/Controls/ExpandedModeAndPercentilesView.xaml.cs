/*
 * A WPF view for a distribution given by a mode and two percentile values. It binds the minimum,
 * maximum, lower value, higher value and mode text boxes two-way to the view model and shows
 * computed percentiles, the median and a P10/P90 ratio read-only. A DistributionLimitOptions
 * signal decides how the minimum and maximum are set. They can be set once on a ForceUpdateLimits
 * event, again on every valid statistics update for the read-only options, or when the view model
 * reports it is newly probabilistic for the read-write options. The same signal also makes the
 * limit inputs read-only. All wiring happens inside WhenActivated, so every subscription ends when
 * the view deactivates.
 */
using ZenmeTix.Utility;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AppCenter.Crashes;
using ReactiveUI;
using ZenmeTix.Extensions;
using static ZenmeTix.MonteCarlo.Distributions.IDistributionParameters;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Wpf.Converters;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for ExpandedModeAndPercentilesView.xaml
    /// </summary>
    public partial class ExpandedModeAndPercentilesView : ExpandedModeAndPercentilesViewBase, IDistributionParameterView
    {
        /// <summary>
        /// Only viewModel is required. The optional signals, conversion hint, converters and
        /// validator are passed as given to every BindTextInput and OneWayBind call below; only the
        /// limit option signal gets a default.
        /// </summary>
        public ExpandedModeAndPercentilesView(ModeAndPercentilesViewModel viewModel
            , IObservable<Unit> propagateToSourceSignal = null
            , IObservable<bool> blockViewUpdatesSignal = null
            , object conversionHint = null
            , IBindingTypeConverter vmToViewConverterOverride = null
            , IBindingTypeConverter viewToVmConverterOverride = null
            , IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null
            , Validator<double> validator = null)
        {
            // Creates the named XAML controls (MinimumInput, P99Output, SetToP99MenuItem and so
            // on) that the bindings refer to.
            InitializeComponent();

            // A null view model fails here rather than later, because the activation block reads
            // ViewModel.DistributionParameters directly.
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            // The default option emits one value. With it, neither ForceUpdateLimits pipeline and
            // none of the six read-only pipelines pass their filters. The limit inputs are then
            // editable whenever statistics are not NaN, and only targetValuesChanged can move the
            // limits.
            limitAutoCalculationOptionSignal = limitAutoCalculationOptionSignal
                ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00);

            // Each binding is added to disposables, so deactivation tears all of them down and
            // reactivation builds them again.
            this.WhenActivated(disposables =>
            {
                // Keeps DataContext pointing at the current view model, so XAML bindings see the
                // same object as these code bindings.
                this.WhenAnyValue(v => v.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(disposables);

                Workarounds.ForceAlignAllTextBoxFloatingHints(this, HorizontalAlignment.Right);

                // AbsoluteMinimum is read once, when this argument is evaluated at activation. A
                // later change to it has no effect on this validator until the view is activated
                // again.
                this.BindTextInput(ViewModel, vm => vm.DistributionParameters.Minimum, view => view.MinimumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMinimum))
                .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.SetMinimumToP99, view => view.SetToP99MenuItem)
                .DisposeWith(disposables);
                // These statistics outputs are one-way: the user can't edit them and they refresh
                // when the distribution's statistics change.
                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P99, view => view.P99Output.Text, conversionHint, vmToViewConverterOverride)
                .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P90, view => view.P90Output.Text, conversionHint, vmToViewConverterOverride)
                .DisposeWith(disposables);
                // The P99 row is hidden when Percentile1 is within 1e-9 of 0.99, and the P90 row
                // when it is within 1e-9 of 0.9. For example, Percentile1 = 0.9 hides only the P90
                // row. The tolerance stops floating-point error in the stored percentile from
                // keeping the row visible.
                this.OneWayBind(ViewModel, vm => vm.BaseParameters.Percentile1, view => view.P99OutputContainer.Visibility, x => MoreMath.AlmostEquals(0.99, x, 1e-9) ? Visibility.Collapsed : Visibility.Visible)
                .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.BaseParameters.Percentile1, view => view.P90OutputContainer.Visibility, x => MoreMath.AlmostEquals(0.9, x, 1e-9) ? Visibility.Collapsed : Visibility.Visible)
                .DisposeWith(disposables);
                
                // Value1 is edited through LowerValueInput. Its percentile label comes from
                // Percentile1 on the next binding.
                this.BindTextInput(ViewModel, vm => vm.BaseParameters.Value1, view => view.LowerValueInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator)
                .DisposeWith(disposables);
                // The cast to object is needed because Tag is typed object and the selector must
                // return that type. The label is formatted with "00".
                this.OneWayBind(ViewModel, vm => vm.BaseParameters.Percentile1, view => view.LowerValueInput.Tag, x => (object)UnitService.GetPercentileString(x, "00"))
                .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.Median, view => view.MedianOutput.Text, conversionHint, vmToViewConverterOverride)
                .DisposeWith(disposables);

                // The mode goes straight to BaseParameters.Likeliest with the unmodified
                // validator.
                this.BindTextInput(ViewModel, vm => vm.BaseParameters.Likeliest, view => view.ModeInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator)
                .DisposeWith(disposables);

                // Value2 pairs with Percentile2 in the same way that Value1 pairs with
                // Percentile1.
                this.BindTextInput(ViewModel, vm => vm.BaseParameters.Value2, view => view.HigherValueInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator)
                .DisposeWith(disposables);
                // Same near-equality test as for Percentile1, applied to the P10 and P01 rows. For
                // example, Percentile2 = 0.01 hides only the P01 row.
                this.OneWayBind(ViewModel, vm => vm.BaseParameters.Percentile2, view => view.P10OutputContainer.Visibility, x => MoreMath.AlmostEquals(0.1, x, 1e-9) ? Visibility.Collapsed : Visibility.Visible)
                .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.BaseParameters.Percentile2, view => view.P01OutputContainer.Visibility, x => MoreMath.AlmostEquals(0.01, x, 1e-9) ? Visibility.Collapsed : Visibility.Visible)
                .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.BaseParameters.Percentile2, view => view.HigherValueInput.Tag, x => (object)UnitService.GetPercentileString(x, "00"))
                .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P10, view => view.P10Output.Text, conversionHint, vmToViewConverterOverride)
                .DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P01, view => view.P01Output.Text, conversionHint, vmToViewConverterOverride)
                .DisposeWith(disposables);

                // Mirrors the minimum binding, but uses AbsoluteMaximum, read once at activation.
                this.BindTextInput(ViewModel, vm => vm.DistributionParameters.Maximum, view => view.MaximumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMaximum))
                .DisposeWith(disposables);

                // Only the maximum has an extra menu command, SetMaximumToInfinity, bound just
                // below.
                this.BindCommand(ViewModel, vm => vm.SetMaximumToP01, view => view.SetToP01MenuItem)
                .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.SetMaximumToInfinity, view => view.SetToInfinityMenuItem)
                .DisposeWith(disposables);

                // The ratio ignores conversionHint and the caller's converter overrides and always
                // uses PercentileRatioConverter.Instance.
                this.OneWayBind(ViewModel, vm => vm.BaseDistributionStatistics.P10P90Ratio, view => view.RatioOutput.Text, null, PercentileRatioConverter.Instance)
                .DisposeWith(disposables);

                // Automatically adjust the max and min values, so the more useful part of the distribution is displayed
                this.WhenAnyObservable(x => x.ViewModel.DistributionViewModel.ForceUpdateLimits)
                .WithLatestFromFixed(limitAutoCalculationOptionSignal, (_, x) => x)
                .WithLatestFromFixed(this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                    .Where(x => x != DistributionStatistics.NaN)
                    .DistinctUntilChanged().ToUnit(),
                    (x, __) => x)
                .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 || x == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01)
                .ToUnit()
                .FirstAsync()
                .InvokeCommand(this, view => view.ViewModel.SetMinToP99AndMaxToP01)
                .DisposeWith(disposables);
                // Works like the pipeline above, but for the read-only P90/P10 option. A
                // ForceUpdateLimits event is paired with the latest option and with a distinct,
                // non-NaN statistics update. FirstAsync means only the first event that passes the
                // filter invokes the command, and any later ForceUpdateLimits is ignored until
                // reactivation.
                this.WhenAnyObservable(x => x.ViewModel.DistributionViewModel.ForceUpdateLimits)
                .WithLatestFromFixed(limitAutoCalculationOptionSignal, (_, x) => x)
                .WithLatestFromFixed(this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                    .Where(x => x != DistributionStatistics.NaN)
                    .DistinctUntilChanged().ToUnit(),
                    (x, __) => x)
                .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10)
                .ToUnit()
                .FirstAsync()
                .InvokeCommand(this, view => view.ViewModel.SetMinToP90AndMaxToP10)
                .DisposeWith(disposables);

                // Shared by the six read-only pipelines below. Replay(1) with RefCount keeps one
                // subscription to the statistics while any of them is subscribed, and NaN
                // statistics are dropped so no limit is set from an empty distribution.
                IObservable<Unit> dataSignal = this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                    .Where(x => x != DistributionStatistics.NaN)
                    .ToUnit().Replay(1)
                    .RefCount();

                // CombineLatest re-emits when either the option or dataSignal emits. So while the
                // option stays ReadOnlyMinMaxAndLimitToP100andP00, every non-NaN statistics update
                // runs SetMinimumToP100, and the next pipeline runs SetMaximumToP00.
                limitAutoCalculationOptionSignal
                .CombineLatest(dataSignal, (x, __) => x)
                .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                .ToUnit()
                .InvokeCommand(this, view => view.ViewModel.SetMinimumToP100)
                .DisposeWith(disposables);
                limitAutoCalculationOptionSignal
                .CombineLatest(dataSignal, (x, __) => x)
                .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                .ToUnit()
                .InvokeCommand(this, view => view.ViewModel.SetMaximumToP00)
                .DisposeWith(disposables);

                // Same pattern for the read-only P99/P01 option: each valid statistics update
                // moves the minimum to P99 and, in the next pipeline, the maximum to P01.
                limitAutoCalculationOptionSignal
                .CombineLatest(dataSignal, (x, __) => x)
                .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                .ToUnit()
                .InvokeCommand(this, view => view.ViewModel.SetMinimumToP99)
                .DisposeWith(disposables);
                limitAutoCalculationOptionSignal
                .CombineLatest(dataSignal, (x, __) => x)
                .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                .ToUnit()
                .InvokeCommand(this, view => view.ViewModel.SetMaximumToP01)
                .DisposeWith(disposables);

                // Same pattern for the read-only P90/P10 option, setting the minimum to P90 here
                // and the maximum to P10 below.
                limitAutoCalculationOptionSignal
                .CombineLatest(dataSignal, (x, __) => x)
                .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10)
                .ToUnit()
                .InvokeCommand(this, view => view.ViewModel.SetMinimumToP90)
                .DisposeWith(disposables);
                limitAutoCalculationOptionSignal
                .CombineLatest(dataSignal, (x, __) => x)
                .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10)
                .ToUnit()
                .InvokeCommand(this, view => view.ViewModel.SetMaximumToP10)
                .DisposeWith(disposables);

                // True means the limit fields must be read-only. That is the case when statistics
                // are NaN or the option is any of the four read-only ones. For example,
                // ReadWriteMinMaxAndLimitToP99andP01 with valid statistics gives false (editable),
                // and the same option with NaN statistics gives true.
                var limitInputs = this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                    .Select(x => x == DistributionStatistics.NaN)
                    .CombineLatest(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00),
                    (isNan, opt) => (isNan: isNan, opt: opt))
                    .Select(x => x.isNan || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00
                        || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01
                        || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10
                        || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndDontChangeLimits);

                // Minimum and maximum always share the same read-only state.
                limitInputs
                    .BindTo(this, x => x.MinimumInput.IsReadOnly)
                    .DisposeWith(disposables);
                limitInputs
                    .BindTo(this, x => x.MaximumInput.IsReadOnly)
                    .DisposeWith(disposables);

                // Fires only for the read-write P100/P00 option, and only when limitInputs is
                // false and the view model reports it is newly probabilistic. For the read-write
                // option that means statistics are valid, so this sets limits once the fields
                // are editable. The & operators evaluate all three terms.
                var targetValuesChanged = limitAutoCalculationOptionSignal
                    .CombineLatest(limitInputs, dataSignal, this.WhenAnyValue(x => x.ViewModel.IsNewlyProbabilistic),
                    (a, b, c, d) => a == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00 & !b & d)
                    .Where(x => x)
                    .ToUnit();
                // Because of CombineLatest, the gate re-emits true on each new dataSignal value
                // while the option, editability and IsNewlyProbabilistic stay unchanged. So new
                // statistics reset both limits again. InvokeCommand only runs the command when it
                // can execute.
                targetValuesChanged
                    .InvokeCommand(this, v => v.ViewModel.SetMinToP100AndMaxToP00)
                    .DisposeWith(disposables);

                // Same gate as above for the read-write P99/P01 option: limitInputs must be false
                // and IsNewlyProbabilistic set before min and max move to P99 and P01.
                var percentilesChanged = limitAutoCalculationOptionSignal
                    .CombineLatest(limitInputs, dataSignal, this.WhenAnyValue(x => x.ViewModel.IsNewlyProbabilistic),
                    (a, b, c, d) => a == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01 & !b & d)
                    .Where(x => x)
                    .ToUnit();
                // Invokes SetMinToP99AndMaxToP01 whenever percentilesChanged emits, which is each
                // time the gate above is true.
                percentilesChanged
                    .InvokeCommand(this, v => v.ViewModel.SetMinToP99AndMaxToP01)
                    .DisposeWith(disposables);
            });
        }
    }
}
