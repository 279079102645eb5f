/*
 * Connects the full editor for a distribution to a WithP01AndPercentileRatioViewModel. The
 * distribution is set by a P01 value, a percentile ratio, and minimum and maximum limits. Beyond
 * the editable inputs and limit commands, it shows read-only P99, P90, P50, P10 and mean values
 * taken from DistributionViewModel.Statistics. Everything is built inside WhenActivated and
 * disposed on deactivation. The optional limit option signal and BaseDistributionStatistics decide
 * when the limit boxes are read-only and when the view model's limit commands run automatically.
 * One ForceUpdateLimits pipeline runs SetMinToP99AndMaxToP01 once per activation, while the other
 * pipelines re-fire on every qualifying change.
 */
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive;

namespace ZenmeTix.Wpf.Controls
{
    public partial class ExpandedP01AndPercentileRatioView : ExpandedP01AndPercentileRatioViewBase, IDistributionParameterView
    {
        /// <summary>
        /// Only viewModel is required. Every optional argument may be null, and a null limit option
        /// signal skips each pipeline written with the ?. operator. Where a default is substituted,
        /// a null signal becomes ReadWriteMinMaxAndLimitToP100andP00. The ratio input uses neither
        /// the caller's converters nor its validator.
        /// </summary>
        public ExpandedP01AndPercentileRatioView(
            WithP01AndPercentileRatioViewModel viewModel,
            IObservable<Unit> propagateToSourceSignal = null,
            IObservable<bool> blockViewUpdatesSignal = null,
            object conversionHint = null,
            IBindingTypeConverter vmToViewConverterOverride = null,
            IBindingTypeConverter viewToVmConverterOverride = null,
            IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null,
            Validator<double> validator = null)
        {
            this.InitializeComponent();

            // Fails fast on null, because the activation block dereferences
            // ViewModel.DistributionParameters directly when it captures AbsoluteMinimum and
            // AbsoluteMaximum.
            this.ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            // Runs on every activation. Disposing the disposables on deactivation tears down every
            // binding, and the next activation rebuilds them and re-arms FirstAsync.
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);
                    
                Workarounds.ForceAlignAllTextBoxFloatingHints(this, System.Windows.HorizontalAlignment.Right);


                // Minimum Input
                this.BindTextInput(this.ViewModel, vm => vm.DistributionParameters.Minimum, view => view.MinimumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(this.ViewModel.DistributionParameters.AbsoluteMinimum)).DisposeWith(disposables);

                // BindCommand also ties the menu item's enabled state to the command's ability to
                // execute.
                this.BindCommand(
                    this.ViewModel,
                    vm => vm.SetMinimumToP99,
                    view => view.SetToP99MenuItem)
                    .DisposeWith(disposables);

                // The outputs are one-way and show DistributionViewModel.Statistics, not
                // BaseDistributionStatistics. They use the caller's hint and view-side converter,
                // and the view-to-model converter plays no part.
                this.OneWayBind(this.ViewModel, vm => vm.DistributionViewModel.Statistics.P99, view => view.P99Output.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);

                // P90 feeds LowerValueOutput, and P50 feeds MedianOutput.
                this.OneWayBind(this.ViewModel, vm => vm.DistributionViewModel.Statistics.P90, view => view.LowerValueOutput.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.DistributionViewModel.Statistics.P50, view => view.MedianOutput.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);


                // P01 Input
                this.BindTextInput(this.ViewModel, vm => vm.BaseParameters.Value, view => view.P01Input.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator).DisposeWith(disposables);

                // P10 feeds HigherValueOutput, and the mean has its own field.
                this.OneWayBind(this.ViewModel, vm => vm.DistributionViewModel.Statistics.P10, view => view.HigherValueOutput.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.DistributionViewModel.Statistics.Mean, view => view.MeanOutput.Text, conversionHint, vmToViewConverterOverride).DisposeWith(disposables);


                // Maximum Input
                this.BindTextInput(this.ViewModel, vm => vm.DistributionParameters.Maximum, view => view.MaximumInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator.ReplaceNanWith(this.ViewModel.DistributionParameters.AbsoluteMaximum)).DisposeWith(disposables);

                // Same menu pattern as for the minimum: a fixed shortcut for the maximum limit.
                this.BindCommand(
                    this.ViewModel,
                    vm => vm.SetMaximumToP01,
                    view => view.SetToP01MenuItem)
                    .DisposeWith(disposables);

                // Sets the maximum to infinity, the one shortcut that does not depend on computed
                // statistics.
                this.BindCommand(
                    this.ViewModel,
                    vm => vm.SetMaximumToInfinity,
                    view => view.SetToInfinityMenuItem)
                    .DisposeWith(disposables);


                // Percentile Ratio
                this.BindTextInput(this.ViewModel, vm => vm.BaseParameters.PercentileRatio, view => view.RatioInput.Text, propagateToSourceSignal, blockViewUpdatesSignal, null, PercentileRatioConverter.Instance, PercentileRatioConverter.Instance, new ZenmeTix.Utility.Validator<double>(x => ZenmeTix.Utility.ValidationHelper.Initialize(x).IsNotInfinity().IsGreaterThanOrEqualTo(1, limitFormat: "N0").Validate())).DisposeWith(disposables);



