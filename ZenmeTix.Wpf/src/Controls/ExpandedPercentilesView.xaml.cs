/*
 * Edits a distribution given by two percentile values plus a minimum and a maximum, and shows the
 * resulting P99, P90, median, mean, P10, P01 and percentile ratio alongside. On activation it
 * wires two-way text inputs for the four editable values and one-way outputs for the statistics.
 * It hides any output row whose percentile equals an input percentile and binds menu commands that
 * reset the limits. A limit-option stream controls the minimum and maximum. Read-only options
 * recompute them from the statistics on each change. Read-write options set them only while the
 * model is flagged newly probabilistic. ForceUpdateLimits triggers a one-time reset.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for ExpandedPercentilesView.xaml
    /// </summary>
    public partial class ExpandedPercentilesView : ExpandedPercentilesViewBase, IDistributionParameterView
    {
        /// <summary>
        /// Only viewModel is required; every signal, converter and the validator may be omitted.
        /// </summary>
        public ExpandedPercentilesView(WithPercentilesViewModel viewModel, IObservable<Unit> propagateToSourceSignal = null, IObservable<bool> blockViewUpdatesSignal = null, object conversionHint = null, IBindingTypeConverter vmToViewConverterOverride = null, IBindingTypeConverter viewToVmConverterOverride = null, IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null, Validator<double> validator = null)
        {
            InitializeComponent();

            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            // Without an option signal, the view behaves as if the read-write P100/P00 option were
            // always selected.
            limitAutoCalculationOptionSignal = limitAutoCalculationOptionSignal
                ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00);

            this.WhenActivated(disposables =>
            {
                // Bind to view model

                this
                    .WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Must run before resulting binding's subscription is set because this forces realignment of TextBox floating hints.
                this.ForceAlignAllTextBoxFloatingHints(HorizontalAlignment.Right);

                // The minimum's validator is wrapped by ReplaceNanWith using AbsoluteMinimum,
                // which is read once here at activation. The two percentile inputs below get the
                // validator unwrapped.
                this.BindTextInput(ViewModel, vm => vm.DistributionParameters.Minimum, view => view.MinimumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMinimum))
                    .DisposeWith(disposables);

                // Menu commands give the user explicit resets for the minimum; the maximum has
                // matching P01 and infinity items further down.
                this
                    .BindCommand(ViewModel, vm => vm.SetMinimumToP99, view => view.SetToP99MenuItem)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P99, view => view.P99Output.Text, conversionHint, vmToViewConverterOverride)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P90, view => view.P90Output.Text, conversionHint, vmToViewConverterOverride)
                    .DisposeWith(disposables);

                // Percentile1 decides which of the P99 and P90 rows is hidden. With Percentile1 at
                // 0.9, the P90 row collapses because LowerValueInput already shows that value,
                // while the P99 row stays visible.
                this
                    .OneWayBind(ViewModel, vm => vm.BaseParameters.Percentile1, view => view.P99OutputContainer.Visibility, x => MoreMath.AlmostEquals(0.99, x) ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.BaseParameters.Percentile1, view => view.P90OutputContainer.Visibility, x => MoreMath.AlmostEquals(0.9, x) ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposables);

                this.BindTextInput(ViewModel, vm => vm.BaseParameters.Value1, view => view.LowerValueInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator)
                    .DisposeWith(disposables);

                // The Tag holds the label that UnitService.GetPercentileString builds from
                // Percentile1, so the label always matches the percentile the lower value stands
                // for.
                this
                    .OneWayBind(ViewModel, vm => vm.BaseParameters.Percentile1, view => view.LowerValueInput.Tag, x => UnitService.GetPercentileString(x))
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.Median, view => view.MedianOutput.Text, conversionHint, vmToViewConverterOverride)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.Mean, view => view.MeanOutput.Text, conversionHint, vmToViewConverterOverride)
                    .DisposeWith(disposables);

                this.BindTextInput(ViewModel, vm => vm.BaseParameters.Value2, view => view.HigherValueInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator)
                    .DisposeWith(disposables);

                // Percentile2 works the same way for the higher value: at 0.1 the P10 row
                // collapses, and at 0.01 the P01 row collapses.
                this
                    .OneWayBind(ViewModel, vm => vm.BaseParameters.Percentile2, view => view.P10OutputContainer.Visibility, x => MoreMath.AlmostEquals(0.1, x) ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.BaseParameters.Percentile2, view => view.P01OutputContainer.Visibility, x => MoreMath.AlmostEquals(0.01, x) ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.BaseParameters.Percentile2, view => view.HigherValueInput.Tag, x => UnitService.GetPercentileString(x))
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P10, view => view.P10Output.Text, conversionHint, vmToViewConverterOverride)
                    .DisposeWith(disposables);

                this
                    .OneWayBind(ViewModel, vm => vm.DistributionViewModel.Statistics.P01, view => view.P01Output.Text, conversionHint, vmToViewConverterOverride)
                    .DisposeWith(disposables);

                // The maximum mirrors the minimum, with NaN replaced by AbsoluteMaximum, which is
                // also read once at activation.
                this.BindTextInput(ViewModel, vm => vm.DistributionParameters.Maximum, view => view.MaximumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(ViewModel.DistributionParameters.AbsoluteMaximum))
                    .DisposeWith(disposables);

                this
                    .BindCommand(ViewModel, vm => vm.SetMaximumToP01, view => view.SetToP01MenuItem)
                    .DisposeWith(disposables);

                this
                    .BindCommand(ViewModel, vm => vm.SetMaximumToInfinity, view => view.SetToInfinityMenuItem)
                    .DisposeWith(disposables);

                // The ratio uses its own converter and no hint, ignoring the constructor's
                // overrides, so its text does not depend on value units.
                this
                    .OneWayBind(ViewModel, vm => vm.PercentileRatio, view => view.RatioOutput.Text, conversionHint: null, PercentileRatioConverter.Instance)
                    .DisposeWith(disposables);

                // Each ForceUpdateLimits event is paired with the current option, and only the two
                // P99/P01 options pass. It is then paired with the latest non-NaN base statistics.
                // FirstAsync ends the pipeline after the first event that gets through, so this
                // reset runs at most once per activation.
                this.WhenAnyObservable(x => x.ViewModel.DistributionViewModel.ForceUpdateLimits)
                    .WithLatestFromFixed(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00), (_, x) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 || x == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01) // Do this here to make sure shadow values get eventually updated properly in case user is switching from readonly option back to readwrite after input values to percentiles changed
                    .WithLatestFromFixed(this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics).Where(x => x != DistributionStatistics.NaN).DistinctUntilChanged().ToUnit(), (x, __) => x)
                    .ToUnit()
                    .FirstAsync()
                    .InvokeCommand(this, view => view.ViewModel.SetMinToP99AndMaxToP01)
                    .DisposeWith(disposables);

                // This is the same one-time path for the read-only P90/P10 option, running
                // SetMinToP90AndMaxToP10.
                this.WhenAnyObservable(x => x.ViewModel.DistributionViewModel.ForceUpdateLimits)
                    .WithLatestFromFixed(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00), (_, x) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10) // Do this here to make sure shadow values get eventually updated properly in case user is switching from readonly option back to readwrite after input values to percentiles changed
                    .WithLatestFromFixed(this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics).Where(x => x != DistributionStatistics.NaN).DistinctUntilChanged().ToUnit(), (x, __) => x)
                    .ToUnit()
                    .FirstAsync()
                    .InvokeCommand(this, view => view.ViewModel.SetMinToP90AndMaxToP10)
                    .DisposeWith(disposables);

                // NaN statistics are filtered out, so the limits are never set from an undefined
                // distribution. Replay(1).RefCount() shares one subscription among the six limit
                // pipelines below and the read-write pipelines, and hands each the current value.
                var distPercentilesChanged = this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                    .Where(x => x != DistributionStatistics.NaN)
                    .ToUnit()
                    .Replay(1)
                    .RefCount();

                // Each of these six pipelines re-checks whenever the option or the statistics
                // change, and runs its command only while the option matches. For example,
                // switching to the read-only P99/P01 option runs SetMinimumToP99 and
                // SetMaximumToP01 at once using the replayed statistics, and runs them again on
                // every later non-NaN change. Minimum and maximum use separate pipelines, so each
                // command subscribes on its own.
                limitAutoCalculationOptionSignal
                    .Select(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                    .CombineLatest(distPercentilesChanged, (isOption, __) => isOption)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP100)
                    .DisposeWith(disposables);

                limitAutoCalculationOptionSignal
                    .Select(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                    .CombineLatest(distPercentilesChanged, (isOption, __) => isOption)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP00)
                    .DisposeWith(disposables);

                limitAutoCalculationOptionSignal
                    .Select(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                    .CombineLatest(distPercentilesChanged, (isOption, __) => isOption)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP99)
                    .DisposeWith(disposables);

                limitAutoCalculationOptionSignal
                    .Select(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                    .CombineLatest(distPercentilesChanged, (isOption, __) => isOption)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP01)
                    .DisposeWith(disposables);

                limitAutoCalculationOptionSignal
                    .Select(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10)
                    .CombineLatest(distPercentilesChanged, (isOption, __) => isOption)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP90)
                    .DisposeWith(disposables);

                limitAutoCalculationOptionSignal
                    .Select(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10)
                    .CombineLatest(distPercentilesChanged, (isOption, __) => isOption)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP10)
                    .DisposeWith(disposables);

                // The limit inputs are read-only while the base statistics are NaN or any
                // read-only option is selected. Under the read-write options they become editable
                // once the statistics are defined; e.g. read-write P99/P01 with NaN statistics
                // still gives true.
                var isAnyReadOnlyOption = Observable.CombineLatest(
                        this
                            .WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics)
                            .Select(x => x == DistributionStatistics.NaN),
                        limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00),
                        (isNan, opt) => (isNan, opt))
                    .Select(x => x.isNan
                                 || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00
                                 || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01
                                 || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP90andP10
                                 || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndDontChangeLimits);
                // The same flag drives both the minimum and the maximum, so the two limits always
                // lock and unlock together.
                isAnyReadOnlyOption
                    .BindTo(this, x => x.MinimumInput.IsReadOnly)
                    .DisposeWith(disposables);

                isAnyReadOnlyOption
                    .BindTo(this, x => x.MaximumInput.IsReadOnly)
                    .DisposeWith(disposables);

                // The command runs only when all three hold: the option is read-write with
                // P100/P00 limits, the flag above is false, and IsNewlyProbabilistic is true. The
                // value c is ignored. The percentile stream only causes the condition to be
                // checked again. Where(x => x) drops the false results, so nothing runs when the
                // condition fails.
                var readWriteMinMaxAndLimitToP100andP00 = limitAutoCalculationOptionSignal
                    .CombineLatest(isAnyReadOnlyOption, distPercentilesChanged, this.WhenAnyValue(x => x.ViewModel.IsNewlyProbabilistic), (a, b, c, d) => a == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00 && !b && d)
                    .Where(x => x)
                    .ToUnit();

                // For P100/P00 a single combined command sets both limits.
                readWriteMinMaxAndLimitToP100andP00
                    .InvokeCommand(this, v => v.ViewModel.SetMinToP100AndMaxToP00)
                    .DisposeWith(disposables);

                // This P99/P01 condition stream is subscribed separately by the two InvokeCommand
                // calls below, so the condition is evaluated once per subscription and the two
                // limit commands run independently.
                var readWriteMinMaxAndLimitToP99andP01 = limitAutoCalculationOptionSignal
                    .CombineLatest(isAnyReadOnlyOption, distPercentilesChanged, this.WhenAnyValue(x => x.ViewModel.IsNewlyProbabilistic),
                        (a, b, c, d) => a == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01 && !b && d)
                    .Where(x => x)
                    .ToUnit();

                readWriteMinMaxAndLimitToP99andP01
                    .InvokeCommand(this, v => v.ViewModel.SetMinimumToP99)
                    .DisposeWith(disposables);

                readWriteMinMaxAndLimitToP99andP01
                    .InvokeCommand(this, v => v.ViewModel.SetMaximumToP01)
                    .DisposeWith(disposables);
            });
        }
    }
}