                // *** Automatic Limit Calculation ***
                // Min & Max
                this.WhenAnyObservable(x => x.ViewModel.DistributionViewModel.ForceUpdateLimits)
                    .WithLatestFromFixed(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00), (_, x) => x)
                    .WithLatestFromFixed(this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics).Where(x => x != DistributionStatistics.NaN).DistinctUntilChanged().ToUnit(), (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 || x == DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01)
                    .ToUnit()
                    .FirstAsync()
                    .InvokeCommand(this, view => view.ViewModel.SetMinToP99AndMaxToP01)
                    .DisposeWith(disposables);





                // Limits
                var incomingLimitmValuesUpdated = this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics).Where(x => x != DistributionStatistics.NaN).ToUnit().Replay(1).RefCount();
                // incomingLimitmValuesUpdated emits on each non-NaN statistics change and replays
                // the latest value to later subscribers over one shared subscription. When no
                // option signal is given, the ?. operator skips the whole chain, including its
                // disposal. While the option is ReadOnlyMinMaxAndLimitToP100andP00, this pipeline
                // sets the minimum to P100 on every option or statistics emission.
                limitAutoCalculationOptionSignal?
                    .CombineLatest(incomingLimitmValuesUpdated, (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP100)
                    .DisposeWith(disposables);

                // Same trigger and option, setting the maximum to P00.
                limitAutoCalculationOptionSignal?
                    .CombineLatest(incomingLimitmValuesUpdated, (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP00)
                    .DisposeWith(disposables);

                // Same trigger for ReadOnlyMinMaxAndLimitToP99andP01, setting the minimum to P99.
                limitAutoCalculationOptionSignal?
                    .CombineLatest(incomingLimitmValuesUpdated, (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP99)
                    .DisposeWith(disposables);

                // Same trigger for ReadOnlyMinMaxAndLimitToP99andP01, setting the maximum to P01.
                limitAutoCalculationOptionSignal?
                    .CombineLatest(incomingLimitmValuesUpdated, (x, __) => x)
                    .Where(x => x == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP01)
                    .DisposeWith(disposables);



                // Read-only text
                var isReadOnly = this.WhenAnyValue(x => x.ViewModel.BaseDistributionStatistics).Select(x => x == DistributionStatistics.NaN)
                    .CombineLatest(limitAutoCalculationOptionSignal ?? Observable.Return(DistributionLimitOptions.ReadWriteMinMaxAndLimitToP100andP00), (isNan, opt) => new { isNan, opt })
                    .Select(x => x.isNan || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 || x.opt == DistributionLimitOptions.ReadOnlyMinMaxAndDontChangeLimits);

                // isReadOnly is true while statistics are NaN or the option is one of the three
                // read-only options. It is not shared, so each BindTo below subscribes to the
                // statistics and option streams separately. With no option signal, the boxes are
                // locked only while statistics are NaN.
                isReadOnly.BindTo(this, x => x.MinimumInput.IsReadOnly).DisposeWith(disposables);
                isReadOnly.BindTo(this, x => x.MaximumInput.IsReadOnly).DisposeWith(disposables);


                // Set to p100, p00, p99, p01
                limitAutoCalculationOptionSignal?
                    .CombineLatest(isReadOnly, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 && ro)
                    .CombineLatest(incomingLimitmValuesUpdated, (x, __) => x)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP100)
                    .DisposeWith(disposables);

                // Also re-fires on every isReadOnly emission, which includes NaN statistics
                // updates once a non-NaN value has been replayed. With this option isReadOnly is
                // always true, so only the option check decides.
                limitAutoCalculationOptionSignal?
                    .CombineLatest(isReadOnly, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP100andP00 && ro)
                    .CombineLatest(incomingLimitmValuesUpdated, (x, __) => x)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP00)
                    .DisposeWith(disposables);

                // Same pattern for ReadOnlyMinMaxAndLimitToP99andP01, setting the minimum to P99.
                limitAutoCalculationOptionSignal?
                    .CombineLatest(isReadOnly, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 && ro)
                    .CombineLatest(incomingLimitmValuesUpdated, (x, __) => x)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMinimumToP99)
                    .DisposeWith(disposables);

                // Same pattern for ReadOnlyMinMaxAndLimitToP99andP01, setting the maximum to P01.
                limitAutoCalculationOptionSignal?
                    .CombineLatest(isReadOnly, (opt, ro) => opt == DistributionLimitOptions.ReadOnlyMinMaxAndLimitToP99andP01 && ro)
                    .CombineLatest(incomingLimitmValuesUpdated, (x, __) => x)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(this, view => view.ViewModel.SetMaximumToP01)
                    .DisposeWith(disposables);
            });
        }
    }
}
